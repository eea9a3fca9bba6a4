using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Cal.CalIO
{
    // A set of grayscale stimulus levels (a family such as "11_Point") with its mask of pattern bits for the bit depth in use.
    public class CalLevels
    {
        // Families offered for every bit depth: key, display name, levels in percent.
        private static readonly (string Key, string Name, double[] Levels)[] Families =
        {
            ("Black_Only", "Black Only", new double[] { 0 }),
            ("White_Only", "White Only", new double[] { 100 }),
            ("Black_White", "Black and White", new double[] { 0, 100 }),
            ("3_Point", "3 Point", new double[] { 0, 50, 100 }),
            ("5_Point", "5 Point", new double[] { 0, 25, 50, 75, 100 }),
            ("11_Point", "11 Point (10%)", Steps(10)),
            ("21_Point", "21 Point (5%)", Steps(5)),
        };

        public CalLevels(string key, string name, IEnumerable<double> levels, bool is8Bit, bool isVideoLevels)
        {
            LevelFamily = new KeyValuePair<string, string>(key, name);
            Is8Bit = is8Bit;
            IsVideoLevels = isVideoLevels;
            PatternMask = new BitArray(is8Bit ? 256 : 1024);
            foreach (double level in levels)
            {
                PatternMask[Utility.GetBitFromPercent(level, is8Bit, isVideoLevels)] = true;
            }
        }

        // Key: the family's identifier ("Black_Only", "11_Point"...); Value: its display name.
        public KeyValuePair<string, string> LevelFamily { get; private set; }
        public BitArray PatternMask { get; private set; }
        public bool Is8Bit { get; private set; }
        public bool IsVideoLevels { get; private set; }

        // The selected pattern bits, lowest first.
        public IEnumerable<int> Bits
        {
            get
            {
                for (int i = 0; i < PatternMask.Length; i++)
                {
                    if (PatternMask[i])
                    {
                        yield return i;
                    }
                }
            }
        }

        // The selected levels as stimulus fractions 0..1 (the bit's nominal position between black and white).
        public IEnumerable<double> Stimuli
        {
            get { return Bits.Select(bit => StimulusOfBit(bit, Is8Bit, IsVideoLevels)); }
        }

        // Stimulus fraction of a code value: 0 at the range's black, 1 at its white (above 1 for video super-whites).
        public static double StimulusOfBit(int bit, bool is8Bit, bool isVideoLevels)
        {
            int black = Utility.GetBitFromPercent(0, is8Bit, isVideoLevels);
            int white = Utility.GetBitFromPercent(100, is8Bit, isVideoLevels);
            return (bit - black) / (double)(white - black);
        }

        // Every bit of the range (one level per code value) is a family of its own too.
        public static List<CalLevels> GetStandardLevels(bool is8Bit, bool isVideoLevels)
        {
            var list = Families.Select(f => new CalLevels(f.Key, f.Name, f.Levels, is8Bit, isVideoLevels)).ToList();
            int max = is8Bit ? 255 : 1023;
            int black = Utility.GetBitFromPercent(0, is8Bit, isVideoLevels);
            int white = Utility.GetBitFromPercent(100, is8Bit, isVideoLevels);
            var all = new CalLevels("All_Bits", "Every Level", new double[0], is8Bit, isVideoLevels);
            for (int bit = black; bit <= white && bit <= max; bit++)
            {
                all.PatternMask[bit] = true;
            }
            list.Add(all);
            return list;
        }

        // Levels of n points evenly spread from black to white, as bits of the range.
        public static CalLevels EvenlySpaced(int points, bool is8Bit, bool isVideoLevels)
        {
            var levels = Enumerable.Range(0, points).Select(i => points == 1 ? 100d : 100d * i / (points - 1));
            return new CalLevels(points + "_Expected", points + " Point", levels, is8Bit, isVideoLevels);
        }

        private static double[] Steps(double step)
        {
            return Enumerable.Range(0, (int)(100 / step) + 1).Select(i => i * step).ToArray();
        }

        public override string ToString()
        {
            return LevelFamily.Value;
        }
    }
}
