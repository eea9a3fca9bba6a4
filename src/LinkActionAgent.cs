/*
 * Opens the target named by the action's single raw parameter, after config environment-variable
 * expansion, via Process.Start, falling back to AppUtility.OpenWithDesktop if that throws; any
 * other parameter count does nothing.
 */
using CalAppPlatform;
using System.Diagnostics;

namespace CalMAN_Workflow
{
    public class LinkActionAgent : ActionBase
    {
        public static void ExecuteLinkCommand(IAppAction action)
        {
            if(action.RawParameters.Length == 1)
            {
                ProcessStartInfo si = new ProcessStartInfo();
                si.FileName = action.CurrentAppContext.ConfigManager.ExpandEnvironmentVariables(action.RawParameters[0]);
                try
                {
                    Process.Start(si);
                }
                catch
                {
                    AppUtility.OpenWithDesktop(si.FileName);
                }
            }
        }
    }
}
