using System;
using System.Collections.Generic;
using Cal.CalIO;
using System.ComponentModel;
using System.Linq.Expressions;
using CalMAN_Workflow;
using System.Drawing;

namespace CalMAN_Workflow
{
    /// <summary>
    /// View model for the gamut luminance chart, binding the measured and target luminance of each gamut point.
    /// </summary>
    public class GamutLuminanceVM : BaseChartVM, IBarLineColumnVM
    {
        public IBaseLineChartWindow LineChartWindow
        {
            get
            {
                return ChartWindow as BaseLineChartWindow;
            }
        }

        /// <summary>
        /// Easily cast the CartWindow to the proper window type vs having to cast everywhere. It is read only.
        /// </summary>
        public GamutLuminanceWindow WindowData
        {
            get
            {
                return ChartWindow as GamutLuminanceWindow;
            }
        }

        /// <summary>
        /// Construct the GamutLuminanceVM
        /// </summary>
        /// <param name="ownerWindow">The Chart_Window that will contain this VM</param>
        /// <param name="windowContext">Context that is used until CalibrationContext is assigned to the Args of the undo/redo commands</param>
        public GamutLuminanceVM(GamutLuminanceWindow ownerWindow, ChildWindowBaseVM windowContext) : base(ownerWindow, windowContext)
        {
            // Unsubscribed in DisposeManaged so the property source does not hold this VM.
            WindowData.AbsoluteRelProp.PropertyChanged += AbsoluteRelProp_PropertyChanged;
            SetTargetsAndMeasured();
        }

        private void AbsoluteRelProp_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Targets exist only for the relative reference, so a reference change must rebuild
            // both targets and measured series.
            if (e.PropertyName == "SelectedRefType")
            {
                SetTargetsAndMeasured();
            }
        }

        protected override AxisType GetXAxisType()
        {
            // Points are keyed by their "Label" text, so the x axis is always categorical,
            // whatever the chart style.
            return AxisType.Category;
        }

        public override void SetTargets()
        {
            Expression<Func<MeasureDataPoint, double>> depPath = null;
            String indepPath = "Label";

            bool isSingle = WindowData.SinglePoint.EffectiveCheck;
            ChartStyle targetStyle = LineChartWindow.ChartStyleProp.SelectedChartStyle;
            // Yellow target on line charts, grey for every other style.
            Color color = targetStyle == ChartStyle.LINE ? Color.Yellow : Color.Gray;

            // Only relative luminance has a target. Absolute mode leaves the target list empty.
            if (WindowData.AbsoluteRelProp.SelectedRefType == Reference.Relative)
            {
                depPath = (point => point.Target_Yn);
                // Targets here follow the selected chart style, bars included, rather than being
                // forced to a line.
                TargetBindings = GetSeriesByRunType(ChildWindowContext, indepPath, depPath, isSingle, new UniformSeriesColor(color), targetStyle);
            }
            else
            {
                depPath = (point => point.Target_Yn);
                TargetBindings = new List<SeriesBindingInfo>();
            }
        }

        public override void SetMeasured()
        {
            Expression<Func<MeasureDataPoint, double>> depPath = null;
            String indepPath = "Label";

            bool isSingle = WindowData.SinglePoint.EffectiveCheck;
            ChartStyle targetStyle = LineChartWindow.ChartStyleProp.SelectedChartStyle;

            // Absolute uses Y_Absolute. Any other reference value falls through to the relative
            // Yn.
            if (Reference.Absolute == WindowData.AbsoluteRelProp.SelectedRefType)
            {
                // absolute luminance selected
                depPath = (point => point.Y_Absolute);
            }
            else
            {
                // relative luminance selected
                depPath = (point => point.Yn);
            }


            // Measured series share the chart's selected style.
            MeasuredBindings = GetSeriesByRunType(ChildWindowContext, indepPath, depPath, isSingle, null, targetStyle);

        }

        /// <summary>
        /// Clean up event subscriptions.
        /// </summary>
        protected override void DisposeManaged()
        {
            WindowData.AbsoluteRelProp.PropertyChanged -= AbsoluteRelProp_PropertyChanged;
            base.DisposeManaged();
        }
    }
}
