using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Cal.CalIO
{
    // The patches of the colour engine's patch set (options' CGT_Patchset_CSV): one line per patch, "[label,]R,G,B"
    // in percent of the range; lines that do not parse (a header) are skipped.
    public class CGTDataSet : XYZ_CalDataSet
    {
        public CGTDataSet(CalData data) : base(data, RunType.CGT)
        {
        }

        protected override bool IsLevelOption(string name)
        {
            return name == nameof(IOptions.CGT_Patchset_CSV) || base.IsLevelOption(name);
        }

        protected override IEnumerable<(string Label, double R, double G, double B)> Patches
        {
            get
            {
                string path = Options.CGT_Patchset_CSV;
                if (!string.IsNullOrEmpty(path) && !File.Exists(path))
                {
                    // The callers join the patch set's path with Windows separators.
                    path = path.Replace('\\', Path.DirectorySeparatorChar);
                }
                if (string.IsNullOrEmpty(path) || !File.Exists(path))
                {
                    yield break;
                }
                int index = 0;
                foreach (var line in File.ReadAllLines(path))
                {
                    var fields = line.Split(',').Select(f => f.Trim()).ToArray();
                    double r, g, b;
                    if (fields.Length < 3
                        || !double.TryParse(fields[fields.Length - 3], NumberStyles.Float, CultureInfo.InvariantCulture, out r)
                        || !double.TryParse(fields[fields.Length - 2], NumberStyles.Float, CultureInfo.InvariantCulture, out g)
                        || !double.TryParse(fields[fields.Length - 1], NumberStyles.Float, CultureInfo.InvariantCulture, out b))
                    {
                        continue;
                    }
                    index++;
                    string label = fields.Length > 3 ? fields[0] : index.ToString(CultureInfo.InvariantCulture);
                    yield return (label, r / 100d, g / 100d, b / 100d);
                }
            }
        }
    }
}
