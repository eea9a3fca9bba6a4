using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Cal.CalIO;
using Cal.CalIO.ColorSpace;
using Xunit;

namespace CalMAN.Tests
{
    public class CalDataTests
    {
        // Master options with fixed targets: white 100 cd/m2, black 0, power gamma 2.2, Rec.709.
        private static OptionsMaster Master()
        {
            var master = new OptionsMaster();
            master.UseMeasuredWhite = false;
            master.UseMeasuredBlack = false;
            master.WhiteLevelTarget = 100;
            master.BlackLevelTarget = 0;
            master.GammaFormula = GammaFormulas.StdGamma;
            master.Gamma = 2.2;
            return master;
        }

        private static MeasureDataPoint At(CalDataSet set, double stimulus)
        {
            return set.Measurements.First(p => Math.Abs(p.StimulusPercent - stimulus) < 1e-9);
        }

        [Fact]
        public void DataSetEventsAndCursor()
        {
            var data = new CalData(Master());
            var gray = data.GrayScaleData;
            var moved = new List<int>();
            int changed = 0, updated = 0, child = 0;
            gray.CursorMoved += (s, e) => moved.Add(e.CursorPosition);
            gray.DataChanged += (s, e) => changed++;
            gray.DataPointsUpdated += (s, e) => updated++;
            data.ChildDataChanged += (s, e) => child++;

            Assert.Equal(11, gray.Measurements.Count);
            gray.PatternCursor = 3;
            gray.PatternCursor = 3;
            Assert.Equal(new[] { 3 }, moved);
            Assert.Equal(3, gray.GetCursorPosition());

            gray.SetMeasurement(10, new MeterReading(95.05, 100, 108.9));
            Assert.Equal(1, changed);
            Assert.Equal(1, child);
            Assert.True(gray.Measurements[10].IsSet);
            Assert.Same(gray.Measurements[10], gray.GetCurrentSingleMeasure());

            data.Options.SelectedGrayscaleLevels = data.Options.AvailableGrayscaleLevels.First(l => l.LevelFamily.Key == "21_Point");
            Assert.Equal(1, updated);
            Assert.Equal(21, gray.Measurements.Count);
            Assert.True(At(gray, 1).IsSet);

            // multi-run set: the cursor's pattern index is within the current run
            var sat = data.GamutSaturationData;
            sat.CurrentRunIndex = 1;
            sat.SetMeasurement(4, new MeterReading(30, 60, 10));
            var green = (GamutMeasureDataPoint)sat.Measurements.Single(p => p.IsSet);
            Assert.Equal(GamutColor.Green, green.Color);
            Assert.All(sat.FilteredPoints, p => Assert.Equal(GamutColor.Green, ((GamutMeasureDataPoint)p).Color));
        }

        [Fact]
        public void ChildOptionsFollowParentUntilSet()
        {
            var master = Master();
            var child = master.GetChildOptions("Layout", WorkflowColorspaceProperties.LayoutSettableColorspaceOptions,
                WorkflowColorspaceProperties.IsolateLevelsOptions);
            var seen = new List<string>();
            child.PropertyChanged += (s, e) => seen.Add(e.PropertyName);

            master.WhiteLevelTarget = 120;
            Assert.Equal(120, child.WhiteLevelTarget);
            Assert.Contains(nameof(IOptions.WhiteLevelTarget), seen);

            child.WhiteLevelTarget = 80;
            master.WhiteLevelTarget = 150;
            Assert.Equal(80, child.WhiteLevelTarget);
            Assert.Equal(150, master.WhiteLevelTarget);

            // gamma is not settable on a layout: it is set on the workflow's options
            child.Gamma = 2.4;
            Assert.Equal(2.4, master.Gamma);

            // levels are isolated: copied at creation, no longer following
            var levels = child.SelectedGrayscaleLevels;
            master.SelectedGrayscaleLevels = master.AvailableGrayscaleLevels.First(l => l.LevelFamily.Key == "Black_White");
            Assert.Same(levels, child.SelectedGrayscaleLevels);

            // a grandchild follows the child's own value
            var tab = child.GetChildOptions("Tab", WorkflowColorspaceProperties.DataHistoryTabColorspaceOptions, null);
            Assert.Equal(80, tab.WhiteLevelTarget);
            Assert.True(tab.TrySetProperty("GammaFormula", "BT1886_MINMAX"));
            Assert.Equal(GammaFormulas.BT1886_MINMAX, tab.GammaFormula);
            Assert.Equal(GammaFormulas.StdGamma, master.GammaFormula);
            Assert.False(tab.TrySetProperty("Gamma", "abc"));
            Assert.False(tab.TrySetProperty("NoSuchOption", "1"));
        }

