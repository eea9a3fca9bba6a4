namespace CalAppPlatform
{
    // Where workflow and report files named without a folder are loaded from and saved to.
    public class WorkflowLoadSavePaths
    {
        public WorkflowLoadSavePaths(string workflowPath, string reportPath)
        {
            WorkflowPath = workflowPath;
            ReportPath = reportPath;
        }

        public string WorkflowPath { get; set; }
        public string ReportPath { get; set; }
    }
}
