using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;

namespace Cal.CalIO
{
    // Uniformity: a grid (options' rows x columns) of cells, each read at black [0] and white [1]; the cursor
    // (CurrentRow, CurrentCol) is the cell read next.
    public class UniformityDataSet : CalDataSet, IFilterableDataset
    {
        private int _CurrentRow, _CurrentCol;
        private readonly Dictionary<MeasureDataPoint, MeasureCollection> _CellOf = new Dictionary<MeasureDataPoint, MeasureCollection>();

        public UniformityDataSet(CalData data) : base(data, RunType.UNIFORMITY)
        {
        }

        public ObservableCollection<MeasureCollection> UniformityCollections { get; } = new ObservableCollection<MeasureCollection>();

        public int CurrentRow
        {
            get { return _CurrentRow; }
            set { if (_CurrentRow != value) { _CurrentRow = value; OnPropertyChanged(nameof(CurrentRow)); OnPropertyChanged(nameof(FilteredPoints)); } }
        }

        public int CurrentCol
        {
            get { return _CurrentCol; }
            set { if (_CurrentCol != value) { _CurrentCol = value; OnPropertyChanged(nameof(CurrentCol)); OnPropertyChanged(nameof(FilteredPoints)); } }
        }

        public MeasureCollection CurrentCell
        {
            get { return UniformityCollections.FirstOrDefault(c => c.Row == CurrentRow && c.Col == CurrentCol); }
        }

        // The points of the cell at the cursor.
        public IEnumerable<MeasureDataPoint> FilteredPoints
        {
            get { return (IEnumerable<MeasureDataPoint>)CurrentCell ?? new MeasureDataPoint[0]; }
        }

        protected override IEnumerable<MeasureDataPoint> ActivePoints { get { return FilteredPoints; } }

        protected override bool IsLevelOption(string name)
        {
            return name == nameof(IOptions.UniformityRows) || name == nameof(IOptions.UniformityColumns) || base.IsLevelOption(name);
        }

        protected override IEnumerable<MeasureDataPoint> BuildPoints()
        {
            _CellOf.Clear();
            var cells = new List<MeasureCollection>();
            var stimuli = new List<double> { 0, 1 };
            for (int row = 0; row < Options.UniformityRows; row++)
            {
                for (int col = 0; col < Options.UniformityColumns; col++)
                {
                    var cell = new MeasureCollection(row, col);
                    var points = stimuli.Select((s, i) => (MeasureDataPoint)new LuminanceMeasurementDataPoint(this, i,
                        string.Format(CultureInfo.InvariantCulture, "R{0} C{1} {2:0.##}", row + 1, col + 1, s * 100), s)).ToList();
                    cell.ReplaceAll(points);
                    points.ForEach(p => _CellOf[p] = cell);
                    cells.Add(cell);
                }
            }
            UniformityCollections.Clear();
            cells.ForEach(UniformityCollections.Add);
            if (CurrentRow >= Options.UniformityRows || CurrentCol >= Options.UniformityColumns)
            {
                CurrentRow = 0;
                CurrentCol = 0;
            }
            return cells.SelectMany(c => c).ToList();
        }

        // Restored points land in the cell they were saved from: same cell index, same stimulus.
        protected override bool SamePattern(MeasureDataPoint a, MeasureDataPoint b)
        {
            return RunOf(a) == RunOf(b) && base.SamePattern(a, b);
        }

        protected override int RunOf(MeasureDataPoint point)
        {
            MeasureCollection cell;
            return _CellOf.TryGetValue(point, out cell) ? cell.Row * 1000 + cell.Col : -1;
        }

        public override XML_DataSet GetSerializedData()
        {
            var data = base.GetSerializedData();
            data.Row = CurrentRow;
            data.Col = CurrentCol;
            return data;
        }

        public override void RestoreSerializedData(XML_DataSet data)
        {
            base.RestoreSerializedData(data);
            CurrentRow = data.Row;
            CurrentCol = data.Col;
        }
    }
}
