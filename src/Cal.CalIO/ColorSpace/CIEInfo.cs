namespace Cal.CalIO.ColorSpace
{
    // The plane a CIE chart shows and the default half-extent of its axes.
    public class CIEInfo
    {
        public CIEInfo(CIEtypes_3D type)
        {
            this.CurrentCIEtype = type;
            switch (type)
            {
                case CIEtypes_3D.UV: ScaleSize = 0.65; break;
                case CIEtypes_3D.Lab: ScaleSize = 150; break;
                case CIEtypes_3D.GamutRing: ScaleSize = 125; break;
                default: ScaleSize = 0.8; break;
            }
        }

        public CIEtypes_3D CurrentCIEtype { get; private set; }

        /// <summary>Axis extent: 0..ScaleSize for xy and u'v', -ScaleSize..ScaleSize for a*b* and gamut rings.</summary>
        public double ScaleSize { get; private set; }
    }
}
