using System;

namespace CalAppPlatform
{
    // Where the hardware layer reports its error and warning codes; the program's DllErrorHandler listens.
    public static class DllMessages
    {
        public static event EventHandler<DllErrorEventArgs> DllErrorEncountered;
        public static event EventHandler<DllErrorEventArgs> DllWarningEncountered;

        public static void ReportError(object sender, int errorValue, string errorString)
        {
            AppLogger.LogMessage(LoggingCategory.Error, string.Format("Error {0}: {1}", errorValue, errorString));
            DllErrorEncountered?.Invoke(sender, new DllErrorEventArgs(errorValue, errorString));
        }

        public static void ReportWarning(object sender, int errorValue, string errorString)
        {
            AppLogger.LogMessage(LoggingCategory.Warning, string.Format("Warning {0}: {1}", errorValue, errorString));
            DllWarningEncountered?.Invoke(sender, new DllErrorEventArgs(errorValue, errorString));
        }
    }
}
