using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq.Expressions;
using Cal.CalIO;

namespace CalMAN_Workflow
{
    /// <summary>
    /// View model of the brightness chart: the luminance of each grayscale step split per colour, either in
    /// measured nits (NIT_PER_COLOR_MEASURED_RGB) or normalized to white (NIT_PER_COLOR_NORMALIZED_RGB).
    /// </summary>
    public class BrightnessVM : BaseChartVM, IBarLineColumnVM
    {
        public IBaseLineChartWindow LineChartWindow { get { return ChartWindow as BaseLineChartWindow; } }

        public BrightnessWindow WindowData { get { return ChartWindow as BrightnessWindow; } }

        public BrightnessVM(BrightnessWindow ownerWindow, ChildWindowBaseVM windowContext) : base(ownerWindow, windowContext)
        {
            SetTargetsAndMeasured();
        }

        protected override AxisType GetXAxisType()
        {
            return (WindowData.SinglePoint.EffectiveCheck || LineChartWindow.ChartStyleProp.SelectedChartStyle != ChartStyle.LINE) ? AxisType.Category : AxisType.Range;
        }

        public override void SetTargets()
        {
            TargetBindings = new List<SeriesBindingInfo>();
        }

        public override void SetMeasured()
        {
            bool isSingle = WindowData.SinglePoint.EffectiveCheck;
            ChartStyle style = LineChartWindow.ChartStyleProp.SelectedChartStyle;
            string xPath = GetXAxisType() == AxisType.Category ? "Label" : "UnitStimulusPercent";
            bool normalized = WindowData.SubTypeProps.SelectedSubType == ChartSubType.NIT_PER_COLOR_NORMALIZED_RGB;

            var bindings = new List<SeriesBindingInfo>();
            if (normalized)
            {
                bindings.AddRange(GetSeriesByRunType(ChildWindowContext, xPath, (MeasureDataPoint point) => point.Linear_Red, isSingle, new UniformSeriesColor(Color.Red), style, false));
                bindings.AddRange(GetSeriesByRunType(ChildWindowContext, xPath, (MeasureDataPoint point) => point.Linear_Green, isSingle, new UniformSeriesColor(Color.Green), style, false));
                bindings.AddRange(GetSeriesByRunType(ChildWindowContext, xPath, (MeasureDataPoint point) => point.Linear_Blue, isSingle, new UniformSeriesColor(Color.Blue), style, false));
                bindings.AddRange(GetSeriesByRunType(ChildWindowContext, xPath, (MeasureDataPoint point) => point.Yn, isSingle, new UniformSeriesColor(Color.FromArgb(150, 150, 150)), style, false));
            }
            else
            {
                bindings.AddRange(GetSeriesByRunType(ChildWindowContext, xPath, (MeasureDataPoint point) => point.RedAbsolute, isSingle, new UniformSeriesColor(Color.Red), style, false));
                bindings.AddRange(GetSeriesByRunType(ChildWindowContext, xPath, (MeasureDataPoint point) => point.GreenAbsolute, isSingle, new UniformSeriesColor(Color.Green), style, false));
                bindings.AddRange(GetSeriesByRunType(ChildWindowContext, xPath, (MeasureDataPoint point) => point.BlueAbsolute, isSingle, new UniformSeriesColor(Color.Blue), style, false));
                bindings.AddRange(GetSeriesByRunType(ChildWindowContext, xPath, (MeasureDataPoint point) => point.Y_Absolute, isSingle, new UniformSeriesColor(Color.FromArgb(150, 150, 150)), style, false));
            }
            MeasuredBindings = bindings;
        }
    }
}
