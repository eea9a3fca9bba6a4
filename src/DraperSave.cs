/*
 * Exports fabric measurement results to an .xlsx file the user picks. PromptDraper_Export drives
 * the whole path. Once the save dialog is confirmed, it reads workflow user fields into a
 * dictionary, grayscale Y readings from layout category 2, and the first and second uniformity
 * points of a 2x4 grid from category 1. It hands all of these to a builder that returns the file
 * bytes, then writes them through WriteFiles. Each reader indexes fixed layouts and a history
 * entry, so the workflow must already hold those measurements.
 */
namespace CalMAN_Workflow
{
    using System;
    using System.Linq;
    using CalAppPlatform;
    using Cal.CalIO;
    using System.Collections.Generic;
    using System.Windows.Forms;
    using System.IO;
    using System.Security.Cryptography;

    public class DraperSave
    {
        /// <summary>
        /// An exception raised while reading the workflow is caught below and only logged, so the
        /// user gets no file and no message. Examples are a missing user field, an absent layout or
        /// history index, or a dataset of another type. Write failures are handled inside
        /// WriteFiles and never reach this handler.
        /// </summary>
        public static void PromptDraper_Export(Workflow workflow)
        {
            try
            {
                SaveFileDialog saveFileDialog = new SaveFileDialog()
                {
                    Filter = "Excel (*.xlsx)|*.xlsx",
                    DefaultExt = "xlsx",
                };
                // Cancelling the dialog skips everything, so no workflow data is read.
                if (saveFileDialog.ShowDialog() == DialogResult.OK)
                {
                    string fileName = Path.GetFileNameWithoutExtension(saveFileDialog.FileName);
                    string directory = Path.GetDirectoryName(saveFileDialog.FileName);
                    Dictionary<string, string> workflowFields = GetWorkflowFields(workflow);

                    double[] bsSO_measures = GetBsSO_Measures(workflow);
                    double[] raw_measures = GetRawMeasures(workflow);
                    // Layouts 3, 4 and 5 of category 1 each yield two eight-value arrays.
                    // GetContrastWhite takes the second point of each grid cell and
                    // GetContrastBlack takes the first. Each pair is passed on in that order.
                    double[] contrast_white = GetContrastWhite(workflow, 3);
                    double[] contrast_white_x = GetContrastBlack(workflow, 3);
                    double[] contrast_white_10deg = GetContrastWhite(workflow, 4);
                    double[] contrast_white_10deg_x = GetContrastBlack(workflow, 4);
                    double[] contrast_white_30deg = GetContrastWhite(workflow, 5);
                    double[] contrast_white_30deg_x = GetContrastBlack(workflow, 5);

                    // The last six arguments are single Y readings from layouts 27 to 32 of
                    // category 2, history 0. The builder takes its arguments by position, so
                    // reordering any argument changes what it receives.
                    byte[] exportFile = new Draper_Export().GetDraperFile(workflowFields, bsSO_measures, raw_measures,
                        contrast_white, contrast_white_x, contrast_white_10deg, contrast_white_10deg_x, contrast_white_30deg, contrast_white_30deg_x,
                        GetY(workflow, 2, 27, 0), GetY(workflow, 2, 28, 0), GetY(workflow, 2, 29, 0), GetY(workflow, 2, 30, 0), GetY(workflow, 2, 31, 0), GetY(workflow, 2, 32, 0));
                    // DefaultExt makes the dialog append .xlsx when the user types no extension.
                    WriteFiles(saveFileDialog.FileName, exportFile);
                }
            }
            catch (Exception e)
            {
                AppLogger.WriteExceptionMessage(e);
            }
        }

