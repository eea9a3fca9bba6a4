/*
 * Says whether a button shows an image or shows text.
 */
namespace CalMAN_Workflow
{
    public enum ButtonTypes
    {
        ImageButton,
        TextButton
    }
}
