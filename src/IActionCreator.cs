/*
 * A dialog that, once shown, supplies the text of the action string it built.
 */
namespace CalMAN_Workflow
{
    using System.Windows.Forms;

    public interface IActionCreator
    {
        string ActionStringText { get; }

        DialogResult ShowDialog();
    }
}
