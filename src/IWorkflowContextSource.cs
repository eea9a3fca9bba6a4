/*
 * Declares an internal contract exposing a calibration context and a settable legend colour.
 */
using Cal.CalIO;

namespace CalMAN_Workflow
{
    internal interface IWorkflowContextSource
    {
        IContextInfo calContext { get; }
        System.Drawing.Color LegendColor { get; set; }
    }
}
