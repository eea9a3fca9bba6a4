/*
 * Holds a workflow image as raw bytes together with a UI-native image object, kept in step by
 * converting through UI_Provider whenever either side is set. Images are rebuilt from
 * XML_WorkflowImage data (base64 or hex text) and saved back as base64 PNG data, except resource
 * images, whose bytes are not written. Two WorkflowImage instances count as equal when their
 * UniqueID strings match. WorkflowImageHelper uses that equality to collect the images referenced
 * by button and image properties in a workflow's layouts, then drops user-defined images nobody
 * references. NamedWorkflowImages groups the fixed set of named images and can return them as one
 * array.
 */
#region [Imports]
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text;
using Cal.CalDB;
using Cal.CalIO;
#endregion

namespace CalMAN_Workflow
{
    /// <summary>
    /// Identity comes only from UniqueID, so name or pixel changes never affect equality, hashing
    /// or membership tests in lists.
    /// </summary>
    public class WorkflowImage : INotifyPropertyChanged, IDisposable
    {
        #region [FIELDS - Private]
        private string _Name;

        /// <summary>
        /// These two fields are written together only by SetImage, so the byte array and the native
        /// object describe the same picture.
        /// </summary>
        private byte[] _CurrentImageData;
        private object _NativeImage;

        /// <summary>
        /// Set to true only by the four-argument constructor when the type is not USER_DEFINED;
        /// GetSaveData then leaves the image bytes out of the saved data.
        /// </summary>
        private bool ImageIsResource = false;

        private bool _disposed;
        #endregion

        #region [PROPERTIES - Exposed]
        public WorkflowImageTypes ImageType { get; private set; }

        #endregion

        #region [Events]
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        /// <summary>
        /// Starts with no name and no image data; the type is fixed to USER_DEFINED, so Name can be
        /// changed later.
        /// </summary>
        public WorkflowImage(String uniqueID)
        {
            this.UniqueID = uniqueID;
            this.ImageType = WorkflowImageTypes.USER_DEFINED;
        }

        public WorkflowImage(WorkflowImageTypes imageType, string name, String uniqueID, byte[] imageData)
        {
            // Written to the field directly because the Name setter ignores changes on system
            // images, which this constructor may be creating.
            this._Name = name;
            this.ImageType = imageType;
            // Goes through the property, so SetImage also builds the native image and raises
            // change notifications.
            this.CurrentImageData = imageData;
            this.UniqueID = uniqueID;
            if (WorkflowImageTypes.USER_DEFINED != imageType)
            {
                this.ImageIsResource = true;
            }
        }

        public WorkflowImage(XML_WorkflowImage restoreData)
        {
            this.Name = restoreData.Name;
            try
            {
                // Enum.Parse throws on a null or unknown name, and the catch turns any such
                // failure into a user-defined image.
                this.ImageType = (WorkflowImageTypes)Enum.Parse(typeof(WorkflowImageTypes), restoreData.ImageType);
            }
            catch
            {
                this.ImageType = WorkflowImageTypes.USER_DEFINED;
            }
            // System images take the enum name as their UniqueID, so every restored image of the
            // same system type compares equal to the others.
            if (this.ImageType != WorkflowImageTypes.USER_DEFINED)
            {
                //System image
                this.UniqueID = this.ImageType.ToString();
            }
            else
            {
                if (!String.IsNullOrEmpty(restoreData.UniqueID))
                {
                    this.UniqueID = restoreData.UniqueID;
                }
                else
                {
                    //Just in case we do not have a uniqueID - shouldn't get here..but if we do, create a unique ID
                    this.UniqueID = System.Guid.NewGuid().ToString();
                }

            }


            // The flag picks the decoder: base64 text, or otherwise plain hex pairs handled by
            // StringToByteArray.
            if (restoreData.IsBase64)
            {
                this.CurrentImageData = Convert.FromBase64String(restoreData.HexEncodedBinary);
            }
            else
            {
                this.CurrentImageData = StringToByteArray(restoreData.HexEncodedBinary);
            }
        }

        /// <summary>
        /// CompressionScheme is always PNG. For non-resource images IsBase64 is set to true, so a
        /// later restore reads the text as base64.
        /// </summary>
        public XML_WorkflowImage GetSaveData()
        {
            XML_WorkflowImage result = new XML_WorkflowImage();
            result.CompressionScheme = ImageCompressionScheme.PNG;
            result.Name = this.Name;
            if (!ImageIsResource)
            {
                result.IsBase64 = true;
                //Build the base 64 string
                result.HexEncodedBinary = this.SerializeImage();
            }
            result.UniqueID = this.UniqueID;
            result.ImageIsResource = this.ImageIsResource;
            result.ImageType = this.ImageType.ToString();
            return result;
        }

