/*
 * Presents the application context as a hardware consumer by mirroring state owned elsewhere into
 * local dependency properties. The constructor binds the meter, source and display responses and
 * the HardwareInIO flag to the context manager's properties of the same names. It binds Options to
 * the current workflow's colorspace options. Each public property only wraps GetValue/SetValue, so
 * values reach this object through those bindings and nothing else in the class computes them.
 */
using System.Windows;
using Cal.CalIO;
using CalBinding;
using System.ComponentModel;
using CalAppPlatform;

namespace CalMAN_Workflow
{
    public class AppContextAsHardwareConsumer : SimpleDependencyObject, Cal.CalIO.IHardwareConsumer, INotifyPropertyChanged
    {
        private CalAppContext appContext;
        public AppContextAsHardwareConsumer(CalAppContext appContext)
        {
            this.appContext = appContext;
            // These bindings must be set up in the constructor, because until they exist every
            // wrapped property reads its registered default.
            this.SetBinding(AppContextAsHardwareConsumer.MeterResponseProperty, new Binding("MeterResponse") { Source = appContext.TheContextManager });
            this.SetBinding(AppContextAsHardwareConsumer.SourceResponseProperty, new Binding("SourceResponse") { Source = appContext.TheContextManager });
            this.SetBinding(AppContextAsHardwareConsumer.DisplayResponseProperty, new Binding("DisplayResponse") { Source = appContext.TheContextManager });
            this.SetBinding(AppContextAsHardwareConsumer.HardwareInIOProperty, new Binding("HardwareInIO") { Source = appContext.TheContextManager });

            // The path goes through CurrentWorkflow, so the value depends on that property on the
            // context as well as on ColorspaceOptions.
            this.SetBinding(AppContextAsHardwareConsumer.OptionsProperty, new Binding("CurrentWorkflow.ColorspaceOptions") { Source = appContext });
        }

        /// <summary>
        /// The registrations pass no callbacks. HardwareInIO passes false as its final argument
        /// where the others pass null, matching its non-nullable bool type.
        /// </summary>
        public static readonly SimpleDependencyProperty MeterResponseProperty =
            SimpleDependencyProperty.Register("MeterResponse", typeof(MeterHardwareResponse),
                typeof(AppContextAsHardwareConsumer), null, null, null);

        public static readonly SimpleDependencyProperty SourceResponseProperty =
            SimpleDependencyProperty.Register("SourceResponse", typeof(SourceHardwareResponse),
                typeof(AppContextAsHardwareConsumer), null, null, null);

        public static readonly SimpleDependencyProperty DisplayResponseProperty =
            SimpleDependencyProperty.Register("DisplayResponse", typeof(DisplayHardwareResponse),
                typeof(AppContextAsHardwareConsumer), null, null, null);

        public static readonly SimpleDependencyProperty HardwareInIOProperty =
            SimpleDependencyProperty.Register("HardwareInIO", typeof(bool),
                typeof(AppContextAsHardwareConsumer), null, null, false);

        public static readonly SimpleDependencyProperty OptionsProperty =
SimpleDependencyProperty.Register("Options", typeof(MeterHardwareResponse),
    typeof(AppContextAsHardwareConsumer), null, null, null);

        /// <summary>
        /// Each getter casts the stored value. A reference-typed property reads null until its
        /// binding supplies something.
        /// </summary>
        public MeterHardwareResponse MeterResponse { get { return (MeterHardwareResponse)this.GetValue(MeterResponseProperty); } set { this.SetValue(MeterResponseProperty, value); } }
        public SourceHardwareResponse SourceResponse { get { return (SourceHardwareResponse)this.GetValue(SourceResponseProperty); } set { this.SetValue(SourceResponseProperty, value); } }
        public DisplayHardwareResponse DisplayResponse { get { return (DisplayHardwareResponse)this.GetValue(DisplayResponseProperty); } set { this.SetValue(DisplayResponseProperty, value); } }

        public IOptions Options { get { return (IOptions)this.GetValue(OptionsProperty); } set { this.SetValue(OptionsProperty, value); } }
        /// <summary>
        /// The cast to bool depends on the false passed at registration, because unboxing a null
        /// value would throw.
        /// </summary>
        public bool HardwareInIO { get { return (bool)this.GetValue(HardwareInIOProperty); } set { this.SetValue(HardwareInIOProperty, value); } }
    }
}
