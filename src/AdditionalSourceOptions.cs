/*
 * Lists the extra source options: none, additivity chart, grid, CIE chart.
 */
namespace CalMAN_Workflow
{
    public enum AdditionalSourceOptions
    {
        None,
        AdditivityChart,
        Grid,
        CieChart
    }
}
