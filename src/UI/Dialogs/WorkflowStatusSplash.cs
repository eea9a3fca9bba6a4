using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace CalMAN_Workflow
{
    // The status splash of a workflow load or save: runs the work on a background worker while it is shown, shows the
    // status text, and closes with OK on success or Cancel when the work threw.
    public class WorkflowStatusSplash : ShellDialog, IWorkflowStatusSplash
    {
        private readonly Label status = new Label { TextAlign = System.Drawing.ContentAlignment.MiddleCenter };
        private readonly BackgroundWorker worker = new BackgroundWorker();
        private object argument;

        public WorkflowStatusSplash() : base("CalMAN", 380, 140)
        {
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ControlBox = false;
            AddBody(status);
            Controls.Add(new ProgressBar { Dock = DockStyle.Bottom, Style = ProgressBarStyle.Marquee, Height = 14 });
            Buttons.Visible = false;
            worker.RunWorkerCompleted += Worker_RunWorkerCompleted;
        }

        public string Status
        {
            get { return status.Text; }
            set
            {
                if (IsHandleCreated && InvokeRequired) BeginInvoke(new Action(() => status.Text = value));
                else status.Text = value;
            }
        }

        public WorkflowSaveRestoreTypes RestoreType { get; private set; }

        public bool? CompletedSuccessfully { get; private set; }

        public bool ClearedPreviousWorkflow { get; set; } = true;

        // What the work handed back (DoWorkEventArgs.Result).
        public object Result { get; private set; }

        public Exception Error { get; private set; }

        public void SetWork(DoWorkEventHandler workHandler, object arg, WorkflowSaveRestoreTypes restoreType)
        {
            worker.DoWork += workHandler;
            argument = arg;
            RestoreType = restoreType;
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            worker.RunWorkerAsync(argument);
        }

        private void Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Error = e.Error;
            CompletedSuccessfully = e.Error == null;
            if (e.Error == null)
            {
                Result = e.Result;
            }
            else
            {
                CalAppPlatform.AppLogger.WriteExceptionMessage(e.Error);
            }
            DialogResult = e.Error == null ? DialogResult.OK : DialogResult.Cancel;
        }
    }
}
