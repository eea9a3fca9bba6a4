/*
 * Handler signature for chart value changes, which carries a ChartValueChangedEventArgs argument.
 */
namespace CalMAN_Workflow
{
    public delegate void ChartValueChanged(object sender, ChartValueChangedEventArgs e);
}
