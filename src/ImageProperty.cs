using System.Collections.ObjectModel;
using System.Linq;

namespace CalMAN_Workflow
{
    /// <summary>
    /// The workflow image a graphic window shows, saved by the image's unique id in the workflow's image list.
    /// </summary>
    public class ImageProperty : PropertiesControlVM
    {
        const string IMAGE_ID_KEY = "ImageUniqueIndex";

        private ChildWindowBaseVM _Context;
        private WorkflowImage _WF_Image;

        public ImageProperty(ChildWindowBaseVM childContext)
        {
            _Context = childContext;
        }

        public ObservableCollection<WorkflowImage> AllImages
        {
            get { return _Context?.ParentWorkflow?.WorkflowImages; }
        }

        public WorkflowImage WF_Image
        {
            get { return _WF_Image; }
            set
            {
                if (_WF_Image != value && !ReferenceEquals(value, null))
                {
                    _WF_Image = value;
                    OnPropertyChanged("WF_Image");
                }
            }
        }

        public override void RestoreData(ChildWindowSaved restoreData)
        {
            ChildWindowSavedProperty prop;
            if (restoreData != null && restoreData.Properties.TryFindNode(IMAGE_ID_KEY, out prop) && AllImages != null)
            {
                var image = AllImages.FirstOrDefault(i => i.UniqueID == prop.Value);
                if (!ReferenceEquals(image, null))
                {
                    WF_Image = image;
                }
            }
        }

        public override void SaveData(ChildWindowSaved saveData)
        {
            if (!ReferenceEquals(WF_Image, null))
            {
                saveData.Properties.Add(new ChildWindowSavedProperty(IMAGE_ID_KEY, WF_Image.UniqueID));
            }
        }

        protected override void DisposeManaged()
        {
            _Context = null;
            _WF_Image = null;
            base.DisposeManaged();
        }
    }
}
