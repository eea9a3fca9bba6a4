using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Cal.CalIO.ColorSpace;

namespace Cal.CalIO
{
    // Colour cube: every combination of the channel steps (0, 25, 50, 75, 100 %); a ramp (black to one gamut colour)
    // can be picked to show. Its volumes: the target gamut's (outer) and the measured cube shell's (inner, empty until
    // the whole shell is read; a colour volume read's shell in the colour checker set, else this cube's), with their gamut rings.
    public class CubeDataSet : CalDataSet, IFilterableDataset
    {
        private static readonly double[] _Steps = { 0, 0.25, 0.5, 0.75, 1 };
        private GamutColor? _Ramp;

        private double _ExtraWhiteY = double.NaN;

        public CubeDataSet(CalData data) : base(data, RunType.CUBE)
        {
            data.ChildDataChanged += (s, e) => { if (s == data.ColorCheckerData) UpdateVolumes(_ExtraWhiteY); };
        }

        public GamutVolume OuterGamut { get; private set; }
        public GamutVolume InnerGamut { get; private set; }
        public List<GamutRingVolume> GamutRingVolumes { get; private set; } = new List<GamutRingVolume>();

        // Makes the volumes again; whiteY (cd/m2), when a number, is the white the measured L*a*b* is taken against
        // (an extra white read apart from the cube), else the cube's own white.
        public void UpdateVolumes(double whiteY)
        {
            _ExtraWhiteY = whiteY;
            var gamut = Options.GamutCoordinates;
            var formula = Options.GammaController;
            OuterGamut = GamutVolume.CalculatedGamutVolumes.FirstOrDefault(g => g.IsMatch(gamut, formula))
                ?? GamutVolume.AddGamutVolumesFromCalmanCalcs(gamut, formula);
            InnerGamut = MeasuredVolume(whiteY);
            GamutRingVolumes = RingVolumes(OuterGamut.Tesselation, InnerGamut.Tesselation);
            OnPropertyChanged(nameof(OuterGamut));
            OnPropertyChanged(nameof(InnerGamut));
            OnPropertyChanged(nameof(GamutRingVolumes));
        }

        private GamutVolume MeasuredVolume(double whiteY)
        {
            // the colour checker set's points when they are a cube's shell (n levels: n^3 - (n-2)^3 patterns)
            var points = Data.ColorCheckerData?.Measurements.ToList() ?? new List<MeasureDataPoint>();
            var steps = points.SelectMany(p => new[] { p.RedStimulus, p.GreenStimulus, p.BlueStimulus }).Distinct().OrderBy(v => v).ToArray();
            int n = steps.Length;
            if (n < 2 || points.Count != n * n * n - (n - 2) * (n - 2) * (n - 2))
            {
                points = Measurements.ToList();
                steps = _Steps;
                n = steps.Length;
            }
            var nodes = new Dictionary<(int, int, int), MeasureDataPoint>();
            foreach (var p in points)
            {
                nodes[(Array.IndexOf(steps, p.RedStimulus), Array.IndexOf(steps, p.GreenStimulus), Array.IndexOf(steps, p.BlueStimulus))] = p;
            }
            bool shellRead = nodes.Where(kv => IsShell(kv.Key, n)).All(kv => kv.Value.IsSet);
            MeasureDataPoint white;
            if (!shellRead || !nodes.TryGetValue((n - 1, n - 1, n - 1), out white) || !(white.Y > 0))
            {
                return GamutVolume.Empty;
            }
            double scale = double.IsNaN(whiteY) || !(whiteY > 0) ? 1 : whiteY / white.Y;
            var whiteXYZ = new XYZ(white.X * scale, white.Y * scale, white.Z * scale);
            return GamutVolume.FromCubeShell("Measured", n, (r, g, b) =>
            {
                MeasureDataPoint p;
                return nodes.TryGetValue((r, g, b), out p) && p.IsSet ? p.XYZ : null;
            }, whiteXYZ);
        }

        private static bool IsShell((int r, int g, int b) node, int n)
        {
            return new[] { node.r, node.g, node.b }.Any(i => i == 0 || i == n - 1);
        }

        // Volume below each ring's lightness from the largest chroma per 1 L* band and 2 degree hue sector.
        private static List<GamutRingVolume> RingVolumes(Tesselation target, Tesselation measured)
        {
            var rings = new List<GamutRingVolume>();
            double sector = 2 * Math.PI / Tesselation.HueCount, t = 0, m = 0, both = 0;
            for (int l = 0; l < Tesselation.LevelCount; l++)
            {
                for (int h = 0; h < Tesselation.HueCount; h++)
                {
                    double hue = (h + 0.5) * 360.0 / Tesselation.HueCount;
                    double ct = target.GetMaxChroma(l, hue), cm = measured.GetMaxChroma(l, hue), cb = Math.Min(ct, cm);
                    t += 0.5 * sector * ct * ct;
                    m += 0.5 * sector * cm * cm;
                    both += 0.5 * sector * cb * cb;
                }
                if ((l + 1) % 10 == 0)
                {
                    rings.Add(new GamutRingVolume
                    {
                        Level = l + 1, TargetVolume = t, MeasuredVolume = m,
                        VolumeRatio = t > 0 ? 100 * m / t : double.NaN, Coverage = t > 0 ? 100 * both / t : double.NaN
                    });
                }
            }
            return rings;
        }

        protected override void AfterMeasurementsChanged()
        {
            UpdateVolumes(_ExtraWhiteY);
        }

        protected override void OnOptionChanged(string name)
        {
            if (name == nameof(IOptions.GamutCoordinates) || name == nameof(IOptions.GammaController))
            {
                UpdateVolumes(_ExtraWhiteY);
            }
        }

        // The points of the ramp picked with SetToRamp, else all.
        public IEnumerable<MeasureDataPoint> FilteredPoints
        {
            get
            {
                if (_Ramp == null)
                {
                    return Measurements;
                }
                return Measurements.Where(p => _Steps.Any(level => SameStimuli(p, GamutMeasureDataPoint.Stimuli(_Ramp.Value, level)))).ToList();
            }
        }

        public void SetToRamp(GamutColor color)
        {
            _Ramp = color;
            OnPropertyChanged(nameof(FilteredPoints));
            OnDataPointsUpdated();
        }

        protected override IEnumerable<MeasureDataPoint> BuildPoints()
        {
            int index = 0;
            foreach (var r in _Steps)
            {
                foreach (var g in _Steps)
                {
                    foreach (var b in _Steps)
                    {
                        yield return new MeasureDataPoint(this, index++,
                            string.Format(CultureInfo.InvariantCulture, "{0:0}/{1:0}/{2:0}", r * 100, g * 100, b * 100), r, g, b);
                    }
                }
            }
        }

        private static bool SameStimuli(MeasureDataPoint p, double[] s)
        {
            return Math.Abs(p.RedStimulus - s[0]) < 1e-9 && Math.Abs(p.GreenStimulus - s[1]) < 1e-9 && Math.Abs(p.BlueStimulus - s[2]) < 1e-9;
        }
    }
}
