using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Cal.CalDB
{
    // One naming of the record columns: database column name <-> the name shown (e.g. a customer's own terms).
    public class DB_Definition
    {
        [XmlAttribute] public string Name { get; set; }

        [XmlElement("Column")]
        public List<DB_ColumnName> Columns { get; set; } = new List<DB_ColumnName>();

        // The shown name of a column; the column name itself when this definition does not rename it.
        public string Localize(string columnName)
        {
            var column = Columns.FirstOrDefault(c => c.Column == columnName);
            return column?.Display ?? columnName;
        }

        // The column name behind a shown name; the text itself when no column has that name here.
        public string Delocalize(string displayName)
        {
            var column = Columns.FirstOrDefault(c => c.Display == displayName);
            return column?.Column ?? displayName;
        }
    }

    // A column and the name shown for it.
    public class DB_ColumnName
    {
        [XmlAttribute] public string Column { get; set; }
        [XmlAttribute] public string Display { get; set; }
    }
}