        [Fact]
        public void GrayscaleTargetFollowsGammaFormula()
        {
            var master = Master();
            var data = new CalData(master);
            var half = data.GrayScaleData.Measurements.OrderBy(p => Math.Abs(p.StimulusPercent - 0.5)).First();
            double s = half.StimulusPercent;
            Assert.Equal(128 / 255d, s, 9);
            Assert.Equal(100 * Math.Pow(s, 2.2), half.Target_Y, 6);
            // the luminance chart's normalized target, drawn over Yn: against the reference white
            Assert.Equal(Math.Pow(s, 2.2), half.Target_Gamut_Yn, 6);
            Assert.Equal(0.3127, half.Target_x, 4);
            Assert.Equal(0.3290, half.Target_y, 4);
            Assert.Equal(2.2, half.Target_GammaPoint, 6);

            master.Gamma = 2.4;
            Assert.Equal(100 * Math.Pow(s, 2.4), half.Target_Y, 6);

            // BT.1886 from a 0.1 cd/m2 black
            master.BlackLevelTarget = 0.1;
            master.GammaFormula = GammaFormulas.BT1886_MINMAX;
            double lw = Math.Pow(100, 1 / 2.4), lb = Math.Pow(0.1, 1 / 2.4);
            Assert.Equal(Math.Pow(lw - lb, 2.4) * Math.Pow(s + lb / (lw - lb), 2.4), half.Target_Y, 6);

            // a measurement on target gives no difference; half the luminance off gives a real one
            var t = half.Target_Y;
            half.SetMeasurement(0.9505 * t, t, 1.089 * t, null);
            Assert.True(half.dE2000 < 0.05);
            Assert.Equal(0, half.dE_JND, 6);
            half.SetMeasurement(0.9505 * t / 2, t / 2, 1.089 * t / 2, null);
            Assert.True(half.dE2000 > 5);
            Assert.True(half.dE2000_LuminanceCompensated < 0.05);

            // a gamut primary's target is the target gamut's colour: Rec.709 red has Y 0.2126 of white (no black light added)
            master.BlackLevelTarget = 0;
            var red = data.GamutData.GetSingleMeasure(GamutColor.Red);
            Assert.Equal(21.26, red.Target_Y, 1);
            Assert.Equal(0.64, red.Target_x, 3);
        }

        [Fact]
        public void CubeVolumeOfADisplayOnTargetCoversTheTarget()
        {
            var data = new CalData(Master());
            var cube = data.CubeData;
            Assert.Equal(GamutVolume.EmptyGamut, cube.InnerGamut.GamutName);
            foreach (var p in cube.Measurements.ToList())
            {
                cube.SetMeasurement(p.PatternIndex, new MeterReading(p.Target_X, p.Target_Y, p.Target_Z));
            }
            Assert.False(cube.InnerGamut.Tesselation.IsEmpty);
            var top = cube.GamutRingVolumes.Last();
            Assert.Equal(100, top.Level);
            Assert.InRange(top.Coverage, 90, 100.001);
            Assert.InRange(top.VolumeRatio, 90, 110);
        }

        [Fact]
        public void ClearDataEmptiesEverySet()
        {
            var data = new CalData(Master());
            data.GrayScaleData.SetMeasurement(0, new MeterReading(0.1, 0.1, 0.1));
            data.GamutData.SetMeasurement((int)GamutColor.White, new MeterReading(95, 100, 109));
            data.HistoryData.SetMeasurement(0, new MeterReading(95, 100, 109));
            data.HistoryData.SetMeasurement(0, new MeterReading(95, 101, 109));
            Assert.Equal(2, data.HistoryData.Measurements.Count);

            data.ClearData();
            Assert.All(data.DataSets.SelectMany(s => s.Measurements), p => Assert.False(p.IsSet));
            Assert.Empty(data.HistoryData.Measurements);
            Assert.Null(data.GamutData.GetCurrentSingleMeasure());
            Assert.Equal(11, data.GrayScaleData.Measurements.Count);
        }

