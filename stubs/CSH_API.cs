// Stand-in for RoboHelp's context-sensitive help API (an outside library): opens the help (the loader setting "HelpURL")
// in the system's browser, at the topic's anchor for a context call.
using System;
using System.Diagnostics;
using System.IO;

namespace RoboHelpAPI
{
    public class CSH_API
    {
        // WinHelp-style commands Cal_Help sends.
        public const int HELP_CONTEXT = 1;
        public const int HELP_CONTENTS = 2;

        // Opens helpURL (a file path or web address); with HELP_CONTEXT at "#<topicID>". parent (a window) is not used.
        public bool RH_ShowWinHelp(object parent, string helpURL, int command, int topicID)
        {
            string url = GetHelpAddress(helpURL, command, topicID);
            if (url == null)
                return false;
            try
            {
                Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
                return true;
            }
            catch (Exception ex)
            {
                // Mono may find no shell handler for an address: on Linux the desktop's opener is asked.
                if (CalAppPlatform.AppUtility.OpenWithDesktop(url))
                    return true;
                Trace.TraceWarning("Help could not be opened at " + url + ": " + ex.Message);
                return false;
            }
        }

        // The address opened for a command: the help itself, or its topic anchor.
        private static string GetHelpAddress(string helpURL, int command, int topicID)
        {
            if (string.IsNullOrWhiteSpace(helpURL))
                return null;
            string url = helpURL.Trim();
            if (!url.Contains("://") && (Path.IsPathRooted(url) || File.Exists(url)))
                url = new Uri(Path.GetFullPath(url)).AbsoluteUri;
            return command == HELP_CONTEXT ? url + "#" + topicID : url;
        }
    }
}
