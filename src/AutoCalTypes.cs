/*
 * Lists the kinds of automatic calibration, from grayscale to cube.
 */
namespace CalMAN_Workflow
{
    public enum AutoCalTypes
    {
        Grayscale,
        CutsAndGains,
        Gamut,
        GamutSaturation,
        Cube
    }
}
