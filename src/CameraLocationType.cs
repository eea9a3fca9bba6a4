/*
 * Says whether a camera position is fixed or follows the target or measurement.
 */
namespace CalMAN_Workflow
{
    public enum CameraLocationType
    {
        Fixed,
        Auto_Target,
        Auto_Measured
    }
}
