/*
 * Holds the color difference between two measured points, both as measured (dE) and as targeted
 * (Target_dE), and keeps both up to date. The constructor subscribes to the options' color space
 * changes and to each point's MeasurementUpdated, and every such event recomputes both values.
 * DisposeManaged removes those three subscriptions. Both values use the options' gamut white point
 * and a reference luminance taken from the first point.
 */
using Cal.CalIO;
using CalBinding;
using System.ComponentModel;

namespace CalMAN_Workflow
{
    public class PointComparision : SimpleDependencyObject
    {
        public MeasureDataPoint Point1 { get; private set; }
        public MeasureDataPoint Point2 { get; private set; }

        private IOptions options;

        /// <summary>
        /// Both values are computed before the constructor returns, so dE and Target_dE are set
        /// from the start.
        /// </summary>
        public PointComparision(MeasureDataPoint point1, MeasureDataPoint point2, IOptions options)
        {
            this.Point1 = point1;
            this.Point2 = point2;
            this.options = options;
            options.ColorSpacePropertyChanged += options_ColorSpacePropertyChanged;
            point1.MeasurementUpdated += PointMeasurementUpdated;
            point2.MeasurementUpdated += PointMeasurementUpdated;
            UpdateDe();
            UpdateTargetDe();
        }

        void options_ColorSpacePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            UpdateDe();
            UpdateTargetDe();
        }

        void PointMeasurementUpdated(object sender, System.EventArgs e)
        {
            UpdateDe();
            UpdateTargetDe();
        }

        private void UpdateDe()
        {
            // The reference comes from Point1's targets alone, so the order of the points matters.
            // Example: Target_Y 120 and Target_Yn 0.8 give 150.
            var Yn_Ref = Point1.Target_Y / Point1.Target_Yn;
            dE = new DeltaEs(Point1.XnYnZn, Point2.XnYnZn, options.GamutCoordinates.White, Yn_Ref);
        }
        private void UpdateTargetDe()
        {
            var Yn_Ref = Point1.Target_Y / Point1.Target_Yn;
            // Built from the target coordinates of both points, so it changes only when the
            // targets or the color space change.
            Target_dE = new DeltaEs(new XnYnZn(Point1.Target_Xn, Point1.Target_Yn, Point1.Target_Zn),
                new XnYnZn(Point2.Target_Xn, Point2.Target_Yn, Point2.Target_Zn), options.GamutCoordinates.White, Yn_Ref);
        }
        private DeltaEs _dE;

        public DeltaEs dE
        {
            get
            {
                return _dE;
            }
            set
            {
                if (value != _dE)
                {
                    _dE = value;
                    OnPropertyChanged("dE");
                }
            }
        }
        private DeltaEs _Target_dE;

        public DeltaEs Target_dE
        {
            get
            {
                return _Target_dE;
            }
            set
            {
                if (value != _Target_dE)
                {
                    _Target_dE = value;
                    OnPropertyChanged("Target_dE");
                }
            }
        }

        /// <summary>
        /// Removes the three handlers added in the constructor, so the points and options no longer
        /// reference this comparison.
        /// </summary>
        protected override void DisposeManaged()
        {
            options.ColorSpacePropertyChanged -= options_ColorSpacePropertyChanged;
            Point1.MeasurementUpdated -= PointMeasurementUpdated;
            Point2.MeasurementUpdated -= PointMeasurementUpdated;
        }
    }
}
