using CalBinding;

namespace CalMAN_Workflow
{
    /// <summary>
    /// Tool tips of a child window: the standard one and, when ShowDisabledToolTip is set, the one shown while the
    /// window's enable condition (bound to UseStandardToolTip) is false.
    /// </summary>
    public class ToolTipProperty : PropertiesControlVM
    {
        const string STANDARD_TOOLTIP_KEY = "BUTTON_TOOL_TIP";
        const string DISABLED_TOOLTIP_KEY = "DisabledToolTip";

        public static readonly SimpleDependencyProperty UseStandardToolTipProperty =
            SimpleDependencyProperty.Register("UseStandardToolTip", typeof(bool), typeof(ToolTipProperty),
            new PropertyChangedCallback(ToolTipChanged), null, true);

        private readonly ChildWindow _Window;
        private string _StandardToolTip;
        private string _DisabledToolTip;
        private bool _ShowDisabledToolTip;

        public ToolTipProperty(ChildWindow window)
        {
            _Window = window;
        }

        private static void ToolTipChanged(SimpleDependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ToolTipProperty)?.OnPropertyChanged("ActiveToolTip");
        }

        public bool UseStandardToolTip
        {
            get { return (bool)GetValue(UseStandardToolTipProperty); }
            set { SetValue(UseStandardToolTipProperty, value); }
        }

        /// <summary>
        /// Whether the window offers a tool tip of its own for its disabled state.
        /// </summary>
        public bool ShowDisabledToolTip
        {
            get { return _ShowDisabledToolTip; }
            set { SetField(ref _ShowDisabledToolTip, value, "ShowDisabledToolTip"); }
        }

        public string StandardToolTip
        {
            get { return _StandardToolTip; }
            set { SetField(ref _StandardToolTip, value, "StandardToolTip"); }
        }

        public string DisabledToolTip
        {
            get { return _DisabledToolTip; }
            set { SetField(ref _DisabledToolTip, value, "DisabledToolTip"); }
        }

        /// <summary>
        /// The tool tip in effect now.
        /// </summary>
        public string ActiveToolTip
        {
            get { return (UseStandardToolTip || !ShowDisabledToolTip) ? StandardToolTip : DisabledToolTip; }
        }

        private void SetField<T>(ref T field, T value, string name)
        {
            if (!Equals(field, value))
            {
                field = value;
                OnPropertyChanged(name);
                OnPropertyChanged("ActiveToolTip");
            }
        }

        public override void RestoreData(ChildWindowSaved restoreData)
        {
            if (restoreData == null)
            {
                return;
            }
            ChildWindowSavedProperty prop;
            if (restoreData.Properties.TryFindNode(STANDARD_TOOLTIP_KEY, out prop))
            {
                StandardToolTip = prop.Value;
            }
            if (restoreData.Properties.TryFindNode(DISABLED_TOOLTIP_KEY, out prop))
            {
                DisabledToolTip = prop.Value;
            }
        }

        public override void SaveData(ChildWindowSaved saveData)
        {
            if (!string.IsNullOrEmpty(StandardToolTip))
            {
                saveData.Properties.Add(new ChildWindowSavedProperty(STANDARD_TOOLTIP_KEY, StandardToolTip));
            }
            if (!string.IsNullOrEmpty(DisabledToolTip))
            {
                saveData.Properties.Add(new ChildWindowSavedProperty(DISABLED_TOOLTIP_KEY, DisabledToolTip));
            }
        }
    }
}
