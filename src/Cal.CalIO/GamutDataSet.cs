using System;
using System.Collections.Generic;
using System.Linq;

namespace Cal.CalIO
{
    // Gamut: white, primaries, secondaries at the gamut level, and black; infrared channels of meters that have them.
    public class GamutDataSet : CalDataSet, IFilterableDataset
    {
        private static readonly GamutColor[] Colors = (GamutColor[])Enum.GetValues(typeof(GamutColor));
        private readonly Dictionary<GamutColor, double[]> _IR = new Dictionary<GamutColor, double[]>();

        public GamutDataSet(CalData data) : base(data, RunType.GAMUT)
        {
        }

        // The target gamut or gamma changed.
        public event EventHandler TargetGamutChanged;

        public IEnumerable<MeasureDataPoint> FilteredPoints { get { return Measurements; } }

        // Infrared readings by GamutColor index, from White on, as far as every colour has them.
        public List<double[]> IR
        {
            get
            {
                var list = new List<double[]>();
                double[] ir;
                while (list.Count < Colors.Length && _IR.TryGetValue((GamutColor)list.Count, out ir) && ir.Length > 0)
                {
                    list.Add(ir);
                }
                return list;
            }
        }

        public MeasureDataPoint GetSingleMeasure(GamutColor color)
        {
            return Measurements.OfType<GamutMeasureDataPoint>().FirstOrDefault(p => p.Color == color);
        }

        public MeasureDataPoint GetSingleMeasure(int colorIndex)
        {
            return GetSingleMeasure((GamutColor)colorIndex);
        }

        public override void SetMeasurement(int patternIndex, MeterReading reading)
        {
            var point = PointAt(patternIndex) as GamutMeasureDataPoint;
            if (point != null)
            {
                _IR[point.Color] = reading.IR ?? new double[0];
            }
            base.SetMeasurement(patternIndex, reading);
        }

        public override void ClearData()
        {
            _IR.Clear();
            base.ClearData();
        }

        internal void OnTargetGamutChanged()
        {
            TargetGamutChanged?.Invoke(this, EventArgs.Empty);
        }

        protected override bool IsLevelOption(string name)
        {
            return name == nameof(IOptions.GamutLevel) || base.IsLevelOption(name);
        }

        protected override IEnumerable<MeasureDataPoint> BuildPoints()
        {
            double level = Options.GamutLevel / 100d;
            return Colors.Select(c =>
            {
                var s = GamutMeasureDataPoint.Stimuli(c, level);
                return (MeasureDataPoint)new GamutMeasureDataPoint(this, (int)c, c.ToString(), c, s[0], s[1], s[2]);
            });
        }

        protected internal override MeasureDataPoint WhiteAtLevelOf(MeasureDataPoint point)
        {
            return GetSingleMeasure(GamutColor.White);
        }

        protected override MeasureDataPoint CreateSinglePoint(MeasureDataPoint atCursor)
        {
            var g = (GamutMeasureDataPoint)atCursor;
            return new GamutMeasureDataPoint(this, g.PatternIndex, g.Label, g.Color, g.RedStimulus, g.GreenStimulus, g.BlueStimulus);
        }
    }
}
