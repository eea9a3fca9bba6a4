using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace CalMAN_Workflow
{
    // Manages a workflow's images: shows them, adds one from a file, renames or removes a user image.
    public class WorkflowImageEditor : ShellDialog, IWorkflowImageEditor
    {
        private readonly WorkflowBase workflow;
        private readonly ListView list = new ListView { View = View.LargeIcon, MultiSelect = false, LabelEdit = true };
        private readonly ImageList thumbnails = new ImageList { ImageSize = new Size(48, 48), ColorDepth = ColorDepth.Depth32Bit };

        public WorkflowImageEditor(WorkflowBase workflowParent) : base("Workflow images", 520, 420)
        {
            workflow = workflowParent;
            list.LargeImageList = thumbnails;
            AddBody(list);
            AddButton("Close", DialogResult.OK);
            AddButton("Remove", DialogResult.None).Click += (s, e) => Remove();
            AddButton("Add...", DialogResult.None).Click += (s, e) => Add();
            list.AfterLabelEdit += (s, e) =>
            {
                var image = (WorkflowImage)list.Items[e.Item].Tag;
                if (e.Label == null || image.IsSystemImage) { e.CancelEdit = true; return; }
                image.Name = e.Label;
            };
            Reload();
        }

        private void Reload()
        {
            list.Items.Clear();
            thumbnails.Images.Clear();
            foreach (WorkflowImage image in workflow.WorkflowImages.ToList())
            {
                Image native = image.NativeImage as Image;
                thumbnails.Images.Add(native != null ? new Bitmap(native, thumbnails.ImageSize) : new Bitmap(thumbnails.ImageSize.Width, thumbnails.ImageSize.Height));
                list.Items.Add(new ListViewItem(image.Name ?? image.UniqueID, thumbnails.Images.Count - 1) { Tag = image });
            }
        }

        private void Add()
        {
            using (var dialog = new OpenFileDialog { Filter = "Images|*.png;*.jpg;*.jpeg;*.bmp;*.gif|All files|*.*" })
            {
                if (dialog.ShowDialog(this) != DialogResult.OK) return;
                byte[] data = File.ReadAllBytes(dialog.FileName);
                if (UI_Provider.ConvertToUI_Image(data) == null)
                {
                    MessageBox.Show(this, "Not an image file.", Text);
                    return;
                }
                workflow.WorkflowImages.Add(new WorkflowImage(WorkflowImageTypes.USER_DEFINED, Path.GetFileNameWithoutExtension(dialog.FileName), Guid.NewGuid().ToString(), data));
                Reload();
            }
        }

        private void Remove()
        {
            var image = list.SelectedItems.Count > 0 ? (WorkflowImage)list.SelectedItems[0].Tag : null;
            if (image == null || image.IsSystemImage) return;
            workflow.WorkflowImages.Remove(image);
            Reload();
        }
    }
}
