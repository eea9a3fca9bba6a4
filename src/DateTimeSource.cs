using System;
using System.Globalization;

namespace CalMAN_Workflow
{
    /// <summary>
    /// Date/time data fields of a moment (a workflow's opening, a report's time) and of now: date, time, parts,
    /// and "Custom Date" written with the custom format saved by the data field or action that asked for it.
    /// </summary>
    public class DateTimeSource : ICalDataSourceProvider
    {
        public const string CUSTOM_DATE = "Custom Date";
        const string DEFAULT_CUSTOM_FORMAT = "yyyy-MM-dd HH:mm";

        /// <summary>
        /// Format of "Custom Date" (set by data fields and actions before they read it).
        /// </summary>
        public static string _CutomSavedFormat;

        /// <summary>
        /// Set while a workflow restores or an action reads a field, so the saved custom format is used as it is.
        /// </summary>
        public static bool _IsWorkFlowLoad;

        private static readonly string[] Names =
        {
            "Date", "Time", "DateTime", "LongDate", "ShortDate", "ISO_Date", "Year", "Month", "MonthName", "Day", "DayOfWeek",
            "Hour", "Minute", "Second", "CurrentDate", "CurrentTime", "CurrentDateTime", CUSTOM_DATE
        };

        public DateTimeSource(DateTime time)
        {
            Time = time;
        }

        public DateTime Time { get; private set; }

        public string[] PropertyNames
        {
            get { return (string[])Names.Clone(); }
        }

        public IFieldValue GetPropertyValue(string propertyName)
        {
            DateTime now = DateTime.Now;
            switch (propertyName)
            {
                case "Date": return Format(Time, "{0:d}");
                case "Time": return Format(Time, "{0:T}");
                case "DateTime": return Format(Time, "{0:G}");
                case "LongDate": return Format(Time, "{0:D}");
                case "ShortDate": return Format(Time, "{0:d}");
                case "ISO_Date": return new StringFieldValue(Time.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture), null, null);
                case "Year": return Format(Time.Year, null);
                case "Month": return Format(Time.Month, null);
                case "MonthName": return Format(Time, "{0:MMMM}");
                case "Day": return Format(Time.Day, null);
                case "DayOfWeek": return Format(Time, "{0:dddd}");
                case "Hour": return Format(Time.Hour, null);
                case "Minute": return Format(Time.Minute, null);
                case "Second": return Format(Time.Second, null);
                case "CurrentDate": return Format(now, "{0:d}");
                case "CurrentTime": return Format(now, "{0:T}");
                case "CurrentDateTime": return Format(now, "{0:G}");
                case CUSTOM_DATE:
                    string format = string.IsNullOrEmpty(_CutomSavedFormat) ? DEFAULT_CUSTOM_FORMAT : _CutomSavedFormat;
                    return Format(Time, "{0:" + format + "}");
                default:
                    return new StringFieldValue(CalAppPlatform.Localizer.LOC("ERR"), null, string.Format(CalAppPlatform.Localizer.LOC("FIELD_NOT_FOUND"), propertyName));
            }
        }

        private static IFieldValue Format(object value, string format)
        {
            return new StringFieldValue(value, format, null);
        }
    }
}
