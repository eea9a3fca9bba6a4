/*
 * Restores the named workflow images when mounted workflows are rebuilt from a stored bundle. Each
 * stored image record becomes a WorkflowImage in one of two ways: from the built-in default for
 * its type through UI_Provider, or from the record's own data. Every image made this way is also
 * written into the inherited property named after its type. A later image of the same type
 * therefore replaces an earlier one. InitializeImages then fills each property that is still null
 * with its default.
 */
using System;
using System.Linq;

namespace CalMAN_Workflow
{
    /// <summary>
    /// When restoring mounted workflows from a CalmanBundle, named images will not automatically load
    /// This class will load images when called for
    /// </summary>
    public class NamedWorkflowImagesWithLoader : NamedWorkflowImages
    {
        /// <summary>
        /// Returns the image for one stored record and records it in its named property as a side
        /// effect. Records flagged as resources are rebuilt from the current default for their
        /// type, so their stored data is not used here.
        /// </summary>
        public WorkflowImage CreateWorkflowImage(XML_WorkflowImage restoreImage)
        {
            WorkflowImageTypes typeOfImage;

            // Enum.Parse is case-sensitive and throws on a null or non-matching name, and any such
            // failure falls back to USER_DEFINED. For example, "HELP" parses to HELP, while "help"
            // or "Banner" becomes USER_DEFINED.
            try
            {
                typeOfImage = (WorkflowImageTypes)Enum.Parse(typeof(WorkflowImageTypes), restoreImage.ImageType);
            }
            catch
            {
                typeOfImage = WorkflowImageTypes.USER_DEFINED;
            }

            // A resource record whose type fell back to USER_DEFINED gets null, because
            // GetDefaultImage has no default for that type.
            if (restoreImage.ImageIsResource)
            {
                return GetDefaultImage(typeOfImage);
            }
            else
            {
                // For stored image data, the property it is written to follows the new image's own
                // ImageType.
                WorkflowImage workflowImage = new WorkflowImage(restoreImage);
                this.LoadImageToNamedVariable(workflowImage);
                return workflowImage;
            }
        }

        /// <summary>
        /// Returns null, and leaves every property unchanged, for USER_DEFINED or when the provider
        /// has no default for the type. Otherwise it registers the new image and returns it.
        /// </summary>
        public WorkflowImage GetDefaultImage(WorkflowImageTypes type)
        {
            string fileName;
            byte[] imgBytes;

            if (type == WorkflowImageTypes.USER_DEFINED) return null;

            // The out values are read only when the provider returns true.
            if(UI_Provider.GetDefaultImage(type, out imgBytes, out fileName))
            {
                // The enum member name becomes the image name, so a METER_STOP default is named
                // "METER_STOP".
                WorkflowImage workflowImage = new WorkflowImage(type, fileName, type.ToString(), imgBytes);
                this.LoadImageToNamedVariable(workflowImage);
                return workflowImage;
            }

            return null;
        }

        /// <summary>
        /// Fills only the properties that are still null, so images already restored from a bundle
        /// are kept. The return values are dropped because GetDefaultImage already assigns the
        /// property. A type with no provider default stays null, and calling this again touches
        /// only properties still null.
        /// </summary>
        public void InitializeImages()
        {
            if (this.BUTTON_DEFAULT == null) this.GetDefaultImage(WorkflowImageTypes.BUTTON_DEFAULT);
            if (this.EMPTY_LEFT == null) this.GetDefaultImage(WorkflowImageTypes.EMPTY_LEFT);
            if (this.EMPTY_RIGHT == null) this.GetDefaultImage(WorkflowImageTypes.EMPTY_RIGHT);
            if (this.METER_READALL == null) this.GetDefaultImage(WorkflowImageTypes.METER_READALL);
            if (this.METER_READGAMUT == null) this.GetDefaultImage(WorkflowImageTypes.METER_READGAMUT);
            if (this.METER_READGRAYSCALE == null) this.GetDefaultImage(WorkflowImageTypes.METER_READGRAYSCALE);
            if (this.METER_READSPECTRUM == null) this.GetDefaultImage(WorkflowImageTypes.METER_READSPECTRUM);
            if (this.METER_READCONTINUOUS == null) this.GetDefaultImage(WorkflowImageTypes.METER_READCONTINUOUS);
            if (this.METER_READSINGLE == null) this.GetDefaultImage(WorkflowImageTypes.METER_READSINGLE);
            if (this.METER_READSINGLEGRAYSCALE == null) this.GetDefaultImage(WorkflowImageTypes.METER_READSINGLEGRAYSCALE);
            if (this.METER_READSINGLEGAMUT == null) this.GetDefaultImage(WorkflowImageTypes.METER_READSINGLEGAMUT);
            if (this.METER_READSINGLESPECTRUM == null) this.GetDefaultImage(WorkflowImageTypes.METER_READSINGLESPECTRUM);
            if (this.METER_STOP == null) this.GetDefaultImage(WorkflowImageTypes.METER_STOP);
            if (this.HELP == null) this.GetDefaultImage(WorkflowImageTypes.HELP);
            if (this.DISPLAY_COMMIT == null) this.GetDefaultImage(WorkflowImageTypes.DISPLAY_COMMIT);
            if (this.DISPLAY_AUTOCAL == null) this.GetDefaultImage(WorkflowImageTypes.DISPLAY_AUTOCAL);
            if (this.WORKFLOW_NEXT == null) this.GetDefaultImage(WorkflowImageTypes.WORKFLOW_NEXT);
            if (this.WORKFLOW_PREVIOUS == null) this.GetDefaultImage(WorkflowImageTypes.WORKFLOW_PREVIOUS);
            if (this.COMPANY_LOGO == null) this.GetDefaultImage(WorkflowImageTypes.COMPANY_LOGO);
            if (this.MISSING_IMAGE == null) this.GetDefaultImage(WorkflowImageTypes.MISSING_IMAGE);
            if (this.NO_IMAGE == null) this.GetDefaultImage(WorkflowImageTypes.NO_IMAGE);
        }