        /// <summary>
        /// The bytes are rebuilt from the native image, not taken from _CurrentImageData; without a
        /// native image the result is an empty string.
        /// </summary>
        private String SerializeImage()
        {
            if (this.NativeImage != null)
            {
                return Convert.ToBase64String(UI_Provider.ConvertUI_ImageToBytes(this.NativeImage));
            }
            return "";
        }

        /// <summary>
        /// Each two characters become one byte, so "0AFF" gives {0x0A, 0xFF}. With an odd length
        /// the last Substring call runs past the end and throws, and characters that are not hex
        /// digits make Convert.ToByte throw.
        /// </summary>
        private static byte[] StringToByteArray(String hex)
        {
            int NumberChars = hex.Length;
            byte[] bytes = new byte[NumberChars / 2];
            for (int i = 0; i < NumberChars; i += 2)
            {
                bytes[i / 2] = Convert.ToByte(hex.Substring(i, 2), 16);
            }
            return bytes;
        }


        #region [PROPERTIES]

        public String Name
        {
            get
            {
                return this._Name;
            }
            set
            {
                // The change is skipped for system images, and also when the value is unchanged,
                // so no redundant notification is raised.
                if (!this.IsSystemImage && this._Name != value)
                {
                    //Can't change the name of a system image
                    this._Name = value;
                    OnPropertyChanged("Name");
                }
            }
        }

        public byte[] CurrentImageData
        {
            get
            {
                return this._CurrentImageData;
            }
            set
            {
                // This compares array references, not contents: assigning the same array again
                // does nothing, but a new array with equal bytes is converted again.
                if (this._CurrentImageData != value)
                {
                    this.SetImage(value);
                }
            }
        }

        public object NativeImage
        {
            get
            {
                return this._NativeImage;
            }
            set
            {
                if (_NativeImage != value)
                {
                    // The assigned object is not stored as given. It is turned into bytes, and
                    // SetImage stores whatever ConvertToUI_Image returns for those bytes.
                    byte[] imageArr = UI_Provider.ConvertUI_ImageToBytes(value);
                    this.SetImage(imageArr);
                }
            }
        }

        /// <summary>
        /// This is the only place that writes both image fields, so the bytes and the native image
        /// always change together before listeners are told.
        /// </summary>
        private void SetImage(byte[] rawData)
        {
            this._CurrentImageData = rawData;
            this._NativeImage = UI_Provider.ConvertToUI_Image(rawData);
            this.OnPropertyChanged("CurrentImageData");
            this.OnPropertyChanged("CurrentFormsImage");
            this.OnPropertyChanged("NativeImage");

        }

        /// <summary>
        /// Accepts a System.Drawing.Image by converting it to bytes first, then follows the same
        /// path as the CurrentImageData setter.
        /// </summary>
        public void SetCurrentImage(System.Drawing.Image value)
        {
            this.SetImage(ImageByteConverter.GetBytes(value));
        }

        public String UniqueID { get; private set; }

        public bool IsSystemImage
        {
            get { return this.ImageType != WorkflowImageTypes.USER_DEFINED; }
        }

        #endregion

        #region [OnPropertyChanged]
        private void OnPropertyChanged(string propertyName)
        {
            var temp = this.PropertyChanged;
            if (temp != null)
            {
                temp(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

        #region [Object overrides]
        /// <summary>
        /// When either side is null, Object.Equals decides: both null gives true, and only one null
        /// gives false. Otherwise only the UniqueID strings are compared.
        /// </summary>
        public static bool operator ==(WorkflowImage lhImage, WorkflowImage rhImage)
        {
            if ((object)lhImage == null || (object)rhImage == null)
            {
                return Object.Equals(lhImage, rhImage);
            }
            return lhImage.UniqueID == rhImage.UniqueID;
        }

        public static bool operator !=(WorkflowImage lhImage, WorkflowImage rhImage)
        {
            return !(lhImage == rhImage);
        }

        public override bool Equals(object obj)
        {
            // The as cast turns any object that is not a WorkflowImage into null, and since this
            // is not null the result is false.
            var rhImage = obj as WorkflowImage;
            return this == rhImage;
        }

        public override int GetHashCode()
        {
            // Matches the operator, which compares only UniqueID, so equal images land in the same
            // hash bucket.
            return this.UniqueID.GetHashCode();
        }
        #endregion

        #region [IDisposable Support]
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The native image is disposed only on the explicit Dispose path; the finalizer path just
        /// sets the flag. The byte array is left in place in both cases.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    if (this._NativeImage is IDisposable)
                    {
                        ((IDisposable)this._NativeImage).Dispose();
                    }
                    this._NativeImage = null;
                }
                _disposed = true;
            }
        }

