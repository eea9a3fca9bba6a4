/*
 * Child window for ANSI runs that exposes a uniformity data set and the grid's column and row
 * counts as bindable properties. The constructor binds all three to paths under the context's
 * ChildCalContext, so their values come from that context and are not set directly. The base
 * window gets a one-element ChartSubType array holding the default value, and RunType.ANSI as its
 * only run type.
 */
namespace CalMAN_Workflow
{
    using System.Media;
    using System.Xml.Schema;
    using Cal.CalIO;
    using CalAppPlatform;
    using CalBinding;

    public class ANSIWindow : ChildWindow
    {

        /// <summary>
        /// Registered on ANSIWindow, so it is a separate property from the same-named one that
        /// UniformityWindow registers.
        /// </summary>
        private static readonly SimpleDependencyProperty UniformityDataProperty = SimpleDependencyProperty.Register("UniformityData", typeof(UniformityDataSet), typeof(ANSIWindow));

        private static readonly SimpleDependencyProperty ColsProperty = SimpleDependencyProperty.Register("Cols",
            typeof(int), typeof(ANSIWindow));

        private static readonly SimpleDependencyProperty RowsProperty = SimpleDependencyProperty.Register("Rows",
            typeof(int), typeof(ANSIWindow));

        public ANSIWindow(ChildWindowBaseVM newContext, DataHistoryReportPageBase parent, ChildWindowSaved restoreData) : base(
            newContext, ChildWindowTypes.ANSI, parent, restoreData, new ChartSubType[1], new[] { RunType.ANSI })
        {
            // Each path is resolved against childWindowContext, which the base constructor
            // provides, so these bindings can only be set after base construction.
            SetBinding(UniformityDataProperty, new Binding("ChildCalContext.Data.UniformityData") { Source = childWindowContext });
            SetBinding(ColsProperty, new Binding("ChildCalContext.Options.UniformityColumns") { Source = childWindowContext });
            SetBinding(RowsProperty, new Binding("ChildCalContext.Options.UniformityRows") { Source = childWindowContext });
        }

        #region Properties

        public UniformityDataSet UniformityData
        {
            get { return (UniformityDataSet)GetValue(UniformityDataProperty); }
            set { SetValue(UniformityDataProperty, value); }
        }

        public int Cols
        {
            get
            {
                return (int)GetValue(ColsProperty);
            }
            set
            {
                SetValue(ColsProperty, value);
            }
        }
        public int Rows
        {
            get
            {
                return (int)GetValue(RowsProperty);
            }
            set
            {
                SetValue(RowsProperty, value);
            }
        }

        #endregion
    }
}
