using System;
using System.Globalization;

namespace CalMAN_Workflow
{
    /// <summary>
    /// Chart axis settings: the X and Y ranges, the mode (Fixed, Auto, Manual) and the Y axis logic that
    /// recommends a Y range from the measured values. A manual range is saved with the window.
    /// </summary>
    public class AxisProperty : PropertiesControlVM
    {
        public const string AXIS_MODE_KEY = "AxisMode";
        const string X_MIN_KEY = "AxisXMin";
        const string X_MAX_KEY = "AxisXMax";
        const string Y_MIN_KEY = "AxisYMin";
        const string Y_MAX_KEY = "AxisYMax";

        private AxisMode _CurrentMode = AxisMode.Auto;
        private IAxisType _YAxisLogic;

        public AxisProperty(bool xIsEditable, bool yIsEditable, IAxisType yAxisLogic)
        {
            X = new AxisRange(xIsEditable);
            Y = new AxisRange(yIsEditable);
            YAxisLogic = yAxisLogic;
        }

        public AxisRange X { get; private set; }
        public AxisRange Y { get; private set; }

        /// <summary>
        /// Fixed: the range the logic gives when set, not following the data. Auto: follows the data. Manual: the user's range.
        /// </summary>
        public AxisMode CurrentMode
        {
            get { return _CurrentMode; }
            set
            {
                if (_CurrentMode != value)
                {
                    _CurrentMode = value;
                    ApplyYAxisLogic();
                    OnPropertyChanged("CurrentMode");
                }
            }
        }

        public IAxisType YAxisLogic
        {
            get { return _YAxisLogic; }
            set
            {
                if (_YAxisLogic == value)
                {
                    return;
                }
                if (_YAxisLogic != null)
                {
                    _YAxisLogic.RecomendedAxisValuesChanged -= YAxisLogic_RecomendedAxisValuesChanged;
                    _YAxisLogic.AxisProp = null;
                }
                _YAxisLogic = value;
                if (_YAxisLogic != null)
                {
                    _YAxisLogic.AxisProp = this;
                    _YAxisLogic.RecomendedAxisValuesChanged += YAxisLogic_RecomendedAxisValuesChanged;
                }
                ApplyYAxisLogic();
                OnPropertyChanged("YAxisLogic");
            }
        }

        private void YAxisLogic_RecomendedAxisValuesChanged(object sender, EventArgs e)
        {
            if (CurrentMode == AxisMode.Auto)
            {
                ApplyYAxisLogic();
            }
        }

        private void ApplyYAxisLogic()
        {
            if (_YAxisLogic != null && CurrentMode != AxisMode.Manual)
            {
                Y.MinMaxPair = new RangeAxisMinMaxPair(_YAxisLogic.ScaleMin, _YAxisLogic.ScaleMax);
            }
        }

        public override void RestoreData(ChildWindowSaved restoreData)
        {
            if (restoreData == null)
            {
                return;
            }
            ChildWindowSavedProperty prop;
            if (restoreData.Properties.TryFindNode(AXIS_MODE_KEY, out prop) && Enum.TryParse(prop.Value, out AxisMode mode))
            {
                if (mode == AxisMode.Manual)
                {
                    X.MinMaxPair = RestorePair(restoreData, X_MIN_KEY, X_MAX_KEY) ?? X.MinMaxPair;
                    Y.MinMaxPair = RestorePair(restoreData, Y_MIN_KEY, Y_MAX_KEY) ?? Y.MinMaxPair;
                }
                CurrentMode = mode;
            }
        }

        private static RangeAxisMinMaxPair RestorePair(ChildWindowSaved restoreData, string minKey, string maxKey)
        {
            ChildWindowSavedProperty minProp, maxProp;
            if (restoreData.Properties.TryFindNode(minKey, out minProp) && restoreData.Properties.TryFindNode(maxKey, out maxProp)
                && double.TryParse(minProp.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out double min)
                && double.TryParse(maxProp.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out double max))
            {
                return new RangeAxisMinMaxPair(min, max);
            }
            return null;
        }

        public override void SaveData(ChildWindowSaved saveData)
        {
            saveData.Properties.Add(new ChildWindowSavedProperty(AXIS_MODE_KEY, CurrentMode.ToString()));
            if (CurrentMode == AxisMode.Manual)
            {
                SavePair(saveData, X, X_MIN_KEY, X_MAX_KEY);
                SavePair(saveData, Y, Y_MIN_KEY, Y_MAX_KEY);
            }
        }

        private static void SavePair(ChildWindowSaved saveData, AxisRange axis, string minKey, string maxKey)
        {
            if (axis.Min.HasValue && axis.Max.HasValue)
            {
                saveData.Properties.Add(new ChildWindowSavedProperty(minKey, axis.Min.Value.ToString("R", CultureInfo.InvariantCulture)));
                saveData.Properties.Add(new ChildWindowSavedProperty(maxKey, axis.Max.Value.ToString("R", CultureInfo.InvariantCulture)));
            }
        }

        protected override void DisposeManaged()
        {
            YAxisLogic = null;
            base.DisposeManaged();
        }
    }
}