        /// <summary>
        /// Looks up each key with First, which throws InvalidOperationException when a key is
        /// missing, so every listed user field must exist. Dictionary.Add throws on a repeated key,
        /// so each placeholder needs its own name, as Blank1 to Blank6 show.
        /// </summary>
        private static Dictionary<string, string> GetWorkflowFields(Workflow workflow)
        {
            Dictionary<string, string> workflowFields = new Dictionary<string, string>();
            workflowFields.Add("Fabric Part #", workflow.UserFieldSource.UserFields.First(temp => temp.Key == "Fabric Part #").Value);
            workflowFields.Add("Fabric ID", workflow.UserFieldSource.UserFields.First(temp => temp.Key == "Fabric ID").Value);
            workflowFields.Add("Fabric Type", workflow.UserFieldSource.UserFields.First(temp => temp.Key == "Fabric Type").Value);
            workflowFields.Add("Fabric Viewing Type", workflow.UserFieldSource.UserFields.First(temp => temp.Key == "Fabric Viewing Type").Value);
            // Placeholder entries carry empty values and sit between the real fields in insertion
            // order.
            workflowFields.Add("Blank1", "");
            workflowFields.Add("Blank2", "");
            workflowFields.Add("Fabric Half Gain Angle", workflow.UserFieldSource.UserFields.First(temp => temp.Key == "Fabric Half Gain Angle").Value);
            workflowFields.Add("Blank3", "");
            workflowFields.Add("Fabric Gloss", workflow.UserFieldSource.UserFields.First(temp => temp.Key == "Fabric Gloss").Value);
            workflowFields.Add("Blank4", "");
            workflowFields.Add("Blank5", "");
            workflowFields.Add("Blank6", "");
            workflowFields.Add("Fabric Polarization", workflow.UserFieldSource.UserFields.First(temp => temp.Key == "Fabric Polarization").Value);
            workflowFields.Add("Fabric Color Temperature", workflow.UserFieldSource.UserFields.First(temp => temp.Key == "Fabric Color Temperature").Value);
            workflowFields.Add("Fabric Transmittance", workflow.UserFieldSource.UserFields.First(temp => temp.Key == "Fabric Transmittance").Value);
            workflowFields.Add("Roll Width", workflow.UserFieldSource.UserFields.First(temp => temp.Key == "Roll Width").Value);
            workflowFields.Add("Fabric Thickness", workflow.UserFieldSource.UserFields.First(temp => temp.Key == "Fabric Thickness").Value);
            workflowFields.Add("Fabric Weight", workflow.UserFieldSource.UserFields.First(temp => temp.Key == "Fabric Weight").Value);
            workflowFields.Add("Fabric Tensile Strength", workflow.UserFieldSource.UserFields.First(temp => temp.Key == "Fabric Tensile Strength").Value);
            workflowFields.Add("Fabric Peel Strength", workflow.UserFieldSource.UserFields.First(temp => temp.Key == "Fabric Peel Strength").Value);
            workflowFields.Add("Fabric Stretch", workflow.UserFieldSource.UserFields.First(temp => temp.Key == "Fabric Stretch").Value);
            workflowFields.Add("Fabric Shrink", workflow.UserFieldSource.UserFields.First(temp => temp.Key == "Fabric Shrink").Value);
            workflowFields.Add("Fabric Stretch/Recover", workflow.UserFieldSource.UserFields.First(temp => temp.Key == "Fabric Stretch/Recover").Value);
            workflowFields.Add("Fabric Foldability", workflow.UserFieldSource.UserFields.First(temp => temp.Key == "Fabric Foldability").Value);
            workflowFields.Add("Fabric Flame Resistance", workflow.UserFieldSource.UserFields.First(temp => temp.Key == "Fabric Flame Resistance").Value);
            workflowFields.Add("Fabric Plasticizer", workflow.UserFieldSource.UserFields.First(temp => temp.Key == "Fabric Plasticizer").Value);
            workflowFields.Add("Fabric Coating Thickness", workflow.UserFieldSource.UserFields.First(temp => temp.Key == "Fabric Coating Thickness").Value);
            return workflowFields;
        }

        /// <summary>
        /// Reads the Y values of layouts 1 to 13 in category 2 into a reversed array. GrayScaleData
        /// must be a CalDataSet; otherwise the as cast yields null and the property access throws.
        /// </summary>
        private static double[] GetBsSO_Measures(Workflow workflow)
        {
            double[] measures = new double[13];
            for (int i = 1; i <= 13; ++i)
            {
                // The index simplifies to 13 - i: i = 1 writes measures[12], and i = 13 writes
                // measures[0].
                measures[13 - (i - 1) - 1] = (workflow.LayoutCategories[2].Layouts[i].History[0].calContext.Data.GrayScaleData as CalDataSet).CurrentSingleMeasure.Y;
            }
            return measures;
        }

        /// <summary>
        /// Reads layouts 14 to 26 of category 2 in order, so layout 14 fills index 0 and layout 26
        /// fills index 12. The array size of 13 matches that range.
        /// </summary>
        private static double[] GetRawMeasures(Workflow workflow)
        {
            double[] measures = new double[13];
            for (int i = 14; i <= 26; ++i)
            {
                measures[i - 14] = (workflow.LayoutCategories[2].Layouts[i].History[0].calContext.Data.GrayScaleData as CalDataSet).CurrentSingleMeasure.Y;
            }
            return measures;
        }

