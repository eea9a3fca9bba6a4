using System;
using System.IO;
using System.Linq;

namespace Cal.CalIO
{
    // Utility's hand-over of measurements to the colour engine (CalWinCOM) as an MDFF file.
    public static partial class Utility
    {
        /// <summary>
        /// Writes the context's measured CGT patches (R G B stimulus 0..1, X Y Z) to inputFile as MDFF, with the data range of
        /// its options; mdffFile is set to the written file. False when nothing is measured or the file cannot be written.
        /// </summary>
        public static bool MarshalMeasurementsToMDFF(string inputFile, CalContext context, ref string mdffFile)
        {
            var rows = context?.Data?.CGTData?.Measurements?.OfType<MeasureDataPoint>()
                .Where(p => p.IsSet)
                .Select(p => new[] { p.RedStimulus, p.GreenStimulus, p.BlueStimulus, p.X, p.Y, p.Z })
                .ToList();
            if (rows == null || rows.Count == 0)
                return false;
            try
            {
                CalWinCOM.CalColorLibCOM.WriteMDFF(inputFile, rows, (short)(context.Options.IsVideoLevels ? 2 : 1));
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException)
            {
                return false;
            }
            mdffFile = inputFile;
            return true;
        }
    }
}
