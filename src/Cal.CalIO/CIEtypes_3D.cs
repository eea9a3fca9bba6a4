namespace Cal.CalIO
{
    // The colour space a CIE chart plots: 2-D diagram planes and the 3-D gamut views (x/y/Y, u'/v'/Y, a*/b*/L*, ...).
    public enum CIEtypes_3D
    {
        XY,
        UV,
        uv = UV,
        Lab,
        GamutRing,
        LUV,
        XYZ,
        RGB_Linear,
        RGB_Stimulus,
    }
}
