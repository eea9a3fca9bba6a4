using System;
using System.Linq;
using System.ComponentModel;
using System.Windows.Resources;
using System.Windows;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using CalAppPlatform;

namespace CalMAN_Workflow
{
    /// <summary>
    /// Image, mode and text of a button window. Subscribes to the workflow's image collection, so
    /// it must be disposed to unsubscribe.
    /// </summary>
    public class ButtonVisualsDescription : INotifyPropertyChanged, IDisposable
    {
        #region Savable Property Keys
        public const string IMAGE_INDEX_KEY = "ImageIndex";
        public const string IMAGE_ID_KEY = "ImageUniqueIndex";
        public const string BUTTON_MODE = "ButtonTypeMode";
        public const string BUTTON_TEXT = "TextButton_Text";
        public const string BUTTON_TEXT_ID_KEY = "TextButton_Text_ID";
        public const string BUTTON_DEFAULT = "BUTTON_DEFAULT";
        #endregion

        #region Private Properties
        private ChildWindowBaseVM TheChildContext;
        private WorkflowImage _wfImage;
        private ButtonTypes _ButtonType;
        private string _ButtonText;
        #endregion

        #region Events/Methods
        /// <summary>
        /// This method listens to the workflow image containers actions. We use it so we can ensure that if we remove our image from 
        /// the colection then the context will reset to use the default image.
        /// </summary>
        private void WorkflowImages_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (TheChildContext != null && 
                TheChildContext.ParentWorkflow != null && 
                TheChildContext.ParentWorkflow.WorkflowImages != null &&
                !TheChildContext.ParentWorkflow.WorkflowImages.Contains(WF_Image))
            {
                WF_Image = TheChildContext.ParentWorkflow.NamedImages.BUTTON_DEFAULT;
            }
        }

        /// <summary>
        /// Called to save the data of this class. a workflow save autmatically calls SaveData() on all the child windows. this should be called from the child window.
        /// </summary>
        /// <param name="saveData">This is the object we interact with to save the structure into the workflow file.</param>
        public void SaveData(ChildWindowSaved saveData)
        {
            // The text ID is written only when set; restore treats a missing key as no ID.
            if (!string.IsNullOrEmpty(ButtonTextID))
            {
                saveData.Properties.Add(new ChildWindowSavedProperty(BUTTON_TEXT_ID_KEY, this.ButtonTextID));
            }
            // Images are saved by UniqueID. IMAGE_INDEX_KEY is only ever read, as a fallback on
            // restore.
            saveData.Properties.Add(new ChildWindowSavedProperty(IMAGE_ID_KEY, WF_Image.UniqueID));
            saveData.Properties.Add(new ChildWindowSavedProperty(BUTTON_MODE, this.ButtonType.ToString()));
            saveData.Properties.Add(new ChildWindowSavedProperty(BUTTON_TEXT, ButtonText));
        }

