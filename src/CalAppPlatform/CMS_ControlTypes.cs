namespace CalAppPlatform
{
    // Kinds of colour management controls a display offers.
    public enum CMS_ControlTypes
    {
        None,
        CmsHSL,
        CmsHSV,
        CmsRGB,
        CmsRGBCMY
    }
}
