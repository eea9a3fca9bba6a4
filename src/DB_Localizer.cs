/*
 * Translates column names through a selectable set of definitions, falling back to a default
 * definition when the selected one leaves a name unchanged. Definitions come either from
 * deserialized XML or, with the parameterless constructor, from a single entry named by the
 * localized DEFAULT text. Changing the selection raises SelectedDefinitionChanged and
 * PropertyChanged, then writes the chosen name into the preferences object so the same definition
 * can be picked again on the next load.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Xml;
using Cal.CalDB;
using Cal.CalIO;
using CalAppPlatform;

namespace CalMAN_Workflow
{
    public class DB_Localizer : INotifyPropertyChanged, IDB_Localizer
    {
        public List<DB_Definition> AvailableDefinitions { get; private set; }
        public event EventHandler SelectedDefinitionChanged;

        private ConfigurationManager configManager;

        /// <summary>
        /// Builds a one-entry list; the preferences object is null here, so selecting that entry
        /// saves nothing.
        /// </summary>
        public DB_Localizer()
        {
            AvailableDefinitions = new List<DB_Definition>();
            AvailableDefinitions.Add(new DB_Definition { Name = Localizer.LOC("DEFAULT") });
            SelectedDefinition = AvailableDefinitions[0];

            defaultDefinition = new DB_Definition();
        }

        private string filePath;
        private Preferences selectedDB_StorageLoc;
        public DB_Localizer(string path, ConfigurationManager configManager, Preferences selectedDBStorage)
        {
            selectedDB_StorageLoc = selectedDBStorage;
            filePath = path;
            this.configManager = configManager;

            // The XML text for path is parsed with DTD processing prohibited and no resolver, so
            // DTDs and external entities are not followed.
            var theSer = new System.Xml.Serialization.XmlSerializer(typeof(DB_Definitions));
            var reader = new StringReader(CalXML_Writer.GetXmlString(path));
            var xmlReader = XmlReader.Create(reader, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null });
            var tempDefinitions = (DB_Definitions)theSer.Deserialize(xmlReader);

            AvailableDefinitions = tempDefinitions.Definitions;
            if (tempDefinitions.DefaultDefinition == null)
            {
                defaultDefinition = new DB_Definition();
            }
            else
            {
                defaultDefinition = tempDefinitions.DefaultDefinition;
            }

            // Picks the definition whose name matches the saved preference, otherwise the first
            // one; with an empty list the selection stays null.
            var firstDefinition = AvailableDefinitions.FirstOrDefault(def => def.Name == selectedDB_StorageLoc.SelectedDB_Definition);
            if (firstDefinition != null)
            {
                SelectedDefinition = firstDefinition;
            }
            else if (AvailableDefinitions.Count > 0)
            {
                SelectedDefinition = AvailableDefinitions[0];
            }
        }

        private DB_Definition _SelectedDefinition;
        public DB_Definition SelectedDefinition
        {
            get => _SelectedDefinition;
            set
            {
                // Ignores null, the current value and anything not in AvailableDefinitions, so
                // events fire and preferences are written only on a real change.
                if (value != null
                    && _SelectedDefinition != value
                    && AvailableDefinitions.Contains(value))
                {
                    _SelectedDefinition = value;
                    OnSelectedDefinitionChanged();
                    OnPropertyChanged(nameof(SelectedDefinition));
                    SaveCurrentDefinition();
                }
            }
        }

        public string Localize(string columnName)
        {
            return Localize(columnName, false);
        }

        /// <summary>
        /// A name that comes back unchanged counts as unknown: the selected definition is tried
        /// first, then the default. For example, if neither maps "Lum", the result is "Lum", or ""
        /// when returnEmptyOnUnknown is true.
        /// </summary>
        public string Localize(string columnName, bool returnEmptyOnUnknown)
        {
            var localizedString = SelectedDefinition.Localize(columnName);
            if (localizedString == columnName)
            {
                localizedString = defaultDefinition.Localize(columnName);
            }
            if (localizedString == columnName && returnEmptyOnUnknown)
            {
                return "";
            }
            return localizedString;
        }

        /// <summary>
        /// Reverse lookup with the same selected-then-default fallback, but an unknown name is
        /// always returned unchanged.
        /// </summary>
        public string Delocalize(string columnName)
        {
            var localizedString = SelectedDefinition.Delocalize(columnName);
            if (localizedString == columnName)
            {
                localizedString = defaultDefinition.Delocalize(columnName);
            }
            return localizedString;
        }

        private void SaveCurrentDefinition()
        {
            if (selectedDB_StorageLoc != null)
            {
                selectedDB_StorageLoc.SelectedDB_Definition = SelectedDefinition.Name;

            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private DB_Definition defaultDefinition;

        void OnSelectedDefinitionChanged()
        {
            SelectedDefinitionChanged?.Invoke(this, new EventArgs());
        }
    }
}
