using CalAppPlatform;

namespace CalMAN_Workflow
{
    /// <summary>
    /// Data fields of a context's calibration options (targets, levels, formulas); without a bound context,
    /// the options of the application's current IO context.
    /// </summary>
    public class OptionsCalDataSource : GenericCalDataSource
    {
        private CalAppContext _AppContext;

        public OptionsCalDataSource(CalAppContext appContext)
        {
            _AppContext = appContext;
        }

        protected override object ResolveProvider(object provider)
        {
            return provider ?? _AppContext?.CurrentIOContext?.Options;
        }

        protected override void DisposeManaged()
        {
            _AppContext = null;
            base.DisposeManaged();
        }
    }
}
