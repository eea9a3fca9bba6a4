/*
 * Holds a text value and an optional identifier for a localized string, and saves both in
 * ChildWindowSaved. On restore, stored literal text takes priority. The identifier is used to look
 * the text up through the owning child window's workflow only when no literal text was stored.
 */
using System;

namespace CalMAN_Workflow
{
    public class TextContentProperty : PropertiesControlVM
    {
        public const string CONTENT_KEY = "TextContent";
        public const string CONTENT_KEY_ID = "TextContentID";
        /// <summary>
        /// Owning child window; RestoreData uses its workflow and IsInReport flag to resolve
        /// localized text.
        /// </summary>
        ChildWindow src;

        public string ContentName { get; private set; }

        string _TextContent;
        string _TextContentID;

        public TextContentProperty(ChildWindow src, string contentName)
            : base()
        {
            this.src = src;
            ContentName = contentName;
        }

        public override void RestoreData(ChildWindowSaved restoreData)
        {
            if (restoreData != null)
            {
                ChildWindowSavedProperty property;
                if (restoreData.Properties.TryFindNode(CONTENT_KEY, out property))
                {
                    this.TextContent = property.Value;
                }
                // The literal text is read first, so non-empty stored text is kept and the lookup
                // is skipped. For example, an ID saved with empty text calls
                // GetLocalizedString(ID, IsInReport).
                if (restoreData.Properties.TryFindNode(CONTENT_KEY_ID, out property))
                {
                    this.TextContentID = property?.Value;
                    if (!string.IsNullOrEmpty(this.TextContentID) && string.IsNullOrEmpty(this.TextContent))
                    {
                        // Without a containing workflow, the text stays empty.
                        if (this.src.ContainingWorkflow != null)
                        {
                            this.TextContent = this.src.ContainingWorkflow.GetLocalizedString(this.TextContentID, this.src.IsInReport);
                        }
                    }
                }
            }
        }

        public override void SaveData(ChildWindowSaved saveData)
        {
            // Every save is stamped as version 1.
            saveData.Version = 1;
            // The ID is written only when it is set; the text is always written.
            if (!string.IsNullOrEmpty(TextContentID))
            {
                saveData.Properties.Add(new ChildWindowSavedProperty(CONTENT_KEY_ID, this.TextContentID));
            }
            saveData.Properties.Add(new ChildWindowSavedProperty(CONTENT_KEY, this.TextContent));
        }

        public string TextContent
        {
            get
            {
                return _TextContent;
            }
            set
            {
                if (_TextContent != value)
                {
                    _TextContent = value;
                    // CONTENT_KEY and CONTENT_KEY_ID equal the property names, so these
                    // notifications reach bindings on TextContent and TextContentID.
                    OnPropertyChanged(CONTENT_KEY);
                }
            }
        }

        public string TextContentID
        {
            get
            {
                return _TextContentID;
            }
            set
            {
                if (_TextContentID != value)
                {
                    _TextContentID = value;
                    OnPropertyChanged(CONTENT_KEY_ID);
                }
            }
        }
    }
}
