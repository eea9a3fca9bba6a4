using System;
using CalAppPlatform;

namespace CalMAN_Workflow
{
    // WORKFLOW.EXPORT_SKY_CDF. Nothing in the program shows the Sky CDF format (SkyCalibrationStepXML is empty),
    // so the export is not written (README: "Not in the build yet"); the action reports that to the user.
    public static class SkyExportAction
    {
        public static void DoExport(CalAppContext appContext)
        {
            throw new NotImplementedException("The Sky CDF export format is not known to this program.");
        }
    }
}
