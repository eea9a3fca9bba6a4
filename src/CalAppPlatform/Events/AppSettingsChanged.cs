namespace CalAppPlatform.Events
{
    // Message published through EventAggregator when an application setting changes.
    public class AppSettingsChanged
    {
        public string SettingName { get; set; }
        public object NewValue { get; set; }
    }
}
