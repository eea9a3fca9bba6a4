using Cal.CalIO;
using CalBinding;
using System;

namespace CalMAN_Workflow
{
    /// <summary>
    /// Bind directly to the legend color of the pattern in the report window
    /// </summary>
    public class LegendBoundColor : ISeriesColorBindInfo, IDisposable
    {
        private SolidBrushInfo boundBrush;
        private bool disposedValue;

        public LegendBoundColor(IContextInfo context)
        {
            boundBrush = new SolidBrushInfo();
            // The brush colour follows the context's LegendColor through the binding, so the
            // series always matches the legend without being rebuilt.
            BindingOperations.SetBinding(boundBrush, SolidBrushInfo.ColorProperty, new Binding("LegendColor", context));
        }

        /// <summary>
        /// The same brush instance is returned for every point and chart style, so all points share
        /// one colour.
        /// </summary>
        public IBrushInfo GetBrush(MeasureDataPoint refPoint, ChartStyle chartStyle)
        {
            return boundBrush;
        }

        public bool DimBrush
        {
            get;
            set;
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                // The brush is disposed only on an explicit Dispose; the finalizer path leaves it
                // alone, and repeated calls do nothing.
                if (disposing)
                {
                    boundBrush.Dispose();
                }

                disposedValue = true;
            }
        }

        ~LegendBoundColor()
        {
            Dispose(disposing: false);
        }

        public void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
    }
}