        /// <summary>
        /// Called to restore the data of this class. a workflow restore autmatically calls RestoreData() on all the child window. this should be called from the child window.
        /// </summary>
        /// <param name="restoreData">This is the object we interact with to save the structure into the workflow file.</param>
        public void RestoreData(ChildWindowSaved restoreData)
        {
            if (restoreData != null)
            {
                ButtonTypes type;
                ChildWindowSavedProperty modeprop;
                // A missing or unparsable mode leaves ButtonType unchanged.
                if (restoreData.Properties.TryFindNode(BUTTON_MODE, out modeprop) &&
                    AppUtility.EnumTryParse(modeprop.Value, out type))
                {
                    ButtonType = type;
                }

                ChildWindowSavedProperty textProp;
                if (restoreData.Properties.TryFindNode(BUTTON_TEXT, out textProp))
                {
                    ButtonText = textProp != null ? textProp.Value : null;
                }

                // The ID is read after the literal text. The localized resource text is used only
                // when no non-empty literal text was restored.
                if (restoreData.Properties.TryFindNode(BUTTON_TEXT_ID_KEY, out textProp))
                {
                    this.ButtonTextID = textProp != null ? textProp.Value : null;
                    if (!string.IsNullOrEmpty(this.ButtonTextID) && string.IsNullOrEmpty(ButtonText))
                    {
                        this.ButtonText = TheChildContext.ParentWorkflow.LXML.ResourceDict[ButtonTextID].Value;
                    }
                }

                // A saved UniqueID wins and the index key is not consulted. If no image matches,
                // FirstOrDefault gives null, which WF_Image ignores, so the current image is kept.
                ChildWindowSavedProperty imageUniqueID = restoreData.Properties.FindNode(IMAGE_ID_KEY);
                if (imageUniqueID != null)
                {
                    WF_Image = TheChildContext.ParentWorkflow.WorkflowImages.FirstOrDefault(image => image.UniqueID == imageUniqueID.Value);
                    return;
                }

                ChildWindowSavedProperty iImageIndex = restoreData.Properties.FindNode(IMAGE_INDEX_KEY);
                int imageIndex;
                // The legacy index is used only when it lies within the current image collection.
                if (iImageIndex != null && int.TryParse(iImageIndex.Value, out imageIndex) &&
                    imageIndex >= 0 && imageIndex < TheChildContext.ParentWorkflow.WorkflowImages.Count)
                {
                    WF_Image = TheChildContext.ParentWorkflow.WorkflowImages[imageIndex];
                }
            }
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// True only when the image's UniqueID equals the literal "BUTTON_DEFAULT".
        /// </summary>
        public bool IsDefault { get { return WF_Image.UniqueID == BUTTON_DEFAULT; } }

        public ObservableCollection<WorkflowImage> AllImages { get { return TheChildContext.ParentWorkflow.WorkflowImages; } }

        public WorkflowImage WF_Image
        {
            get
            {
                return _wfImage;
            }
            set
            {
                if (_wfImage != value)
                {
                    // Null is never stored: assigning null keeps the previous image but still
                    // raises both notifications.
                    if (value != null)
                    {
                        _wfImage = value;
                    }
                    OnPropertyChanged("WF_Image");
                    OnPropertyChanged("IsDefault");
                }
            }
        }

        public ButtonTypes ButtonType
        {
            get
            {
                return _ButtonType;
            }
            set
            {
                if (value != _ButtonType)
                {
                    _ButtonType = value;
                    OnPropertyChanged("ButtonType");
                }
            }
        }

        public string ButtonText
        {
            get
            {
                return _ButtonText;
            }
            set
            {
                if (value != _ButtonText)
                {
                    _ButtonText = value;
                    OnPropertyChanged("ButtonText");
                }
            }
        }

        public string ButtonTextID { get; set; }
        #endregion

        #region Methods
        /// <summary>
        /// The visuals component has its own buttton to open up the UI for the user to insert new content.
        /// this method invokes that UI.
        /// </summary>
        public void PromptNewImage()
        {
            UI_Provider.NewWorkflowImageEditor(TheChildContext.ParentWorkflow).ShowDialog();
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

        #region Constructor(s)
        /// <summary>
        /// Creates ButtonVisualsDescription Object
        /// </summary>
        public ButtonVisualsDescription(ChildWindowBaseVM childContext)
        {
            TheChildContext = childContext;
            // Starts with the default image so WF_Image is set before any restore. ParentWorkflow
            // must be non-null here.
            WF_Image = this.TheChildContext.ParentWorkflow.NamedImages.BUTTON_DEFAULT;

            // Removed in Dispose(true); while attached, the image collection keeps this object
            // reachable.
            TheChildContext.ParentWorkflow.WorkflowImages.CollectionChanged += WorkflowImages_CollectionChanged;
        }
        #endregion

        #region Disposable
        private bool _disposed = false;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                // The finalizer passes false, so no other objects are touched on that path.
                if (disposing)
                {
                    _wfImage = null;
                    if (TheChildContext != null && TheChildContext.ParentWorkflow != null && TheChildContext.ParentWorkflow.WorkflowImages != null)
                    {
                        TheChildContext.ParentWorkflow.WorkflowImages.CollectionChanged -= WorkflowImages_CollectionChanged;
                    }
                }
                // Indicate that the instance has been disposed.
                _disposed = true;
            }
        }

        ~ButtonVisualsDescription()
        {
            Dispose(false);
        }
        #endregion

        #region INotifyPropertyChanged members
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion
    }

    /// <summary>
    /// Action-logic property for button windows that adds button visuals and a tool tip.
    /// </summary>
    public class ButtonProperty : ActionLogicBaseProperty
    {
        #region Local Constants
        public static readonly string ACTION_KEY = "ACTION_BUTTON";
        #endregion

        #region Local Members
        /// <summary>
        /// This is the text that is shown to the user if they hover 
        /// the cursror over the button.
        /// </summary>
        private String _ButtonToolTip;
        #endregion

        #region Overrides
        public override string ActionTypeName
        {
            get { return Localizer.LOC("ACTION_BUTTON"); }
        }

        public override void RestoreData(ChildWindowSaved restoreData)
        {
            if (restoreData != null)
            {
                ChildWindowSavedProperty prop;
                if (restoreData.Properties.TryFindNode(ACTION_KEY, out prop))
                {
                    // PreLogicAction is applied before base.RestoreData and the visuals' restore
                    // run.
                    PreLogicAction = prop.Value;
                }

                base.RestoreData(restoreData);
                StaticButtonDescription.RestoreData(restoreData);
            }
        }
        public override void SaveData(ChildWindowSaved saveData) { base.SaveData(saveData); StaticButtonDescription.SaveData(saveData); }
        #endregion

        #region Local Properties
        public ButtonVisualsDescription StaticButtonDescription { get; private set; }
        public override string PreLogicAction
        {
            get
            {
                return base.PreLogicAction;
            }
            set
            {
                if (base.PreLogicAction != value)
                {
                    // The tool tip follows the action only while it still equals the old action.
                    // With tip "A", changing the action from "A" to "B" makes the tip "B"; a tip
                    // of "Custom" is kept.
                    if (ButtonToolTip == base.PreLogicAction)
                    {
                        ButtonToolTip = value;
                    }
                    base.PreLogicAction = value;
                }
            }
        }

        /// <summary>
        /// This is the text that is shown to the user if they hover 
        /// the cursror over the button.
        /// </summary>
        public String ButtonToolTip
        {
            get
            {
                return _ButtonToolTip;
            }
            set
            {
                if (_ButtonToolTip != value)
                {
                    _ButtonToolTip = value;
                    OnPropertyChanged("ButtonToolTip");
                }
            }
        }
        #endregion

        #region Constructor(s)
        /// <summary>
        /// The visuals share this property's child context.
        /// </summary>
        public ButtonProperty(ChildWindowBaseVM childContext) : base(childContext, true) { StaticButtonDescription = new ButtonVisualsDescription(childContext); }
        #endregion
    }
}
