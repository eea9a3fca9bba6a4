using System.Collections.Generic;
using System.Xml.Serialization;

namespace Cal.CalDB
{
    // The file of column namings (DB_Definitions.xml): the ones offered and the default one.
    [XmlRoot("DB_Definitions")]
    public class DB_Definitions
    {
        [XmlElement("Definition")]
        public List<DB_Definition> Definitions { get; set; } = new List<DB_Definition>();

        public DB_Definition DefaultDefinition { get; set; }
    }
}