        ~WorkflowImage()
        {
            Dispose(false);
        }
        #endregion
    }

    public static class WorkflowImageHelper
    {
        /// <summary>
        /// Walks every layout in every category, gathering the images in use, then prunes the
        /// workflow's image collection against that list.
        /// </summary>
        public static void TrimUnusedImages(Workflow workflow)
        {
            List<WorkflowImage> usedImages = new List<WorkflowImage>();

            foreach (var category in workflow.LayoutCategories)
            {
                foreach (var layout in category.Layouts)
                {
                    usedImages.AddRange(GetLayoutBaseImages(layout));
                }
            }
            RemoveUnusedImages(workflow.WorkflowImages, usedImages);
        }

        public static void TrimUnusedImages(ReportWorkflow workflow)
        {
            // A report workflow has a single ReportPages layout, so only that layout is scanned.
            List<WorkflowImage> usedImages = GetLayoutBaseImages(workflow.ReportPages);
            RemoveUnusedImages(workflow.WorkflowImages, usedImages);
        }

        public static List<WorkflowImage> GetLayoutBaseImages(LayoutReportBase layout)
        {
            List<WorkflowImage> usedImages = new List<WorkflowImage>();
            foreach (var window in layout.History)
            {
                // Data history windows have ten fixed button slots that are not reached through
                // ChildWindows, so each slot is checked on its own.
                if (window is DataHistory)
                {
                    var history = window as DataHistory;
                    ChildWindow[] btnToTest = new ChildWindow[]
                    {
                        history.Button1,
                        history.Button2,
                        history.Button3,
                        history.Button4,
                        history.Button5,
                        history.Button6,
                        history.Button7,
                        history.Button8,
                        history.Button9,
                        history.Button10
                    };

                    foreach (ChildWindow w in btnToTest)
                    {
                        CheckButtonProp(usedImages, w);
                    }
                }
                // Every window, data history or not, also has its child windows checked for both
                // button and image properties.
                foreach (var childWindow in window.ChildWindows)
                {
                    CheckButtonProp(usedImages, childWindow);
                    CheckImageProp(usedImages, childWindow);
                }
            }
            return usedImages;
        }

        private static void RemoveUnusedImages(ObservableCollection<WorkflowImage> workflowImages, List<WorkflowImage> usedImages)
        {
            // Removal is done in a second pass so the collection is not changed while it is being
            // enumerated.
            List<WorkflowImage> toRemove = new List<WorkflowImage>();
            foreach (var candidate in workflowImages)
            {
                // Contains uses Equals, so matching is by UniqueID. System images are kept even
                // when no layout uses them.
                if (!usedImages.Contains(candidate) && !candidate.IsSystemImage)
                {
                    toRemove.Add(candidate);
                }
            }
            toRemove.ForEach(unusedImage => workflowImages.Remove(unusedImage));
        }

        #region [Helper methods]
        //Helper methods:
        private static void CheckButtonProp(List<WorkflowImage> usedImages, ChildWindow window)
        {
            // The match is on the exact type, so subclasses of ButtonProperty are not found. Only
            // the first matching property is used, and its image counts only when ButtonType is 0.
            var buttonProp = window.Properties.FirstOrDefault(prop => prop.GetType() == typeof(ButtonProperty)) as ButtonProperty;
            if (buttonProp != null && buttonProp.StaticButtonDescription.ButtonType == 0)
            {
                CheckAddImage(usedImages, buttonProp.StaticButtonDescription.WF_Image);
            }
        }

        private static void CheckImageProp(List<WorkflowImage> usedImages, ChildWindow window)
        {
            var imageProp = window.Properties.FirstOrDefault(prop => prop.GetType() == typeof(ImageProperty)) as ImageProperty;
            if (imageProp != null)
            {
                CheckAddImage(usedImages, imageProp.WF_Image);
            }
        }

        private static void CheckAddImage(List<WorkflowImage> usedImages, WorkflowImage imageToCheck)
        {
            // Skipping images already listed, compared by UniqueID, keeps the list free of
            // duplicates when several windows share one image.
            if (!usedImages.Contains(imageToCheck))
            {
                usedImages.Add(imageToCheck);
            }
        }
        #endregion
    }

