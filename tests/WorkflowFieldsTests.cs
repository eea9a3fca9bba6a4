using System.Globalization;
using CalMAN_Workflow;
using Xunit;

namespace CalMAN.Tests
{
    public class WorkflowFieldsTests
    {
        [Fact]
        public void TrySetFieldKeepsTheTypeRulesOfEachUserFieldKind()
        {
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            var fields = new WorkflowUserFields();
            var multi = new MultiValueUserField("Mode");
            multi.ValueOptions.Add("SDR");
            multi.ValueOptions.Add("HDR");
            fields.UserFields.Add(new StringUserField("Name"));
            fields.UserFields.Add(new NumericUserField("Peak"));
            fields.UserFields.Add(new BoolUserField("Passed"));
            fields.UserFields.Add(multi);

            Assert.True(fields.TrySetField("Name", "Room 4, left"));
            Assert.Equal("Room 4, left", fields.UserFields[3].Value);

            Assert.False(fields.TrySetField("Peak", "bright"));
            Assert.True(fields.TrySetField("Peak", "412.5"));
            var peak = (NumericUserField)fields.UserFields[4];
            Assert.Equal(412.5, peak.NumericValue);
            peak.Value = "not a number";
            Assert.Equal("412.5", peak.Value);

            Assert.False(fields.TrySetField("Passed", "yes"));
            Assert.True(fields.TrySetField("Passed", "TRUE"));
            var passed = (BoolUserField)fields.UserFields[5];
            Assert.True(passed.BoolValue);
            Assert.Equal("True", passed.Value);

            Assert.False(fields.TrySetField("Mode", "Dolby"));
            Assert.Null(multi.Value);
            Assert.True(fields.TrySetField("Mode", "HDR"));
            multi.Value = "Dolby";
            Assert.Equal("HDR", multi.Value);

            Assert.False(fields.TrySetField("Missing", "1"));

            // a numeric field's data field value reads and writes the number
            var value = fields.GetPropertyValue("Peak") as INumericFieldValue;
            Assert.NotNull(value);
            Assert.Equal(412.5, value.ValueAsDouble);
            value.ValueAsString = "100";
            Assert.Equal(100, peak.NumericValue);
        }

        [Fact]
        public void AxesScaleToTheMeasuredMinMax()
        {
            var zeroRooted = new ZeroRootedAxis(15) { StepDownValues = new double[] { 15, 10, 5, 3 }, IncrementsAboveMax = 5 };
            zeroRooted.SetMeasuredMinMax(0.4, 2.1);
            Assert.Equal((0.0, 3.0), (zeroRooted.ScaleMin, zeroRooted.ScaleMax));
            zeroRooted.SetMeasuredMinMax(0.4, 7.2);
            Assert.Equal((0.0, 10.0), (zeroRooted.ScaleMin, zeroRooted.ScaleMax));
            zeroRooted.SetMeasuredMinMax(1, 22);
            Assert.Equal((0.0, 25.0), (zeroRooted.ScaleMin, zeroRooted.ScaleMax));
            zeroRooted.SetMeasuredMinMax(-4, 2);
            Assert.Equal((-5.0, 3.0), (zeroRooted.ScaleMin, zeroRooted.ScaleMax));

            var auto = new AutoRangeAxis();
            auto.SetMeasuredMinMax(10.3, 97.2);
            Assert.Equal((0.0, 100.0), (auto.ScaleMin, auto.ScaleMax));
            auto.SetMeasuredMinMax(0.52, 0.57);
            Assert.Equal(0.52, auto.ScaleMin, 9);
            Assert.Equal(0.57, auto.ScaleMax, 9);
            Assert.True(auto.MeasuredMinValue >= auto.ScaleMin && auto.MeasuredMaxValue <= auto.ScaleMax);

            // an AxisProperty in Auto mode follows its Y logic; in Manual mode it keeps and saves the user's range
            var axis = new AxisProperty(false, true, new ZeroRootedAxis(1));
            axis.YAxisLogic.SetMeasuredMinMax(0, 1.7);
            Assert.Equal(0.0, axis.Y.Min);
            Assert.Equal(2.0, axis.Y.Max);
            axis.CurrentMode = AxisMode.Manual;
            axis.Y.MinMaxPair = new RangeAxisMinMaxPair(0.5, 1.5);
            axis.YAxisLogic.SetMeasuredMinMax(0, 4.2);
            Assert.Equal(1.5, axis.Y.Max);

            var saved = new ChildWindowSaved();
            axis.SaveData(saved);
            var restored = new AxisProperty(false, true, new ZeroRootedAxis(1));
            restored.RestoreData(saved);
            Assert.Equal(AxisMode.Manual, restored.CurrentMode);
            Assert.Equal((0.5, 1.5), (restored.Y.Min.Value, restored.Y.Max.Value));
        }
    }
}
