using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Cal.CalIO;
using CalAppPlatform;
using CalMAN.Stubs;
using CalMAN_Workflow;
using Xunit;

namespace CalMAN.Tests
{
    // Enums joined from other versions, through the program's windows: each sub-type a chart window offers plots its own
    // quantity under a title of the string table (the file round trip: WindowsTests).
    public class EnumJoinTests : IDisposable
    {
        readonly HeadlessUI ui = new HeadlessUI();
        readonly string folder = Path.Combine(Path.GetTempPath(), "CalMAN_EnumJoin_" + Guid.NewGuid().ToString("N"));
        readonly CalAppContext app;

        public EnumJoinTests()
        {
            Directory.CreateDirectory(folder);
            app = new CalAppContext(new Bootstrapper(new ConfigurationManager(folder, AppDomain.CurrentDomain.BaseDirectory)), new ContextManager(), new LicenseServerStandIn());
        }

        public void Dispose()
        {
            try { Directory.Delete(folder, true); } catch (IOException) { }
            ui.Dispose();
        }

        static DataHistory Page(Workflow workflow)
        {
            var page = (DataHistory)workflow.LayoutCategories[0].Layouts[0].History[0];
            workflow.RestoreQueue.LoadPageNow(page);
            return page;
        }

        static ChildWindow Add(DataHistory page, ChildWindowTypes type) => page.AddNewChart(new ChildWindowSaved { ItemType = type, Width = 400 }, false);

        // What the measured series plots (X path, Y path and CIE diagram; the 3D chart's axes), checked to give numbers.
        static string Plotted(BaseChartWindow window, ChartSubType subType)
        {
            window.SubTypeProps.SelectedSubType = window.SubTypeProps.AvailableSubTypes.First(s => s != subType);
            window.SubTypeProps.SelectedSubType = subType;
            MeasureDataPoint point = window.Data.GrayScaleData.Measurements.First(p => p.StimulusPercent >= 0.5);
            if (window.CurrentChartVM is CIE_3D_ChartVM cube)
            {
                var axes = new[] { cube.X_Prop, cube.Y_Prop, cube.Z_Prop };
                Assert.DoesNotContain(axes, a => double.IsNaN((double)a.GetValue(point)));
                return string.Join(",", axes.Select(a => a.Name));
            }
            SeriesBindingInfo series = window.CurrentChartVM.MeasuredBindings.FirstOrDefault();
            string plotted = series == null ? "nothing" : series.IndependentPath + "/" + series.DependentPath;
            Assert.False(series != null && double.IsNaN((double)point.GetType().GetProperty(series.DependentPath).GetValue(point)), subType + " " + plotted);
            return plotted + " " + (window.CurrentChartVM as CIEChartVM)?.CurrentCIEInfo.CurrentCIEtype;
        }

        [Fact]
        public void EveryOfferedSubTypePlotsItsOwnQuantity()
        {
            var prefs = (AppColorspaceSettings)app.CurrentAppSettings.UI_Preferences.UI_OptionsSource;
            ChartSubType preferred = prefs.ChartDeltaESubTypeDefault;
            using (var workflow = new Workflow(app))
            {
                DataHistory page = Page(workflow);
                foreach (var type in new[] { ChildWindowTypes.GAMUT_CIE, ChildWindowTypes.GAMUT_CIE_3D, ChildWindowTypes.GAMMA, ChildWindowTypes.JND, ChildWindowTypes.DELTAE })
                {
                    var window = (BaseChartWindow)Add(page, type);
                    // A grayscale read: gamma 2.4, white drifting from D65, so each formula has something to show
                    foreach (MeasureDataPoint p in window.Data.GrayScaleData.Measurements)
                    {
                        double s = p.StimulusPercent, Y = 0.05 + 99.95 * Math.Pow(s, 2.4), x = 0.3127 + 0.02 * s, y = 0.329 - 0.01 * s;
                        window.Data.GrayScaleData.SetMeasurement(p.PatternIndex, new MeterReading(x / y * Y, Y, (1 - x - y) / y * Y));
                    }
                    ChartSubType[] offered = window.SubTypeProps.AvailableSubTypes;
                    Assert.Equal(offered.Length, offered.Distinct().Count());
                    var plotted = offered.ToDictionary(s => s, s => Plotted(window, s));
                    if (type == ChildWindowTypes.DELTAE)
                    {
                        // Grayscale dE plots the preferred formula (dE2000 by default), whichever it is
                        Assert.Equal(plotted[preferred], plotted[ChartSubType.GS_DELTA_E]);
                        prefs.ChartDeltaESubTypeDefault = ChartSubType.Property_ITP;
                        Assert.Equal(plotted[ChartSubType.Property_ITP], Plotted(window, ChartSubType.GS_DELTA_E));
                        prefs.ChartDeltaESubTypeDefault = preferred;
                        plotted.Remove(ChartSubType.GS_DELTA_E);
                    }
                    Assert.True(plotted.Count == plotted.Values.Distinct().Count(), string.Join("; ", plotted));
                }
            }
        }

        [Fact]
        public void EveryOfferedRunTypeSelectsItsOwnDataSet()
        {
            // Read behind the licence (which offers none): the run types each chart window asks for, and the data set each names
            var requested = typeof(RunTypeProperty).GetProperty("RequestedSupportedRunTypes", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            using (var workflow = new Workflow(app))
            {
                DataHistory page = Page(workflow);
                foreach (ChildWindowTypes type in Enum.GetValues(typeof(ChildWindowTypes)).Cast<ChildWindowTypes>().Distinct().Where(t => t <= ChildWindowTypes.CC_ADDITIVITY))
                {
                    if (!(Add(page, type) is BaseChartWindow chart))
                        continue;
                    var offered = (RunType[])requested.GetValue(chart.RunTypeProp);
                    var sets = offered.Select(r => CalData.GetDataSets(chart.Data, r)).ToArray();
                    Assert.True(!sets.Contains(null) && sets.Distinct().Count() == offered.Length, type + ": " + string.Join(",", offered));
                }
            }
        }

        [Fact]
        public void ChartTitlesOfSubTypesAreStringsUnderEveryNameOfTheValue()
        {
            var keys = new HashSet<string>(File.ReadAllLines(Path.Combine(Localizer.StringTableFolder, "Strings.en.txt")).Where(l => !l.StartsWith("#")).Select(l => l.Split('=')[0]));
            var untitled = new SortedSet<string>();
            using (var workflow = new Workflow(app))
            {
                DataHistory page = Page(workflow);
                foreach (ChildWindowTypes type in Enum.GetValues(typeof(ChildWindowTypes)).Cast<ChildWindowTypes>().Distinct().Where(t => t <= ChildWindowTypes.CC_ADDITIVITY))
                {
                    if (!(Add(page, type) is BaseChartWindow chart))
                        continue;
                    ChartSubType[] offered = chart.SubTypeProps.AvailableSubTypes;
                    // A chart's title, when it is the table's text of the sub-type's name, has a key for every name of the value
                    foreach (ChartSubType s in offered.Skip(1).Concat(offered.Take(1)))
                    {
                        chart.SubTypeProps.SelectedSubType = s;
                        if (chart.ChartTitle == Localizer.LOC(s.ToString()))
                            untitled.UnionWith(Enum.GetNames(typeof(ChartSubType)).Where(n => n.EnumTryParse(out ChartSubType v) && v == s && !keys.Contains(n)));
                    }
                }
            }
            Assert.True(untitled.Count == 0, "no string for " + string.Join(" ", untitled));
        }
    }
}
