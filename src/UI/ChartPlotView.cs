using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Cal.CalIO;

namespace CalMAN_Workflow
{
    // The view of every chart window: a PlotControl fed from the chart view-model's TargetBindings, MeasuredBindings and
    // TrendLines (values read by reflection along each SeriesBindingInfo's data, X and Y paths), axes from AxisProp,
    // the CIE chart's background image. Re-read when the view-model changes and twice a second while shown (measurements).
    public class ChartPlotView : PlotControl
    {
        private readonly BaseChartWindow window;
        private readonly Timer refresh = new Timer { Interval = 500 };

        public ChartPlotView(BaseChartWindow chartWindow)
        {
            window = chartWindow;
            if (window.CurrentChartVM != null)
            {
                window.CurrentChartVM.PropertyChanged += ChartVM_PropertyChanged;
            }
            refresh.Tick += (s, e) => { if (Visible) { Reload(); } };
            refresh.Start();
            Reload();
        }

        private void ChartVM_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (IsHandleCreated && InvokeRequired)
            {
                BeginInvoke(new Action(Reload));
            }
            else
            {
                Reload();
            }
        }

        // Rebuilds the series from the view-model.
        public void Reload()
        {
            BaseChartVM vm = window.CurrentChartVM;
            Series.Clear();
            TrendLines.Clear();
            Title = window.ShowTitle == null || window.ShowTitle.EffectiveCheck ? window.ChartTitle : null;
            if (vm == null)
            {
                Invalidate();
                return;
            }
            foreach (SeriesBindingInfo info in vm.TargetBindings ?? new List<SeriesBindingInfo>())
            {
                AddSeries(info, false);
            }
            foreach (SeriesBindingInfo info in vm.MeasuredBindings ?? new List<SeriesBindingInfo>())
            {
                AddSeries(info, true);
            }
            foreach (TrendLineInfo t in vm.TrendLines ?? new List<TrendLineInfo>())
            {
                TrendLines.Add(Tuple.Create(t.TrendValue, t.TrendColor));
            }
            LogY = vm.UseLogAxis;

            // The 3D gamut chart offers no axis options and sets no scale (its SetScale is empty): it fits what it draws.
            AxisProperty axis = window is CIE_3D_ChartWindow ? null : window.AxisProp;
            var cie = vm as CIEChartVM;
            XMin = axis?.X?.Min ?? (cie != null ? 0.0 : (double?)null);
            XMax = axis?.X?.Max ?? (cie != null ? 0.8 : (double?)null);
            YMin = axis?.Y?.Min ?? (cie != null ? 0.0 : (double?)null);
            YMax = axis?.Y?.Max ?? (cie != null ? 0.8 : (double?)null);
            // The view-model draws its background (locus, target gamut, white) whatever the Background box says.
            Background = cie?.BackgroundImage;
            Invalidate();
        }

        private void AddSeries(SeriesBindingInfo info, bool measured)
        {
            object bound;
            try
            {
                bound = info.GetCurrentBoundObject();
            }
            catch (Exception)
            {
                return; // the path does not resolve (no data yet)
            }
            var items = bound as IEnumerable;
            if (items == null || bound is string)
            {
                return;
            }
            ChartStyle style = info.SeriesDisplayType;
            var series = new PlotSeries
            {
                Name = info.DataPath + "." + info.DependentPath,
                Dashed = info.Dashed,
                AsBars = style == ChartStyle.BAR || style == ChartStyle.COLUMN || style == ChartStyle.HISTOGRAM,
                AsLine = style != ChartStyle.SCATTER,
                Color = BrushColor(info.SeriesColorInfo?.GetBrush(null, ChartStyle.LINE)) ?? Color.LightGray,
            };
            int index = 0;
            foreach (object item in items)
            {
                var point = item as MeasureDataPoint;
                double x = string.IsNullOrEmpty(info.IndependentPath) ? index : ToDouble(ReadPath(item, info.IndependentPath));
                double y = ToDouble(ReadPath(item, info.DependentPath));
                if (double.IsNaN(x))
                {
                    x = index; // a category axis ("Label"): points in order
                }
                if (measured && point != null && !point.IsSet)
                {
                    y = double.NaN;
                }
                series.Points.Add(new PointF((float)x, (float)y));
                series.PointColors.Add(BrushColor(point != null ? info.SeriesColorInfo?.GetBrush(point, measured ? style : ChartStyle.LINE) : null) ?? series.Color);
                index++;
            }
            Series.Add(series);
        }

        internal static Color? BrushColor(IBrushInfo brush)
        {
            if (brush is SolidBrushInfo solid)
            {
                return solid.Color;
            }
            if (brush is LinearGradientBrushInfo gradient && gradient.GradientStopInfos.Count > 0)
            {
                return gradient.GradientStopInfos[0].Color;
            }
            return null;
        }

        // Follows a dotted property path ("A.B[2].C") from an object; null where it breaks.
        public static object ReadPath(object source, string path)
        {
            object current = source;
            if (string.IsNullOrEmpty(path))
            {
                return current;
            }
            foreach (string segment in path.Split('.'))
            {
                if (current == null)
                {
                    return null;
                }
                string name = segment;
                int index = -1;
                int open = segment.IndexOf('[');
                if (open >= 0)
                {
                    name = segment.Substring(0, open);
                    index = int.Parse(segment.Substring(open + 1, segment.IndexOf(']') - open - 1));
                }
                PropertyInfo prop = current.GetType().GetProperties().FirstOrDefault(p => p.Name == name && p.GetIndexParameters().Length == 0);
                if (prop == null)
                {
                    FieldInfo field = current.GetType().GetField(name);
                    if (field == null)
                    {
                        return null;
                    }
                    current = field.GetValue(current);
                }
                else
                {
                    current = prop.GetValue(current, null);
                }
                if (index >= 0)
                {
                    current = (current as IList) != null && index < ((IList)current).Count ? ((IList)current)[index] : null;
                }
            }
            return current;
        }

        private static double ToDouble(object value)
        {
            if (value == null)
            {
                return double.NaN;
            }
            try
            {
                return Convert.ToDouble(value, System.Globalization.CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                return double.NaN;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                refresh.Dispose();
                if (window.CurrentChartVM != null)
                {
                    window.CurrentChartVM.PropertyChanged -= ChartVM_PropertyChanged;
                }
            }
            base.Dispose(disposing);
        }
    }
}
