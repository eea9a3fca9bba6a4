using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace Cal.CalIO
{
    // Reads the Dolby Vision target patches (white, the primaries and secondaries at full level, black) and writes the Dolby
    // update file into saveFolder: one line a patch, its name, RGB level (%) and measured XYZ and xyY.
    public class ReadWriteDolbyUpdate : MeterCommand
    {
        public const string FileName = "DolbyVisionUpdate.csv";
        // RGB of each patch, in GamutColor order (white, red, green, blue, cyan, magenta, yellow, black).
        static readonly int[][] Patches = { new[] { 1, 1, 1 }, new[] { 1, 0, 0 }, new[] { 0, 1, 0 }, new[] { 0, 0, 1 },
            new[] { 0, 1, 1 }, new[] { 1, 0, 1 }, new[] { 1, 1, 0 }, new[] { 0, 0, 0 } };

        public ReadWriteDolbyUpdate(string saveFolder, string fileLocation)
            : base(RunType.CUBE, MeterCommandTypes.READDATA)
        {
            SaveFolder = saveFolder;
            FileLocation = fileLocation;
        }

        public string SaveFolder { get; private set; }
        public string FileLocation { get; private set; }

        protected override void Read(CalContext ctx)
        {
            List<string> lines = new List<string> { "Patch,R,G,B,X,Y,Z,x,y,Y" };
            for (int i = 0; i < Patches.Length; i++)
            {
                if (ctx.IOCancled)
                {
                    return;
                }
                int[] p = Patches[i];
                MeterReading m = IOSteps.ShowAndRead(ctx, p[0], p[1], p[2]);
                Formulas.xyz(m.X, m.Y, m.Z, out double x, out double y, out double z);
                lines.Add(string.Join(",", (GamutColor)i, 100 * p[0], 100 * p[1], 100 * p[2],
                    Number(m.X), Number(m.Y), Number(m.Z), Number(x), Number(y), Number(m.Y)));
            }
            FileLocation = Path.Combine(SaveFolder, FileName);
            File.WriteAllLines(FileLocation, lines);
        }

        static string Number(double v)
        {
            return v.ToString("0.######", CultureInfo.InvariantCulture);
        }
    }
}
