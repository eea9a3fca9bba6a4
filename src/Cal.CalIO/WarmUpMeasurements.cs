using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace Cal.CalIO
{
    // Shows white and reads it about once a second until the last readings agree within maxDeviation (relative spread of Y)
    // or the time is up.
    public class WarmUpMeasurements : CalContextCommand
    {
        const int WindowReads = 5;

        readonly int seconds;
        readonly double maxDeviation;

        public WarmUpMeasurements(int seconds, double maxDeviation)
        {
            this.seconds = seconds;
            this.maxDeviation = maxDeviation;
            WarmUpMaxDev = double.NaN;
        }

        // Time between two reads.
        public TimeSpan ReadInterval { get; set; } = TimeSpan.FromSeconds(1);
        public bool IsWarmedUp { get; private set; }
        public TimeSpan WarmUpTime { get; private set; }
        // Relative spread of Y over the last readings.
        public double WarmUpMaxDev { get; private set; }

        protected internal override void Execute(CalContext context)
        {
            IOSteps.ShowStimulus(context, 1, 1, 1);
            Stopwatch clock = Stopwatch.StartNew();
            List<double> ys = new List<double>();
            while (!context.IOCancled)
            {
                ys.Add(IOSteps.Read(context).Y);
                if (ys.Count >= WindowReads)
                {
                    IEnumerable<double> last = ys.Skip(ys.Count - WindowReads);
                    double mean = last.Average();
                    WarmUpMaxDev = mean > 0 ? (last.Max() - last.Min()) / mean : double.NaN;
                    if (WarmUpMaxDev <= maxDeviation)
                    {
                        IsWarmedUp = true;
                        break;
                    }
                }
                if (clock.Elapsed.TotalSeconds >= seconds)
                {
                    break;
                }
                DateTime until = DateTime.UtcNow + ReadInterval;
                while (DateTime.UtcNow < until && !context.IOCancled)
                {
                    Thread.Sleep(Math.Max(1, Math.Min(100, (int)(until - DateTime.UtcNow).TotalMilliseconds)));
                }
            }
            WarmUpTime = clock.Elapsed;
        }
    }
}
