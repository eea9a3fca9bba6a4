using System.Linq;
using CalAppPlatform;

namespace Cal.CalIO
{
    // Sends a data set's measured points (stimulus and XYZ) to a display that calibrates itself from them.
    public class SendData : CalContextCommand
    {
        readonly CalDataSet dataSet;
        readonly IOptions options;

        public SendData(CalDataSet dataSet, IOptions options)
        {
            this.dataSet = dataSet;
            this.options = options;
        }

        public bool Accepted { get; private set; }

        protected internal override void Execute(CalContext context)
        {
            DisplayHardwareResponse disp = context.DisplayResponse;
            if (disp == null || dataSet == null)
            {
                return;
            }
            double[][] points = dataSet.Measurements.Where(p => p.IsSet)
                .Select(p => new[] { p.RedStimulus, p.GreenStimulus, p.BlueStimulus, p.X, p.Y, p.Z }).ToArray();
            lock (IOManager.Instance.HardwareLock)
            {
                Accepted = disp.Display.ReceiveMeasurements(dataSet.RunType, points);
            }
            if (!Accepted)
            {
                AppLogger.LogMessage(LoggingCategory.Warning, disp.DisplayName + " does not take measurement data.");
            }
        }
    }
}
