using System;
using System.Collections.Generic;
using System.Reflection;

namespace Cal.CalIO
{
    // Options that can hand out child options (a workflow's, a layout's); a child follows its parent until it sets a value.
    public interface IOptionParent : IOptionsForIO, IDisposable
    {
        string Name { get; }
        IOptionParent GetChildOptions(string name, IEnumerable<PropertyInfo> settableOptions, IEnumerable<PropertyInfo> isolateLevelsOptions);
        XML_Options_Data GetSerializedData();
        void RestoreSerializedData(XML_Options_Data data);
    }
}
