/*
 * Gamut run choices for the editor: basic, full, or one color.
 */
namespace CalMAN_Workflow
{
    public enum EditorGamutRun
    {
        Basic_WRGB,
        Full_WRGBCMY,
        White,
        Red,
        Green,
        Blue,
        Cyan,
        Magenta,
        Yellow
    }
}
