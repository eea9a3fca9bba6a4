namespace Cal.CalIO
{
    // Colour-space target files (.ctfx): the targets of a set of options in their file form.
    public partial class ConfigurationManager
    {
        public static FullColorspaceTargets_XML ExportTargets(IOptions options)
        {
            if (options == null)
                throw new System.ArgumentNullException(nameof(options));
            var xml = new FullColorspaceTargets
            {
                Gamut = options.GamutCoordinates,
                MinY = options.BlackLevelTarget,
                MaxY = options.WhiteLevelTarget
            }.GetXML();
            // the gamma the options target (SetFromTargets reads it back from the gamut), not the gamut's own
            xml.Gamut.GammaFormula = options.GammaFormula;
            xml.Gamut.GammaExp = options.Gamma;
            xml.Gamut.CustomGammaData = options.CustomGamma;
            return xml;
        }
    }
}
