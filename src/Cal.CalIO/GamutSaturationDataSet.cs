namespace Cal.CalIO
{
    // Saturation sweeps: for each primary and secondary, from white (0 %) to the full colour (100 %) at the gamut level.
    public class GamutSaturationDataSet : MultiRunCalDataSet
    {
        public GamutSaturationDataSet(CalData data)
            : base(data, RunType.SATURATION,
                  new[] { GamutColor.Red, GamutColor.Green, GamutColor.Blue, GamutColor.Cyan, GamutColor.Magenta, GamutColor.Yellow },
                  new[] { 0, 0.25, 0.5, 0.75, 1 })
        {
        }

        // Mixed in code values between white and the colour, at the gamut level.
        protected override double[] StepStimuli(GamutColor color, double step)
        {
            double level = Options.GamutLevel / 100d;
            var full = GamutMeasureDataPoint.Stimuli(color, level);
            for (int i = 0; i < 3; i++)
            {
                full[i] = level + (full[i] - level) * step;
            }
            return full;
        }

        protected internal override MeasureDataPoint WhiteAtLevelOf(MeasureDataPoint point)
        {
            return Data.GamutData.GetSingleMeasure(GamutColor.White);
        }
    }
}
