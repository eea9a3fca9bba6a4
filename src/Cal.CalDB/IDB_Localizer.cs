using System;
using System.Collections.Generic;

namespace Cal.CalDB
{
    // Gives record columns the names of the selected DB_Definition.
    public interface IDB_Localizer
    {
        List<DB_Definition> AvailableDefinitions { get; }
        DB_Definition SelectedDefinition { get; set; }
        event EventHandler SelectedDefinitionChanged;
        string Localize(string columnName);
        string Localize(string columnName, bool returnEmptyOnUnknown);
        string Delocalize(string columnName);
    }
}
