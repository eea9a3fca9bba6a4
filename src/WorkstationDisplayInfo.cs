using System.ComponentModel;
using Cal.CalDB;
using Cal.CalIO;

namespace CalMAN_Workflow
{
    /// <summary>
    /// One row of the display-matching tool: a display of the workstation (or a segment of a display wall, or the totals
    /// row) with its measured peak white, black level and primaries, and the flags of the matching check.
    /// </summary>
    public class WorkstationDisplayInfo : INotifyPropertyChanged
    {
        private readonly string _TotalsLabel;
        private bool _IsMeasured;
        private double _MinY;
        private XYZ _PeakReading;
        private bool _MaxY_Low;
        private bool _MinY_High;
        private bool _IsDirty;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The totals row: the common targets of all the measured displays.
        /// </summary>
        public WorkstationDisplayInfo(string totalsLabel) : this()
        {
            _TotalsLabel = totalsLabel;
            IsTotalRow = true;
        }

        public WorkstationDisplayInfo(IDisplays displayInfo) : this()
        {
            DisplayInfo = displayInfo;
        }

        public WorkstationDisplayInfo(DisplayWallSegment segmentInfo) : this()
        {
            SegmentInfo = segmentInfo;
        }

        private WorkstationDisplayInfo()
        {
            Red = new GamutPoint();
            Green = new GamutPoint();
            Blue = new GamutPoint();
            Red.PropertyChanged += Primary_PropertyChanged;
            Green.PropertyChanged += Primary_PropertyChanged;
            Blue.PropertyChanged += Primary_PropertyChanged;
        }

        #region Identity
        public bool IsTotalRow { get; private set; }
        public IDisplays DisplayInfo { get; private set; }
        public DisplayWallSegment SegmentInfo { get; private set; }

        public int Row
        {
            get
            {
                if (DisplayInfo != null) return DisplayInfo.Row;
                if (SegmentInfo != null) return SegmentInfo.ZeroIndexRow + 1;
                return 0;
            }
        }

        public int Col
        {
            get
            {
                if (DisplayInfo != null) return DisplayInfo.Col;
                if (SegmentInfo != null) return SegmentInfo.ZeroIndexCol + 1;
                return 0;
            }
        }

        public string Name
        {
            get
            {
                if (IsTotalRow) return _TotalsLabel;
                if (DisplayInfo != null) return DisplayInfo.Name;
                return $"{Col}-{Row}";
            }
        }
        #endregion

        #region Measurements
        public bool IsMeasured
        {
            get { return _IsMeasured; }
            set { if (_IsMeasured != value) { _IsMeasured = value; Changed(nameof(IsMeasured)); } }
        }

        /// <summary>
        /// The measured black level (cd/m²).
        /// </summary>
        public double MinY
        {
            get { return _MinY; }
            set { if (_MinY != value) { _MinY = value; Changed(nameof(MinY)); } }
        }

        /// <summary>
        /// The measured peak white.
        /// </summary>
        public XYZ PeakReading
        {
            get { return _PeakReading; }
            set { _PeakReading = value; Changed(nameof(PeakReading)); Changed(nameof(MaxY)); }
        }

        /// <summary>
        /// The peak white luminance (cd/m²), 0 before a reading.
        /// </summary>
        public double MaxY
        {
            get { return _PeakReading != null ? _PeakReading.Y : 0; }
        }

        public GamutPoint Red { get; private set; }
        public GamutPoint Green { get; private set; }
        public GamutPoint Blue { get; private set; }
        #endregion

        #region Flags
        /// <summary>
        /// The peak white is well below the average of the others.
        /// </summary>
        public bool MaxY_Low
        {
            get { return _MaxY_Low; }
            set { if (_MaxY_Low != value) { _MaxY_Low = value; OnPropertyChanged(nameof(MaxY_Low)); } }
        }

        /// <summary>
        /// The black level is well above the average of the others.
        /// </summary>
        public bool MinY_High
        {
            get { return _MinY_High; }
            set { if (_MinY_High != value) { _MinY_High = value; OnPropertyChanged(nameof(MinY_High)); } }
        }

        /// <summary>
        /// While true, changes do not mark the row dirty (the totals row being recomputed).
        /// </summary>
        public bool InUpdate { get; set; }

        /// <summary>
        /// A measured value changed since the row was last used.
        /// </summary>
        public bool IsDirty
        {
            get { return _IsDirty; }
            set { if (_IsDirty != value) { _IsDirty = value; OnPropertyChanged(nameof(IsDirty)); } }
        }
        #endregion

        private void Primary_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            Changed(sender == Red ? nameof(Red) : sender == Green ? nameof(Green) : nameof(Blue));
        }

        private void Changed(string propertyName)
        {
            OnPropertyChanged(propertyName);
            if (!InUpdate)
            {
                IsDirty = true;
            }
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