        [Fact]
        public void GamutWhiteIsTheWhiteOfItsOwnLevel()
        {
            // the white's values (and native-gamma targets) come from its reading, not from its own computed values
            var context = new CalContext(new OptionsMaster("t"));
            var gamut = context.Data.GamutData;
            gamut.SetMeasurement((int)GamutColor.White, new MeterReading(95.05, 100, 108.9));
            var white = gamut.GetSingleMeasure(GamutColor.White);
            Assert.Equal(0.3127, white.x, 4);
            Assert.Equal(1, white.Gamut_Yn, 9);

            context.Options.GamutLevel = 50;
            context.Options.GamutUseNativeGamma = true;
            gamut.SetMeasurement((int)GamutColor.White, new MeterReading(19.01, 20, 21.78));
            Assert.Equal(20, gamut.GetSingleMeasure(GamutColor.White).Target_Y, 6);
            Assert.Equal(0.2126 * 20, gamut.GetSingleMeasure(GamutColor.Red).Target_Y, 2);
            // against the white of its own level, as Gamut_Yn is measured
            Assert.Equal(0.2126, gamut.GetSingleMeasure(GamutColor.Red).Target_Gamut_Yn, 3);
        }

        [Fact]
        public void GetDataSetsPicksTheSetOfEachRunType()
        {
            var data = new CalData(Master());
            Assert.Same(data.GrayScaleData, CalData.GetDataSets(data, RunType.GrayScale));
            Assert.Same(data.GamutData, CalData.GetDataSets(data, RunType.GAMUT));
            Assert.Same(data.GamutSaturationData, CalData.GetDataSets(data, RunType.GAMUT_SAT));
            Assert.Same(data.GamutLuminanceData, CalData.GetDataSets(data, RunType.GAMUT_LUM));
            Assert.Same(data.CubeData, CalData.GetDataSets(data, RunType.CUBE));
            Assert.Same(data.ColorCheckerData, CalData.GetDataSets(data, RunType.COLOR_CHECKER));
            Assert.Same(data.UniformityData, CalData.GetDataSets(data, RunType.UNIFORMITY));
            Assert.Same(data.HistoryData, CalData.GetDataSets(data, RunType.HISTORY));
            Assert.Same(data.SpectrumData, CalData.GetDataSets(data, RunType.SPECTRUM));
            Assert.Same(data.CGTData, CalData.GetDataSets(data, RunType.CGT));
            Assert.Null(CalData.GetDataSets(data, RunType.NA));
        }

        [Fact]
        public void ContextDataRoundTrip()
        {
            var master = Master();
            var props = WorkflowColorspaceProperties.DataHistoryTabColorspaceOptions;
            var iso = WorkflowColorspaceProperties.DataHistoryTabIsolateLevelsOptions;
            var context = new CalContext(master.GetChildOptions("Tab", props, iso));
            context.Options.Gamma = 2.4;
            context.Options.WhiteLevelTarget = 80;
            context.Data.GrayScaleData.SetMeasurement(5, new MeterReading(20, 21, 22) { Spectrum = new double[] { 1, 2 }, StartNM = 400, StepNM = 10 });
            context.Data.UniformityData.CurrentRow = 2;
            context.Data.UniformityData.CurrentCol = 1;
            context.Data.UniformityData.SetMeasurement(1, new MeterReading(1, 2, 3));

            var serializer = new XmlSerializer(typeof(XML_ContextData));
            var text = new StringWriter();
            serializer.Serialize(text, context.GetSerializedData());
            var saved = (XML_ContextData)serializer.Deserialize(new StringReader(text.ToString()));

            var restored = new CalContext(Master().GetChildOptions("Tab", props, iso));
            restored.RestoreSerializedData(saved, restoreProgress: -1);
            Assert.Equal(2.4, restored.Options.Gamma);
            Assert.Equal(80, restored.Options.WhiteLevelTarget);
            var point = restored.Data.GrayScaleData.Measurements[5];
            Assert.True(point.IsSet);
            Assert.Equal(21, point.Y);
            Assert.Equal(new[] { 400d, 410d }, point.SpectralData.Readings.Select(r => r.NM));
            var cell = restored.Data.UniformityData.UniformityCollections.Single(c => c.Row == 2 && c.Col == 1);
            Assert.Equal(2, cell[1].Y);
            Assert.Equal(1, restored.Data.UniformityData.Measurements.Count(p => p.IsSet));
        }
    }
}
