/*
 * Handler signature a child window uses to raise a request about itself.
 */
namespace CalMAN_Workflow
{
    public delegate void ChildWindowRequestEventHandler(ChildWindow sender, ChildWindowRequestEventArgs e);
}
