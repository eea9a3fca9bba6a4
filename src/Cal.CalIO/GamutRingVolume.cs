namespace Cal.CalIO
{
    // One gamut ring (IDMS) of the cube data: CIELAB volume below the ring's lightness, target and measured, and how
    // much of the target the measured volume covers there.
    public class GamutRingVolume
    {
        public int Level { get; set; }
        public double TargetVolume { get; set; }
        public double MeasuredVolume { get; set; }
        // Measured volume against target volume (%).
        public double VolumeRatio { get; set; }
        // Part of the target volume inside the measured volume (%).
        public double Coverage { get; set; }
    }
}
