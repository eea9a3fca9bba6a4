/*
 * Keeps a chart title and an optional resource ID for it as a bindable property, raising change
 * notifications when either changes. SaveData writes the ID only when one is set and always writes
 * the plain title. RestoreData reads both back and uses the language resource text only when no
 * plain title was found.
 */
using Cal.CalIO;
using static CalMAN_Workflow.ChildWindowSavedProperty;
using static CalMAN_Workflow.ExtensionMethods;

namespace CalMAN_Workflow
{
    public class TitleProperty : PropertiesControlVM
    {

        public const string TitleProp_Key = "ChartTitle";
        public const string TitleProp_ID = "ChartTitleID";

        private LanguageXML _lxml;
        public TitleProperty(LanguageXML lxml)
        {
            _lxml = lxml;
            DisplayOrder = 0;
        }

        public override void RestoreData(ChildWindowSaved restoreData)
        {
            if (restoreData != null)
            {
                ChildWindowSavedProperty prop;
                // The plain title is read before the ID, so a saved title takes precedence over
                // the resource lookup below.
                if (restoreData.Properties.TryFindNode(TitleProp_Key, out prop))
                {
                    Title = prop.Value;
                }
                if (restoreData.Properties.TryFindNode(TitleProp_ID, out prop))
                {
                    TitleID = prop?.Value;
                    // Example: a saved ID with an empty saved title makes Title the resource text
                    // for that ID.
                    if (!string.IsNullOrEmpty(TitleID) && string.IsNullOrEmpty(Title))
                    {
                        Title = _lxml.ResourceDict[TitleID].Value;
                    }
                }
            }
        }

        public override void SaveData(ChildWindowSaved saveData)
        {
            if (!string.IsNullOrEmpty(TitleID))
            {
                saveData.Properties.Add(new ChildWindowSavedProperty(TitleProp_ID, TitleID));
            }
            //  Always save plain text so we don't have to worry about not having resource values
            saveData.Properties.Add(new ChildWindowSavedProperty(TitleProp_Key, Title));
        }

        string _TitleID;
        public string TitleID
        {
            get { return _TitleID; }
            set
            {
                // Comparing first means setting the same value raises no change notification.
                if (_TitleID != value)
                {
                    _TitleID = value;
                    OnPropertyChanged();
                }
            }
        }

        string _Title;
        public string Title
        {
            get { return _Title; }
            set
            {
                if (_Title != value)
                {
                    _Title = value;
                    OnPropertyChanged();
                }
            }
        }

        public override string ToString()
        {
            // Returns the plain title, which is null if none was set or restored.
            return Title;
        }
    }
}
