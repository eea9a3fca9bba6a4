/*
 * Adds a chart-style choice and y-axis scaling to the chart base. The subclass supplies a bar,
 * line or column view model, which is also stored as the base chart view model. Style changes
 * toggle the single-point box and rescale the axis. SetScale passes the view model's cleaned
 * dependent range to the axis logic.
 */
using System.ComponentModel;
using Cal.CalIO;

namespace CalMAN_Workflow
{
	public abstract class BaseLineChartWindow : BaseChartWindow, IHasChartStyle, IBaseLineChartWindow
    {
		readonly ChartStyleProperty _ChartStyelProp = new ChartStyleProperty(new[] { ChartStyle.COLUMN, ChartStyle.LINE, ChartStyle.BAR });
		protected bool supportsInteractive = false;

        public BaseLineChartWindow(ChildWindowBaseVM newContext, ChildWindowTypes ItemType, DataHistoryReportPageBase parent, AxisProperty axisProp, ChildWindowSaved restoreData, ChartSubType[] chartSubTypes, RunType[] chartRunTypes)
			: base(newContext, ItemType, parent, restoreData, axisProp, chartSubTypes, chartRunTypes)
        {
			ChartStyleProp.RestoreData(restoreData);
			ChartStyleProp.PropertyChanged += ChartStyleProp_PropertyChanged;
			_Properties.Add(ChartStyleProp);

			// This runs after the base constructor, so the view model and data set already exist
			// when the style and scale are first applied.
			SetChartStyle();

			SetScale();
        }

		protected abstract IBarLineColumnVM GetLineChartVM();

		protected sealed override BaseChartVM GetChartVMObj()
		{
			LineChartVM = GetLineChartVM();

			return LineChartVM as BaseChartVM;
		}

		public ChartStyleProperty ChartStyleProp
        {
            get
            {
                return _ChartStyelProp;
            }
        }

        public IBarLineColumnVM LineChartVM { get; private set; }

        void ChartStyleProp_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SelectedChartStyle")
            {
                SetChartStyle();
                SetScale();
            }
        }

        
        public virtual void SetChartStyle()
        {
            // Single-point selection is enabled for line and bar styles and disabled for columns.
            SinglePoint.IsBoxEnabled = (ChartStyleProp.SelectedChartStyle != ChartStyle.COLUMN);
        }

        protected virtual void InteractiveValueChanged(object sender, ChartValueChangedEventArgs e)
        {
        }


        protected override void SetScale()
        {
            double newMin = double.MaxValue;
            double newMax = double.MinValue;
            
            // With no y-axis logic there is nothing to scale, so the sentinel starting values are
            // never used.
            if (AxisProp.YAxisLogic == null)
            {
                return;
            }

            CalculateMinMax(out newMin, out newMax);

			AxisProp.YAxisLogic.SetMeasuredMinMax(newMin, newMax);
        }

		void CalculateMinMax(out double newMin, out double newMax)
		{
			CurrentChartVM.GetDependentMinMax(out newMin, out newMax, true);

			// A NaN minimum becomes 0 and a NaN maximum becomes 1.
			if (double.IsNaN(newMin) == true)
			{
				newMin = 0;
			}

			if (double.IsNaN(newMax) == true)
			{
				newMax = 1;
			}

			// An inverted pair is swapped, so 5 and 2 become 2 and 5. If the inverted pair has
			// double.MaxValue as its minimum or double.MinValue (the most negative double) as its
			// maximum, both bounds become 0 instead.
			if (newMin > newMax)
			{
				if (newMin == double.MaxValue || newMax == double.MinValue)
				{
					newMin = 0;
					newMax = 0;
					return;
				}
				double tmp = newMin;
				newMin = newMax;
				newMax = tmp;
			}
		}

		protected override void DisposeManaged()
		{
			base.DisposeManaged();
		}
	}
}
