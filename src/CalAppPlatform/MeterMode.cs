using System;

namespace CalAppPlatform
{
    // A measuring mode a meter supports (its correction for a display technology).
    public class MeterMode
    {
        public int Value { get; set; }
        public string Key { get; set; }
        public string Name { get; set; }

        public override bool Equals(object obj)
        {
            MeterMode other = obj as MeterMode;
            return other != null && other.Value == Value && string.Equals(other.Key ?? "", Key ?? "");
        }

        public override int GetHashCode()
        {
            return Value ^ (Key ?? "").GetHashCode();
        }

        public override string ToString()
        {
            return Name ?? Key;
        }
    }
}
