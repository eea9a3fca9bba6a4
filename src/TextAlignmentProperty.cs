/*
 * Keeps a text alignment value with change notification and stores it by enum name under
 * ALIGNMENT_KEY.
 */
namespace CalMAN_Workflow
{
    public class TextAlignmentProperty : PropertiesControlVM
    {
        const string ALIGNMENT_KEY = "ALIGNMENT_KEY";
        TextAlignment _TextAlignment;

        public TextAlignmentProperty() : base()
        {
        }

        public override void RestoreData(ChildWindowSaved restoreData)
        {
            // Null data, a missing key or an unparseable name all leave the current alignment
            // unchanged.
            if (restoreData == null)
            {
                return;
            }

            ChildWindowSavedProperty property;
            TextAlignment parsed;
            if (restoreData.Properties.TryFindNode(ALIGNMENT_KEY, out property))
            {
                if (CalAppPlatform.AppUtility.EnumTryParse(property.Value, out parsed))
                {
                    this.TextAlignment = parsed;
                }
            }
        }

        public override void SaveData(ChildWindowSaved saveData)
        {
            // Writes nothing when there is no target or no property collection.
            if (saveData == null)
            {
                return;
            }
            if (saveData.Properties == null)
            {
                return;
            }

            saveData.Properties.AddNode(ALIGNMENT_KEY, this.TextAlignment.ToString());
        }

        public TextAlignment TextAlignment
        {
            get
            {
                return _TextAlignment;
            }
            set
            {
                if (value != _TextAlignment)
                {
                    _TextAlignment = value;
                    OnPropertyChanged("TextAlignment");
                }
            }
        }
    }
}
