namespace Cal.CalIO
{
    // Saved form of FullColorspaceTargets.
    public class FullColorspaceTargets_XML
    {
        public XML_CalGamut Gamut { get; set; }
        public double MinY { get; set; }
        public double MaxY { get; set; }
    }
}