        /// <summary>
        /// Stores an image in the inherited property whose name matches its type, replacing any
        /// earlier value. The case list covers every type that InitializeImages fills.
        /// </summary>
        private void LoadImageToNamedVariable(WorkflowImage newImage)
        {
            switch (newImage.ImageType)
            {
                case WorkflowImageTypes.BUTTON_DEFAULT:
                    BUTTON_DEFAULT = newImage;
                    break;
                case WorkflowImageTypes.EMPTY_LEFT:
                    EMPTY_LEFT = newImage;
                    break;
                case WorkflowImageTypes.EMPTY_RIGHT:
                    EMPTY_RIGHT = newImage;
                    break;
                case WorkflowImageTypes.METER_READALL:
                    METER_READALL = newImage;
                    break;
                case WorkflowImageTypes.METER_READGAMUT:
                    METER_READGAMUT = newImage;
                    break;
                case WorkflowImageTypes.METER_READSPECTRUM:
                    METER_READSPECTRUM = newImage;
                    break;
                case WorkflowImageTypes.METER_READGRAYSCALE:
                    METER_READGRAYSCALE = newImage;
                    break;
                case WorkflowImageTypes.METER_READCONTINUOUS:
                    METER_READCONTINUOUS = newImage;
                    break;
                case WorkflowImageTypes.METER_READSINGLE:
                    METER_READSINGLE = newImage;
                    break;
                case WorkflowImageTypes.METER_READSINGLEGRAYSCALE:
                    METER_READSINGLEGRAYSCALE = newImage;
                    break;
                case WorkflowImageTypes.METER_READSINGLEGAMUT:
                    METER_READSINGLEGAMUT = newImage;
                    break;
                case WorkflowImageTypes.METER_READSINGLESPECTRUM:
                    METER_READSINGLESPECTRUM = newImage;
                    break;
                case WorkflowImageTypes.METER_STOP:
                    METER_STOP = newImage;
                    break;
                case WorkflowImageTypes.HELP:
                    HELP = newImage;
                    break;
                case WorkflowImageTypes.DISPLAY_COMMIT:
                    DISPLAY_COMMIT = newImage;
                    break;
                case WorkflowImageTypes.DISPLAY_AUTOCAL:
                    DISPLAY_AUTOCAL = newImage;
                    break;
                case WorkflowImageTypes.WORKFLOW_NEXT:
                    WORKFLOW_NEXT = newImage;
                    break;
                case WorkflowImageTypes.WORKFLOW_PREVIOUS:
                    WORKFLOW_PREVIOUS = newImage;
                    break;
                case WorkflowImageTypes.COMPANY_LOGO:
                    COMPANY_LOGO = newImage;
                    break;
                case WorkflowImageTypes.MISSING_IMAGE:
                    MISSING_IMAGE = newImage;
                    break;
                case WorkflowImageTypes.NO_IMAGE:
                    NO_IMAGE = newImage;
                    break;
                // User-defined images have no named property, so they are kept only where the
                // caller holds the returned object.
                case WorkflowImageTypes.USER_DEFINED:
                    break;
                // Any value without a case ends up here. A new member of WorkflowImageTypes
                // therefore needs its own case, or storing an image of that type throws.
                default:
                    throw new Exception("We should never fall through here");
            }
        }
    }
}