        /// <summary>
        /// Reads the uniformity data at category 1, layout id, history 0. Returns eight Y values in
        /// row-major order over a two-row, four-column grid: row 0 columns 0 to 3, then row 1. Each
        /// value comes from the second point, index 1, of the cell's collection. First throws if a
        /// cell is missing, and each cell must hold at least two points.
        /// </summary>
        private static double[] GetContrastWhite(Workflow workflow, int id)
        {
            UniformityDataSet test_data = workflow.LayoutCategories[1].Layouts[id].History[0].calContext.Data.UniformityData;
            return new double[]
            {
                ((test_data.UniformityCollections.First(coll => coll.Row == 0 && coll.Col == 0) as MeasureCollection)[1] as MeasureDataPoint).Y,
                ((test_data.UniformityCollections.First(coll => coll.Row == 0 && coll.Col == 1) as MeasureCollection)[1] as MeasureDataPoint).Y,
                ((test_data.UniformityCollections.First(coll => coll.Row == 0 && coll.Col == 2) as MeasureCollection)[1] as MeasureDataPoint).Y,
                ((test_data.UniformityCollections.First(coll => coll.Row == 0 && coll.Col == 3) as MeasureCollection)[1] as MeasureDataPoint).Y,
                ((test_data.UniformityCollections.First(coll => coll.Row == 1 && coll.Col == 0) as MeasureCollection)[1] as MeasureDataPoint).Y,
                ((test_data.UniformityCollections.First(coll => coll.Row == 1 && coll.Col == 1) as MeasureCollection)[1] as MeasureDataPoint).Y,
                ((test_data.UniformityCollections.First(coll => coll.Row == 1 && coll.Col == 2) as MeasureCollection)[1] as MeasureDataPoint).Y,
                ((test_data.UniformityCollections.First(coll => coll.Row == 1 && coll.Col == 3) as MeasureCollection)[1] as MeasureDataPoint).Y
            };
        }

        /// <summary>
        /// Walks the same cells in the same order as GetContrastWhite but reads the first point,
        /// index 0. The two arrays therefore line up cell for cell.
        /// </summary>
        private static double[] GetContrastBlack(Workflow workflow, int id)
        {
            UniformityDataSet test_data = workflow.LayoutCategories[1].Layouts[id].History[0].calContext.Data.UniformityData;
            return new double[]
            {
                ((test_data.UniformityCollections.First(coll => coll.Row == 0 && coll.Col == 0) as MeasureCollection)[0] as MeasureDataPoint).Y,
                ((test_data.UniformityCollections.First(coll => coll.Row == 0 && coll.Col == 1) as MeasureCollection)[0] as MeasureDataPoint).Y,
                ((test_data.UniformityCollections.First(coll => coll.Row == 0 && coll.Col == 2) as MeasureCollection)[0] as MeasureDataPoint).Y,
                ((test_data.UniformityCollections.First(coll => coll.Row == 0 && coll.Col == 3) as MeasureCollection)[0] as MeasureDataPoint).Y,
                ((test_data.UniformityCollections.First(coll => coll.Row == 1 && coll.Col == 0) as MeasureCollection)[0] as MeasureDataPoint).Y,
                ((test_data.UniformityCollections.First(coll => coll.Row == 1 && coll.Col == 1) as MeasureCollection)[0] as MeasureDataPoint).Y,
                ((test_data.UniformityCollections.First(coll => coll.Row == 1 && coll.Col == 2) as MeasureCollection)[0] as MeasureDataPoint).Y,
                ((test_data.UniformityCollections.First(coll => coll.Row == 1 && coll.Col == 3) as MeasureCollection)[0] as MeasureDataPoint).Y
            };
        }

        /// <summary>
        /// General single-reading form of the grayscale lookups above, with the same CalDataSet
        /// requirement.
        /// </summary>
        private static double GetY(Workflow workflow, int category, int layout, int history)
        {
            return (workflow.LayoutCategories[category].Layouts[layout].History[history].calContext.Data.GrayScaleData as CalDataSet).CurrentSingleMeasure.Y;
        }

        /// <summary>
        /// Creates or overwrites the file. On any failure it shows a localized error with the path
        /// formatted into it and returns false; it returns true only after a successful write.
        /// </summary>
        private static bool WriteFiles(string filePath, byte[] data)
        {
            try
            {
                File.WriteAllBytes(filePath, data);
            }
            catch
            {
                CalAppPlatform.UI_IUserInteraction.ShowUserMessage(string.Format(Localizer.LOC("EXPORT_SAVE_ERROR"), filePath), Localizer.LOC("ERROR"), MessageBoxIcon.Asterisk);
                return false;
            }
            return true;
        }

    }
}
