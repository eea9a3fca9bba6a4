using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Cal.CalIO
{
    // The 24 patches of the ColorChecker Classic (their published 8-bit sRGB values), with a luminance additivity
    // composite: each patch's luminance against the sum of the measured primaries (gamut data) in its proportions.
    // A colour volume read replaces the patches by its patterns.
    public class ColorCheckerDataSet : XYZ_CalDataSet
    {
        private static readonly (string Label, int R, int G, int B)[] Classic24 =
        {
            ("Dark Skin", 115, 82, 68), ("Light Skin", 194, 150, 130), ("Blue Sky", 98, 122, 157), ("Foliage", 87, 108, 67),
            ("Blue Flower", 133, 128, 177), ("Bluish Green", 103, 189, 170), ("Orange", 214, 126, 44), ("Purplish Blue", 80, 91, 166),
            ("Moderate Red", 193, 90, 99), ("Purple", 94, 60, 108), ("Yellow Green", 157, 188, 64), ("Orange Yellow", 224, 163, 46),
            ("Blue", 56, 61, 150), ("Green", 70, 148, 73), ("Red", 175, 54, 60), ("Yellow", 231, 199, 31),
            ("Magenta", 187, 86, 149), ("Cyan", 8, 133, 161), ("White", 243, 243, 242), ("Neutral 8", 200, 200, 200),
            ("Neutral 6.5", 160, 160, 160), ("Neutral 5", 122, 122, 121), ("Neutral 3.5", 85, 85, 85), ("Black", 52, 52, 52),
        };

        public ColorCheckerDataSet(CalData data) : base(data, RunType.COLORCHECKER)
        {
            CC_CompositeData = new CompositeData();
        }

        public CompositeData CC_CompositeData { get; private set; }

        private List<double[]> _Patterns;

        protected override IEnumerable<(string Label, double R, double G, double B)> Patches
        {
            get
            {
                return _Patterns == null ? Classic24.Select(p => (p.Label, p.R / 255d, p.G / 255d, p.B / 255d))
                    : _Patterns.Select(p => (string.Format(CultureInfo.InvariantCulture, "{0:0.#}/{1:0.#}/{2:0.#}", p[0] * 100, p[1] * 100, p[2] * 100), p[0], p[1], p[2]));
            }
        }

        // Replaces the patches by these RGB patterns (a colour volume read); none: back to the 24 patches.
        public void SetPatterns(IEnumerable<double[]> patterns)
        {
            _Patterns = patterns?.ToList();
            RebuildPoints();
        }

        // Saved readings of patterns other than the 24 patches (a colour volume read) bring those patterns back.
        public override void RestoreSerializedData(XML_DataSet data)
        {
            _Patterns = null;
            var patches = Patches.Select(p => new[] { p.R, p.G, p.B }).ToList();
            var saved = data.Points.Select(p => new[] { p.R, p.G, p.B }).ToList();
            if (saved.Any(rgb => !patches.Any(p => p.Zip(rgb, (a, b) => Math.Abs(a - b)).Max() < 1e-9)))
            {
                _Patterns = saved;
            }
            base.RestoreSerializedData(data);
        }

        protected override void AfterMeasurementsChanged()
        {
            var primaries = new[] { GamutColor.Red, GamutColor.Green, GamutColor.Blue }.Select(c => Data.GamutData.GetSingleMeasure(c)).ToArray();
            int width = Measurements.Count > 0 ? Measurements.Max(p => p.Label.Length) : 0;
            CC_CompositeData.SetPoints(Measurements.Select(p =>
            {
                // a primary's measured luminance per unit of its target linear value, times the patch's
                double predicted = 0;
                for (int i = 0; i < 3; i++)
                {
                    var q = primaries[i];
                    predicted += q != null && q.IsSet ? Linear(p, i) * q.Y / Linear(q, i) : double.NaN;
                }
                double measured = p.IsSet ? p.Y : double.NaN;
                return new CompositeDataPoint
                {
                    Label = p.Label,
                    PaddedLabel = p.Label.PadRight(width),
                    UnitStimulusPercent = p.UnitStimulusPercent,
                    Measured_Y = measured,
                    Predicted_Y = predicted,
                    PercentError = CompositeDataPoint.Error(measured, predicted)
                };
            }).ToList());
        }

        private static double Linear(MeasureDataPoint p, int channel)
        {
            return channel == 0 ? p.Target_Linear_Red : channel == 1 ? p.Target_Linear_Green : p.Target_Linear_Blue;
        }
    }
}
