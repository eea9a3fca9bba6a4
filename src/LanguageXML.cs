using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace CalMAN_Workflow
{
    /// <summary>
    /// The string table of an internationalized workflow: localizable texts (titles, button texts, formats...) by ID.
    /// Written to and read from an XML file (WORKFLOW.EXPORT_LOCALIZATION).
    /// </summary>
    [XmlRoot("Language")]
    public class LanguageXML
    {
        [XmlAttribute()]
        public string Culture;

        [XmlIgnore]
        public Dictionary<string, LanguageResource> ResourceDict { get; private set; }

        [XmlArray(ElementName = "Resources")]
        [XmlArrayItem(ElementName = "Resource")]
        public LanguageResource[] Resources
        {
            get { return ResourceDict.Values.OrderBy(r => r.ID).ToArray(); }
            set
            {
                ResourceDict.Clear();
                if (value != null)
                {
                    foreach (LanguageResource res in value)
                    {
                        if (!string.IsNullOrEmpty(res.ID))
                        {
                            ResourceDict[res.ID] = res;
                        }
                    }
                }
            }
        }

        public LanguageXML()
        {
            ResourceDict = new Dictionary<string, LanguageResource>();
        }

        /// <summary>
        /// Adds the text under the ID, or replaces the text already there.
        /// </summary>
        public void SetString(string id, string value)
        {
            LanguageResource res;
            if (ResourceDict.TryGetValue(id, out res))
            {
                res.Value = value;
            }
            else
            {
                ResourceDict[id] = new LanguageResource() { ID = id, Value = value };
            }
        }

        public static LanguageXML Load(string path)
        {
            using (StreamReader reader = new StreamReader(path))
            {
                return (LanguageXML)new XmlSerializer(typeof(LanguageXML)).Deserialize(reader);
            }
        }
    }

    /// <summary>
    /// One localizable text of a LanguageXML.
    /// </summary>
    public class LanguageResource
    {
        [XmlAttribute()]
        public string ID;

        [XmlText]
        public string Value;
    }
}