    /// <summary>
    /// A class to represent the named workflow images
    /// </summary>
    public class NamedWorkflowImages
    {
        /// <summary>
        /// The image for a default button 
        /// </summary>
        public WorkflowImage BUTTON_DEFAULT { get; protected set; }
        /// <summary>
        /// The image used on the left of a 41" button
        /// </summary>
        public WorkflowImage EMPTY_LEFT { get; protected set; }
        /// <summary>
        /// The image used on the right of a 41" button
        /// </summary>
        public WorkflowImage EMPTY_RIGHT { get; protected set; }
        /// <summary>
        /// The image used on the "READ ALL" button
        /// </summary>
        public WorkflowImage METER_READALL { get; protected set; }
        /// <summary>
        /// The image used on the "READ GAMUT" button
        /// </summary>
        public WorkflowImage METER_READGAMUT { get; protected set; }
        /// <summary>
        /// The image used on the "READ GRAYSCALE" button
        /// </summary>
        public WorkflowImage METER_READGRAYSCALE { get; protected set; }
        /// <summary>
        /// The image used on the "READ SPECTRUM" button
        /// </summary>
        public WorkflowImage METER_READSPECTRUM { get; protected set; }
        /// <summary>
        /// The image used on the "READ CONTINUOUS" button
        /// </summary>
        public WorkflowImage METER_READCONTINUOUS { get; protected set; }
        /// <summary>
        /// The image used on the "READ" button
        /// </summary>
        public WorkflowImage METER_READSINGLE { get; protected set; }
        /// <summary>
        /// The image used on the "READ GRAYSCALE" button
        /// </summary>
        public WorkflowImage METER_READSINGLEGRAYSCALE { get; protected set; }
        /// <summary>
        /// The image used on the "READ GAMUT" button
        /// </summary>
        public WorkflowImage METER_READSINGLEGAMUT { get; protected set; }
        /// <summary>
        /// The image used on the "READ SPECTRUM" button
        /// </summary>
        public WorkflowImage METER_READSINGLESPECTRUM { get; protected set; }
        /// <summary>
        /// The image used on the "STOP" button
        /// </summary>
        public WorkflowImage METER_STOP { get; protected set; }
        /// <summary>
        /// The image used on the "HELP" button
        /// </summary>
        public WorkflowImage HELP { get; protected set; }
        /// <summary>
        /// The image used on the "COMMIT" button
        /// </summary>
        public WorkflowImage DISPLAY_COMMIT { get; protected set; }
        /// <summary>
        /// The image used on the "AUTO-CAL" button
        /// </summary>
        public WorkflowImage DISPLAY_AUTOCAL { get; protected set; }
        /// <summary>
        /// The image used on the "NEXT" button
        /// </summary>
        public WorkflowImage WORKFLOW_NEXT { get; protected set; }
        /// <summary>
        /// The image used on the "BACK" button
        /// </summary>
        public WorkflowImage WORKFLOW_PREVIOUS { get; protected set; }
        /// <summary>
        /// The image used for the company logo
        /// </summary>
        public WorkflowImage COMPANY_LOGO { get; protected set; }
        /// <summary>
        /// The image used if an image cannot be loaded form a file
        /// </summary>
        public WorkflowImage MISSING_IMAGE { get; protected set; }
        /// <summary>
        /// The image used for an empty image spot.
        /// </summary>
        public WorkflowImage NO_IMAGE { get; protected set; }

        /// <summary>
        /// Return all of the current images in an array.
        /// </summary>
        /// <returns></returns>
        public WorkflowImage[] GetCurrentImages()
        {
            // Returns 21 entries, one per property, and any property never set shows up as a null
            // entry. DISPLAY_AUTOCAL comes before DISPLAY_COMMIT here, the reverse of their
            // declaration order.
            return new WorkflowImage[]
            {
                    BUTTON_DEFAULT,
                    EMPTY_LEFT,
                    EMPTY_RIGHT,
                    METER_READALL,
                    METER_READGAMUT,
                    METER_READGRAYSCALE,
                    METER_READSPECTRUM,
                    METER_READCONTINUOUS,
                    METER_READSINGLE,
                    METER_READSINGLEGRAYSCALE,
                    METER_READSINGLEGAMUT,
                    METER_READSINGLESPECTRUM,
                    METER_STOP,
                    HELP,
                    DISPLAY_AUTOCAL,
                    DISPLAY_COMMIT,
                    WORKFLOW_NEXT,
                    WORKFLOW_PREVIOUS,
                    COMPANY_LOGO,
                    MISSING_IMAGE,
                    NO_IMAGE
            };
        }
    }
}
