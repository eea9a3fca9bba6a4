/*
 * Declares a load-state message that pairs a state with text, a load-state enum with one member,
 * and the image kinds that IUI_Provider.GetDefaultImage takes to return image bytes and a name.
 */
using System.Windows.Forms;

using Cal.CalIO;
using CalMAN_Workflow;


namespace CalMAN_Workflow
{
    public struct WorkflowLoadStateMessage
    {
        public WorkflowLoadState State;
        public string WorkflowMessage;
    }
    /// <summary>
    /// Layout is the only member and its value is zero, so a default WorkflowLoadStateMessage
    /// already carries Layout as its State.
    /// </summary>
    public enum WorkflowLoadState { Layout }

    public enum WorkflowImageTypes 
    { 
        USER_DEFINED, 
        BUTTON_DEFAULT, 
        EMPTY_LEFT, 
        EMPTY_RIGHT, 
        METER_READALL, 
        METER_READGAMUT, 
        METER_READGRAYSCALE,
        METER_READSPECTRUM,
        METER_READCONTINUOUS,
        METER_READSINGLE,
        METER_READSINGLEGRAYSCALE,
        METER_READSINGLEGAMUT,
        METER_READSINGLESPECTRUM,
        METER_STOP,
        HELP,
        DISPLAY_COMMIT,
        DISPLAY_AUTOCAL,
        WORKFLOW_NEXT,
        WORKFLOW_PREVIOUS,
        COMPANY_LOGO,
        MISSING_IMAGE,
        NO_IMAGE
    }
}
