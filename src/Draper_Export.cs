using System;
using System.Collections.Generic;
using OfficeOpenXml;

namespace CalMAN_Workflow
{
    // Writes the Draper screen-fabric report (.xlsx, through EPPlus): the fabric's user fields, the two 13-point luminance
    // series, the white luminance of the 2 x 4 screen positions at 0, 10 and 30 degrees, and six single luminances.
    public class Draper_Export
    {
        public byte[] GetDraperFile(Dictionary<string, string> workflowFields, double[] bsSO_Measures, double[] rawMeasures,
            double[] contrastWhite, double[] contrastWhiteX, double[] contrastWhite10deg, double[] contrastWhite10degX,
            double[] contrastWhite30deg, double[] contrastWhite30degX, double y27, double y28, double y29, double y30, double y31, double y32)
        {
            if (workflowFields == null)
                throw new ArgumentNullException(nameof(workflowFields));
            using (var package = new ExcelPackage())
            {
                ExcelWorksheet sheet = package.Workbook.Worksheets.Add("Draper");
                int row = 1;
                sheet.Cells[row++, 1].Value = "Fabric";
                // The fields in order; a "Blank" key leaves its row empty.
                foreach (KeyValuePair<string, string> field in workflowFields)
                {
                    if (!field.Key.StartsWith("Blank", StringComparison.Ordinal))
                    {
                        sheet.Cells[row, 1].Value = field.Key;
                        sheet.Cells[row, 2].Value = field.Value;
                    }
                    row++;
                }

                row++;
                sheet.Cells[row, 1].Value = "Point";
                sheet.Cells[row, 2].Value = "BsSO Y (cd/m2)";
                sheet.Cells[row++, 3].Value = "Raw Y (cd/m2)";
                for (int i = 0; i < Math.Max(Length(bsSO_Measures), Length(rawMeasures)); i++, row++)
                {
                    sheet.Cells[row, 1].Value = i + 1;
                    SetValue(sheet, row, 2, bsSO_Measures, i);
                    SetValue(sheet, row, 3, rawMeasures, i);
                }

                row++;
                string[] headers = { "Position", "White 0°", "White 0° x", "White 10°", "White 10° x", "White 30°", "White 30° x" };
                for (int c = 0; c < headers.Length; c++)
                    sheet.Cells[row, c + 1].Value = headers[c];
                row++;
                double[][] series = { contrastWhite, contrastWhiteX, contrastWhite10deg, contrastWhite10degX, contrastWhite30deg, contrastWhite30degX };
                // Eight positions: two rows of four columns.
                for (int i = 0; i < 8; i++, row++)
                {
                    sheet.Cells[row, 1].Value = string.Format("Row {0} Col {1}", i / 4 + 1, i % 4 + 1);
                    for (int s = 0; s < series.Length; s++)
                        SetValue(sheet, row, s + 2, series[s], i);
                }

                row++;
                double[] singles = { y27, y28, y29, y30, y31, y32 };
                for (int i = 0; i < singles.Length; i++, row++)
                {
                    sheet.Cells[row, 1].Value = "Y " + (27 + i);
                    sheet.Cells[row, 2].Value = singles[i];
                }
                sheet.Cells[1, 1, row, 7].AutoFitColumns();
                return package.GetAsByteArray();
            }
        }

        private static int Length(double[] values)
        {
            return values == null ? 0 : values.Length;
        }

        private static void SetValue(ExcelWorksheet sheet, int row, int col, double[] values, int i)
        {
            if (values != null && i < values.Length)
                sheet.Cells[row, col].Value = values[i];
        }
    }
}
