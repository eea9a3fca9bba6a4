/*
 * Sets up a chart child window of type COLOR_COMPARATOR with three user checkboxes and a minimal
 * chart view model. The constructor hands the base class a fixed-axis property plus the chart
 * subtypes and run types it accepts. It then builds each checkbox, restores its saved state and
 * registers it in CheckBoxProps. GetChartVMObj supplies the nested SimpleChartVM, which reports a
 * category X axis and overrides its target and measured hooks with empty bodies.
 */
using Cal.CalIO;

namespace CalMAN_Workflow
{
    public class ColorComparatorWindow : BaseChartWindow
    {
        public CheckBoxProperty MaximizeDifference
        {
            get;
            private set;
        }
        public CheckBoxProperty ShowDifferenceNumbers
        {
            get;
            private set;
        }
        public CheckBoxProperty UseDarkBackground
        {
            get;
            private set;
        }

        public ColorComparatorWindow(ChildWindowBaseVM newContext, DataHistoryReportPageBase parent, ChildWindowSaved restoreData) : base(newContext, ChildWindowTypes.COLOR_COMPARATOR, parent, restoreData, new AxisProperty(true, true, new FixedAxis()), new ChartSubType[] { ChartSubType.BAR_CHART, ChartSubType.LINE_CHART, ChartSubType.RGB_BAR_CHART, ChartSubType.SATURATION_SWEEP, ChartSubType.GrayStepsBar, ChartSubType.GRADIENT, ChartSubType.CCSS }, new RunType[] { RunType.CDNG, RunType.Pattern, RunType.DisplayProperties, RunType.GG, RunType.LocalContrastHistory, RunType.OperationTypeComparison, RunType.BCGComparison })
        {
            // Each checkbox is set to not requested before it is restored. A value present in
            // restoreData therefore overrides the false default, and a missing one leaves the box
            // off.
            MaximizeDifference = new CheckBoxProperty(CheckBoxTypes.MAXAMIZE_VISUAL_DIFFERENCE);
            MaximizeDifference.IsRequested = false;
            MaximizeDifference.RestoreData(restoreData);
            ShowDifferenceNumbers = new CheckBoxProperty(CheckBoxTypes.SHOW_RGB_DIFFERENCE);
            ShowDifferenceNumbers.IsRequested = false;
            ShowDifferenceNumbers.RestoreData(restoreData);
            UseDarkBackground = new CheckBoxProperty(CheckBoxTypes.DARK_BACKGROUND);
            UseDarkBackground.IsRequested = false;
            UseDarkBackground.RestoreData(restoreData);
            // The boxes are registered only after restoring, so CheckBoxProps receives checkboxes
            // that already hold their saved state.
            this.CheckBoxProps.CheckBoxes.Add(MaximizeDifference);
            this.CheckBoxProps.CheckBoxes.Add(ShowDifferenceNumbers);
            this.CheckBoxProps.CheckBoxes.Add(UseDarkBackground);
        }
        protected override BaseChartVM GetChartVMObj()
        {
            return new SimpleChartVM(this, this.childWindowContext);
        }

        protected override void SetScale()
        {
            
        }

        private class SimpleChartVM : BaseChartVM
        {
            public SimpleChartVM(IBaseChartWindow chartWindow, ChildWindowBaseVM windowContext) : base(chartWindow, windowContext)
            {
                
            }

            protected override AxisType GetXAxisType()
            {
                return AxisType.Category;
            }

            public override void SetTargets() { }

            public override void SetMeasured() { }
        }
    }
}
