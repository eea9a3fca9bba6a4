using System;
using System.Windows.Forms;

namespace CalMAN_Workflow
{
    // The program's start: opens the main window and returns when it closes.
    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            Application.EnableVisualStyles();
            using (Form main = new Form { Text = "CalMAN", Width = 1280, Height = 800 })
            {
                Application.Run(main);
            }
            return 0;
        }
    }
}
