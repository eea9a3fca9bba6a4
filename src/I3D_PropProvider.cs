/*
 * A change-notifying source of CIE configuration plus settable PropertyInfo handles that pick the
 * measured and target X, Y and Z values for a 3D view.
 */
namespace CalMAN_Workflow
{
    using Cal.CalIO;
    using System.ComponentModel;
    using System.Reflection;

    public interface I3D_PropProvider : INotifyPropertyChanged
    {
        Cal.CalIO.CIE_Type_Config CurrentCIEInfo { get; }

        PropertyInfo Target_X_Prop { get; set; }

        PropertyInfo Target_Y_Prop { get; set; }

        PropertyInfo Target_Z_Prop { get; set; }

        PropertyInfo X_Prop { get; set; }

        PropertyInfo Y_Prop { get; set; }

        PropertyInfo Z_Prop { get; set; }
    }
}
