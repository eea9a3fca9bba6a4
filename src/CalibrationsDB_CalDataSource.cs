using System;
using System.Collections.Generic;
using System.ComponentModel;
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

        // a record not made yet is of the type its bound property declares (the session's Display)
        protected override Type ProviderKind { get { return GetBoundType(CalDataSourceProviderProperty); } }

        /// <summary>
        /// The record kind that prefixes the field names.
        /// </summary>
        private static string RecordPrefix(Type kind)
        {
            if (typeof(IIdentity).IsAssignableFrom(kind)) return "Identity_";
            if (typeof(ICalibrator).IsAssignableFrom(kind)) return "Calibrator_";
            if (typeof(IClientLocation).IsAssignableFrom(kind)) return "Location_";
            if (typeof(IClient).IsAssignableFrom(kind)) return "Client_";
            if (typeof(IWorkstation).IsAssignableFrom(kind)) return "Workstation_";
            if (typeof(IDisplays).IsAssignableFrom(kind)) return "Display_";
            return "Calibration_";
        }

        protected override IList<KeyValuePair<string, string>> ListPropertyNames(object provider)
        {
            var names = new List<KeyValuePair<string, string>>();
            bool isSession = provider is TemporaryCalibration;
            // with no record (no display system yet), the fields a record of its kind has; named after the kind it is bound as
            // (a contact record is of every contact kind)
            Type boundKind = ProviderKind;
            Type kind = provider?.GetType() ?? boundKind;
            AddReflectedFields(names, provider, RecordPrefix(boundKind ?? kind), !isSession, DisplayName, kind);
            return names;
        }

        // a record's address is replaced whole (a client picked): its lines are listed again from the new one
        protected override void Provider_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IClient.Address)) RefreshPropertyNames(); else base.Provider_PropertyChanged(sender, e);
        }

        private string DisplayName(string key)
        {
            string name = Localizer?.Localize(key, true);
            return string.IsNullOrEmpty(name) ? CalAppPlatform.Localizer.LOC(key) : name;
        }
    }
}
