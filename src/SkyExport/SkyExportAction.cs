using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Serialization;
using Cal.CalIO;
using CalAppPlatform;
using CalMAN_Workflow.SkyExport;

namespace CalMAN_Workflow
{
    // WORKFLOW.EXPORT_SKY_CDF: the calibration's steps (one SkyCalibrationStepXML per data-history page that holds
    // measurements) as XML in a zip named after the workflow with the .cdf extension, saved where the user picks.
    public static class SkyExportAction
    {
        public static void DoExport(CalAppContext appContext)
        {
            Workflow workflow = appContext.CurrentWorkflow;
            SkyCalibrationStepXML[] steps = workflow.LayoutCategories.SelectMany(c => c.Layouts).SelectMany(l => l.History)
                .Where(h => h.calContext is CalContext).Select(h => new SkyCalibrationStepXML
                {
                    Name = h.FullName,
                    Points = ((CalContext)h.calContext).Data.DataSets.SelectMany(s => s.Measurements).Where(p => p.IsSet)
                        .Select(p => new SkyMeasuredPointXML(p)).ToList()
                }).Where(s => s.Points.Count > 0).ToArray();

            string name = WorkflowActionAgent.ReplaceInvalidFileNameChars(workflow.ElementName);
            var request = new ShellDialogRequestEventArgs(ShellDialogs.SaveFile, "Sky CDF (*.cdf)|*.cdf",
                Path.Combine(appContext.ConfigManager.UsersFileInfo.CustReportsDirPath, name + ".cdf"));
            if (!appContext.RequestShellDialog(request) || !(request.Result is string path))
            {
                return;
            }
            using (ZipArchive zip = new ZipArchive(File.Create(path), ZipArchiveMode.Create))
            using (Stream entry = zip.CreateEntry(name + ".xml").Open())
            {
                new XmlSerializer(typeof(SkyCalibrationStepXML[])).Serialize(entry, steps);
            }
            UI_IUserInteraction.ShowUserMessage(Localizer.LOC("FILE_WRITTEN").Replace("{0}", path), "", MessageBoxIcon.Information);
        }
    }
}
