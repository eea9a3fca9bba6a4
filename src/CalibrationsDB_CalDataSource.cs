using System.Collections.Generic;
using Cal.CalDB;
using CalBinding;

namespace CalMAN_Workflow
{
    /// <summary>
    /// Data fields of a calibration-database record (company, calibrator, customer, location, workstation, display,
    /// calibration): its properties and its address lines, named "Kind_Property" and shown with the DB localizer's names.
    /// </summary>
    public class CalibrationsDB_CalDataSource : BaseCalDataSource
    {
        public static readonly SimpleDependencyProperty LocalizerProperty =
            SimpleDependencyProperty.Register("Localizer", typeof(IDB_Localizer), typeof(CalibrationsDB_CalDataSource), new PropertyChangedCallback(LocalizerChanged));

        public IDB_Localizer Localizer
        {
            get { return (IDB_Localizer)GetValue(LocalizerProperty); }
            set { SetValue(LocalizerProperty, value); }
        }

        private static void LocalizerChanged(SimpleDependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as CalibrationsDB_CalDataSource)?.RefreshPropertyNames();
        }

        /// <summary>
        /// The record kind that prefixes the field names.
        /// </summary>
        private static string RecordPrefix(object record)
        {
            if (record is IIdentity) return "Identity_";
            if (record is ICalibrator) return "Calibrator_";
            if (record is IClientLocation) return "Location_";
            if (record is IClient) return "Client_";
            if (record is IWorkstation) return "Workstation_";
            if (record is IDisplays) return "Display_";
            return "Calibration_";
        }

        protected override IList<KeyValuePair<string, string>> ListPropertyNames(object provider)
        {
            var names = new List<KeyValuePair<string, string>>();
            bool isSession = provider is TemporaryCalibration;
            AddReflectedFields(names, provider, RecordPrefix(provider), !isSession, DisplayName);
            return names;
        }

        private string DisplayName(string key)
        {
            string name = Localizer?.Localize(key, true);
            return string.IsNullOrEmpty(name) ? CalAppPlatform.Localizer.LOC(key) : name;
        }
    }
}
