namespace Cal.CalIO
{
    // A complete colour-space target: the gamut (with its gamma) and the black and white luminance (cd/m2).
    public class FullColorspaceTargets
    {
        public FullColorspaceTargets()
        {
            this.Gamut = new CalGamut("Rec709", false, true, null, false);
        }

        public FullColorspaceTargets(FullColorspaceTargets_XML xml)
        {
            this.Gamut = new CalGamut(xml.Gamut?.Name ?? "Rec709", true, true, xml.Gamut, false);
            this.MinY = xml.MinY;
            this.MaxY = xml.MaxY;
        }

        public CalGamut Gamut { get; set; }
        public double MinY { get; set; }
        public double MaxY { get; set; }

        public FullColorspaceTargets_XML GetXML()
        {
            return new FullColorspaceTargets_XML { Gamut = Gamut?.GetXML(), MinY = MinY, MaxY = MaxY };
        }
    }
}
