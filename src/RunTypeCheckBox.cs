/*
 * Plain data holder pairing a run type with a name and a checked flag, with no logic.
 */
namespace CalMAN_Workflow
{
    using System.Media;
    using System.Windows.Forms;
    using System.Xml.Schema;
    using Cal.CalIO;
    using CalAppPlatform;
    using CalBinding;

    public class RunTypeCheckBox
    {
        public bool IsChecked { get; set; }
        public RunType RunType { get; set; }
        public string Name { get; set; }
    }
}
