/*
 * Says whether a gamut outline is hidden, shaded or drawn as a wireframe.
 */
namespace CalMAN_Workflow
{
    public enum GamutOutlineTypes
    {
        None,
        Shaded,
        Wireframe
    }
}
