using System.ComponentModel;

namespace CalMAN_Workflow
{
    /// <summary>
    /// The value of one data field as a data field window shows it (and, unless read only, edits it).
    /// </summary>
    public interface IFieldValue : INotifyPropertyChanged
    {
        string ValueAsString { get; set; }
        string FieldToolTip { get; set; }
        bool IsReadOnly { get; }
    }
}
