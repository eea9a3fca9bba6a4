using System;

namespace CalAppPlatform
{
    // An error or warning code reported by the hardware layer, with its text.
    public class DllErrorEventArgs : EventArgs
    {
        public DllErrorEventArgs(int errorValue, string errorString)
        {
            ErrorValue = errorValue;
            ErrorString = errorString ?? string.Empty;
        }

        public int ErrorValue { get; private set; }
        public string ErrorString { get; private set; }
    }

    public delegate void VoidDelegate();
}
