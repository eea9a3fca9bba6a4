/*
 * Wraps an existing log file, exposing its name for display and its full path.
 */
using System.IO;

namespace CalMAN_Workflow
{
    public class ErrorLog
    {
        private string _DisplayName;

        private FileInfo logFile;

        public ErrorLog(FileInfo LogFile)
        {
            // A missing file throws FileNotFoundException, so each instance starts from a file
            // that existed at construction.
            if (!LogFile.Exists)
            {
                throw new FileNotFoundException("Log File Not Found", LogFile.FullName);
            }
            logFile = LogFile;
            _DisplayName = LogFile.Name;
        }

        public string DisplayName
        {
            get { return _DisplayName; }
        }
        public string Path
        {
            get { return logFile.FullName; }
        }
    }
}
