using System;
using System.ComponentModel;

namespace CalMAN_Workflow
{
    /// <summary>
    /// Generic data source for providers whose values change without naming the changed field (dates and times):
    /// every change of the provider re-reads the value. A plain DateTime provider is served through a DateTimeSource.
    /// </summary>
    public class GenericNoisyCalDataSource : GenericCalDataSource
    {
        private DateTimeSource _DateSource;

        protected override object ResolveProvider(object provider)
        {
            if (provider is DateTime time)
            {
                if (_DateSource == null || _DateSource.Time != time)
                {
                    _DateSource = new DateTimeSource(time);
                }
                return _DateSource;
            }
            return provider;
        }

        protected override void Provider_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "PropertyNames")
            {
                RefreshPropertyNames();
            }
            else
            {
                UpdatePropertyValue();
            }
        }
    }
}
