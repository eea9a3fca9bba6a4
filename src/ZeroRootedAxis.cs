using System;
using System.Linq;

namespace CalMAN_Workflow
{
    /// <summary>
    /// Axis starting at zero. The top is the smallest of the default maximum and the StepDownValues that holds
    /// the measured maximum; above them it grows by IncrementsAboveMax. Negative data gets the same rule below zero.
    /// </summary>
    public class ZeroRootedAxis : BaseAxisType
    {
        private readonly double DefaultMax;

        private double[] _StepDownValues;
        private double _IncrementsAboveMax;

        public double[] StepDownValues { get { return _StepDownValues; } set { _StepDownValues = value; Recalculate(); } }
        public double IncrementsAboveMax { get { return _IncrementsAboveMax; } set { _IncrementsAboveMax = value; Recalculate(); } }

        public ZeroRootedAxis(double defaultMax)
        {
            DefaultMax = defaultMax;
            _IncrementsAboveMax = defaultMax;
            CalculateScale(0, 0);
        }

        protected override void CalculateScale(double min, double max)
        {
            ScaleMax = max > 0 ? RoundUp(max) : (HasData && min < 0 ? 0 : DefaultMax);
            ScaleMin = min < 0 ? -RoundUp(-min) : 0;
        }

        private double RoundUp(double value)
        {
            var candidates = (StepDownValues ?? new double[0]).Concat(new[] { DefaultMax }).Where(v => v > 0).OrderBy(v => v).ToArray();
            foreach (double candidate in candidates)
            {
                if (candidate >= value)
                {
                    return candidate;
                }
            }
            double top = candidates.Length > 0 ? candidates[candidates.Length - 1] : 0;
            double increment = IncrementsAboveMax > 0 ? IncrementsAboveMax : NiceStep(value);
            return top + Math.Ceiling((value - top) / increment - 1e-9) * increment;
        }
    }
}
