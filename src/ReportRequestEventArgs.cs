using System;

namespace CalMAN_Workflow
{
    /// <summary>
    /// Asks for a report to be printed or saved as PDF (ReportRequestEventHandler).
    /// </summary>
    public class ReportRequestEventArgs : EventArgs
    {
        public ReportRequestType RequestType { get; private set; }
        public string FilePath { get; private set; }

        public ReportRequestEventArgs(ReportRequestType requestType, string filePath = null)
        {
            RequestType = requestType;
            FilePath = filePath;
        }
    }
}
