namespace Cal.CalIO
{
    // Colour-space target files (.ctfx): the targets of a set of options in their file form.
    public partial class ConfigurationManager
    {
        public static FullColorspaceTargets_XML ExportTargets(IOptions options)
        {
            if (options == null)
                throw new System.ArgumentNullException(nameof(options));
            return new FullColorspaceTargets
            {
                Gamut = options.GamutCoordinates,
                MinY = options.BlackLevelTarget,
                MaxY = options.WhiteLevelTarget
            }.GetXML();
        }
    }
}
