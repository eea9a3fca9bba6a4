using CalAppPlatform;

namespace CalMAN_Workflow
{
    /// <summary>
    /// Data fields of the application preferences (UI options); without a bound context, the application settings' ones.
    /// </summary>
    public class CalUIPerfsDataSource : GenericCalDataSource
    {
        private CalAppContext _AppContext;

        public CalUIPerfsDataSource(CalAppContext appContext)
        {
            _AppContext = appContext;
        }

        protected override object ResolveProvider(object provider)
        {
            return provider ?? _AppContext?.CurrentAppSettings?.UI_Preferences?.UI_OptionsSource;
        }

        protected override void DisposeManaged()
        {
            _AppContext = null;
            base.DisposeManaged();
        }
    }
}
