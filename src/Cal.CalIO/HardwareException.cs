using System;
using CalAppPlatform;

namespace Cal.CalIO
{
    // A device fault with the error code the IO layer reports it under (DllMessages.ReportError).
    public class HardwareException : Exception
    {
        public HardwareException(Errors error, string message)
            : base(message)
        {
            Error = error;
        }

        public Errors Error { get; private set; }
    }
}
