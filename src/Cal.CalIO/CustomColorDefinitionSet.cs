using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Cal.CalIO
{
    // A user colour set (patch set) made by the CGT engine's GenerateMDFF: the RGB patches of an MDFF file, in the file's order
    // or shuffled. MDFF text: "MDFF 1", "DataRange <1 full|2 SMPTE|3 SMPTE+>", then "R G B [X Y Z]" per patch (0..1).
    public class CustomColorDefinitionSet
    {
        public CustomColorDefinitionSet(string mdffPath, bool randomize)
        {
            string[] lines = File.ReadAllLines(mdffPath);
            if (lines.Length < 2 || !lines[0].StartsWith("MDFF", StringComparison.Ordinal))
                throw new InvalidDataException("Not an MDFF file: " + mdffPath);
            Name = Path.GetFileNameWithoutExtension(mdffPath);
            short range;
            DataRange = short.TryParse(lines[1].Replace("DataRange", "").Trim(), out range) ? range : (short)1;
            Patches = new List<double[]>();
            foreach (string line in lines.Skip(2))
            {
                string[] parts = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                double[] rgb = new double[3];
                if (parts.Length >= 3 && Enumerable.Range(0, 3).All(i => double.TryParse(parts[i], NumberStyles.Float, CultureInfo.InvariantCulture, out rgb[i])))
                    Patches.Add(rgb);
            }
            if (randomize)
            {
                var random = new Random();
                Patches = Patches.OrderBy(p => random.Next()).ToList();
            }
        }

        public string Name { get; private set; }
        // 1 full range, 2 SMPTE (video levels), 3 SMPTE with super-whites.
        public short DataRange { get; private set; }
        // Stimulus of each patch, red, green, blue 0..1.
        public List<double[]> Patches { get; private set; }
    }
}
