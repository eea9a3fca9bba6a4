/*
 * Exports an ECDIS .rgb file and two companion files beside it, all sharing the chosen base name.
 * The .rgb text is built from the gamut coordinates, the gamma controller and the dataset's Y
 * range. A .ctfx targets file takes its MaxY and MinY from that same dataset, and a readme is
 * written alongside.
 */
namespace CalMAN_Workflow
{
    using System;
    using CalAppPlatform;
    using Cal.CalIO;
    using System.Windows.Forms;
    using System.IO;
    using System.Security.Cryptography;

    public class ECDIS_Save
    {
        public static void PromptECDIS_Export(CalContext context, XYZ_CalDataSet data)
        {
            try
            {
                SaveFileDialog saveFileDialog = new SaveFileDialog()
                {
                    Filter = "ECDIS (*.rgb)|*.rgb",
                    DefaultExt = "rgb"
                };
                if (saveFileDialog.ShowDialog() == DialogResult.OK)
                {

                    string fileName = Path.GetFileNameWithoutExtension(saveFileDialog.FileName);
                    string directory = Path.GetDirectoryName(saveFileDialog.FileName);

                    string exportFile = ECDIS_Export.GetECDIS_File(context.Options.GamutCoordinates, context.Options.GammaController, data.Y_Min, data.Y_Max);
                    // The .rgb is written first, so a later failure leaves it without its .ctfx.
                    // Any exception is only logged.
                    File.WriteAllText(saveFileDialog.FileName, exportFile);

                    // Example: deck.rgb gives deck.ctfx and "deck readme.txt" in the same folder.
                    string ctfxPath = Path.Combine(directory, fileName + ".ctfx");
                    FullColorspaceTargets_XML xml = ConfigurationManager.ExportTargets(context.Options);
                    xml.MaxY = data.Y_Max;
                    xml.MinY = data.Y_Min;
                    CalXML_Writer.WriteXMLString(new FileInfo(ctfxPath), xml, true);

                    File.WriteAllText(Path.Combine(directory, fileName + " readme.txt"), "In order to validate the ECDIS RGB file at a later date, CalMAN will require the matching ctfx file.");
                }
            }
            catch (Exception e)
            {
                AppLogger.WriteExceptionMessage(e);
            }
        }
    }
}
