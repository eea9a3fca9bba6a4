using System;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;

namespace Cal.CalIO
{
    // Base of every device driver object (meter, pattern source, display): identity, property access by name.
    public abstract class HardwareDevice : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public string Name { get; protected set; }
        public string Manufacturer { get; protected set; }
        public string Model { get; protected set; }
        public string SerialNumber { get; protected set; }
        public string Firmware { get; protected set; }
        public ConnectionMethod Connection { get; protected set; }
        public abstract bool IsSimulated { get; }

        // Sets a public writable property of the device by name (case-insensitive), converting the text value.
        public virtual bool TrySetProperty(string name, string value)
        {
            return SetPropertyByName(this, name, value);
        }

        internal static bool SetPropertyByName(object target, string name, string value)
        {
            if (target == null || string.IsNullOrEmpty(name))
            {
                return false;
            }
            PropertyInfo prop = target.GetType().GetProperty(name.Trim(), BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
            if (prop == null || !prop.CanWrite || prop.GetSetMethod() == null)
            {
                return false;
            }
            try
            {
                Type t = Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType;
                object converted = t.IsEnum ? Enum.Parse(t, value, true) : Convert.ChangeType(value, t, CultureInfo.InvariantCulture);
                prop.SetValue(target, converted, null);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
