/*
 * Holds the position, size, stacking order and lock state of a child window and saves them to or
 * restores them from a ChildWindowSaved record. Each of the four geometry setters first rounds its
 * value to the grid through SetToSnapIncrement when the app's SnapToGrid preference is on.
 * IsLocked combines a stored flag with the parent workflow's design-mode checkbox, and a handler
 * on that checkbox re-announces IsLocked whenever its effective state changes. Two z-index
 * properties share one field; only one of them asks the parent history to shift the other windows.
 * DisposeManaged removes the design-mode handler.
 */
using System;
using System.Linq;
using System.Windows;
using System.ComponentModel;

namespace CalMAN_Workflow
{
    public class BaseChildWindowProperties : PropertiesControlVM, ILockerProperty, IDisposable
    {
        #region Constants
        /// <summary>
        /// Serves as both the PropertyChanged name of IsLocked and the key of the saved lock
        /// property, so the notification and the persisted entry stay matched.
        /// </summary>
        private const string LOCKEDPROP = "IsLocked";
        #endregion

        #region Fields
        /// <summary>
        /// Kept so the handler attached in the constructor can be detached in DisposeManaged; stays
        /// null when the context has no parent workflow.
        /// </summary>
        private CheckBoxProperty designMode;
        private double _Left;
        private double _Top;
        private double _ChildWidth;
        private double _ChildHeight;
        private bool _IsLocked;
        private int _ZIndex;
        #endregion

        #region Properties
        public ChildWindowBaseVM ChartChildContext { get; private set; }
        #endregion

        #region Constructor
        public BaseChildWindowProperties(ChildWindowBaseVM currentContext)
        {
            ChartChildContext = currentContext;

            // Without a parent workflow there is nothing to subscribe to, and IsLocked then falls
            // back to the stored flag only.
            if (ChartChildContext.ParentWorkflow != null)
            {
                designMode = ChartChildContext.ParentWorkflow.DesignMode;
                designMode.PropertyChanged += DesignMode_PropertyChanged;
            }
        }
        #endregion

        #region Methods
        void DesignMode_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // IsLocked's getter reads DesignMode.EffectiveCheck, so a change there changes
            // IsLocked without its setter running; raising the notification here keeps bound views
            // current.
            if (e.PropertyName == "EffectiveCheck")
            {
                OnPropertyChanged(LOCKEDPROP);
            }
        }

        public override void RestoreData(ChildWindowSaved restoreData)
        {
            if (restoreData != null)
            {
                // The geometry assignments below run between PauseSnapToGrid and ResumeSnapToGrid
                // on the shared UI preferences.
                ChartChildContext.TheAppContext.CurrentAppSettings.UI_Preferences.PauseSnapToGrid();
                Left = restoreData.Left;
                Top = restoreData.Top;
                ChildWidth = restoreData.Width;
                ChildHeight = restoreData.Height;
                ChildZIndex = restoreData.ZIndex;

                ChildWindowSavedProperty prop = restoreData.Properties.FindNode(LOCKEDPROP);
                bool result;
                // A missing or unparsable lock entry leaves the current flag as it is; the value
                // written by SaveData is "True" or "False", which TryParse reads back.
                if (prop != null && bool.TryParse(prop.Value, out result))
                {
                    IsLocked = result;
                }

                ChartChildContext.TheAppContext.CurrentAppSettings.UI_Preferences.ResumeSnapToGrid();

            }
        }

        public override void SaveData(ChildWindowSaved saveData)
        {
            saveData.Left = Left;
            saveData.Top = Top;
            saveData.Width = ChildWidth;
            saveData.Height = ChildHeight;
            saveData.ZIndex = ChildZIndex;
            // This reads the IsLocked getter, so while the workflow's design mode is not effective
            // the value saved is "True" whatever the stored flag holds.
            saveData.Properties.Add(new ChildWindowSavedProperty(LOCKEDPROP, IsLocked.ToString()));
        }

        public double Left
        {
            get
            {
                return _Left;
            }
            set
            {
                // Rounding happens before the comparison, so a value that snaps to the current one
                // raises no notification.
                SetToSnapIncrement(ref value);
                if (_Left != value)
                {
                    _Left = value;
                    OnPropertyChanged("Left");
                }
            }
        }

        public double Top
        {
            get
            {
                return _Top;
            }
            set
            {
                SetToSnapIncrement(ref value);
                if (_Top != value)
                {
                    _Top = value;
                    OnPropertyChanged("Top");
                }
            }
        }

        public double ChildWidth
        {
            get
            {
                return _ChildWidth;
            }
            set
            {
                SetToSnapIncrement(ref value);
                if (_ChildWidth != value)
                {
                    _ChildWidth = value;
                    OnPropertyChanged("ChildWidth");
                }
            }
        }

        public double ChildHeight
        {
            get
            {
                return _ChildHeight;
            }
            set
            {
                SetToSnapIncrement(ref value);
                if (_ChildHeight != value)
                {
                    _ChildHeight = value;
                    OnPropertyChanged("ChildHeight");
                }
            }
        }

        public bool IsLocked
        {
            get
            {
                // Outside effective design mode every window reports locked; the stored _IsLocked
                // only matters while design mode is effective.
                if (ChartChildContext.ParentWorkflow != null && !ChartChildContext.ParentWorkflow.DesignMode.EffectiveCheck)
                {
                    return true;
                }
                else
                {
                    return _IsLocked;
                }
            }
            set
            {
                if (_IsLocked != value)
                {
                    _IsLocked = value;
                    OnPropertyChanged(LOCKEDPROP);
                }
            }
        }

        /// <summary>
        /// This property gets and sets the zindex property without shifting the other renders.
        /// </summary>
        public int ChildZIndex
        {
            get
            {
                return _ZIndex;
            }
            set
            {
                // RestoreData uses this property, so restoring a saved z-index does not reorder
                // the other windows.
                if (_ZIndex != value)
                {
                    _ZIndex = value;
                    OnPropertyChanged("ChildZIndex");
                    OnPropertyChanged("ChildZIndexTriggerShift");
                }
            }
        }

        /// <summary>
        /// This property gets and sets the zindex property and shifts the rest of the renders up from the previous z-index value.
        /// </summary>
        public int ChildZIndexTriggerShift
        {
            get
            {
                return _ZIndex;
            }
            set
            {
                if (_ZIndex != value)
                {
                    _ZIndex = value;
                    OnPropertyChanged("ChildZIndex");
                    OnPropertyChanged("ChildZIndexTriggerShift");
                    // Runs after the field is updated, so ShiftZindexes sees the window's new
                    // z-index.
                    ChartChildContext.ParentHistory.ShiftZindexes(ChartChildContext);
                }
            }
        }

        /// <summary>
        /// Rounds to the nearest multiple of SnapSize; with snap 10, 23 becomes 2.3, rounds to 2
        /// and gives 20, while 35 becomes 3.5, which Math.Round's default to-even rule turns into
        /// 4, giving 40.
        /// </summary>
        private void SetToSnapIncrement(ref double input)
        {
            if (ChartChildContext.TheAppContext.CurrentAppSettings.UI_Preferences.SnapToGrid == true)
            {
                int snap = ChartChildContext.TheAppContext.CurrentAppSettings.UI_Preferences.SnapSize;
                int parts = (int)Math.Round(input / (double)snap);
                input = (double)snap * (double)parts;
            }
        }
        #endregion

        #region IDisposable Members
        protected override void DisposeManaged()
        {
            // The base cleanup runs first, then the design-mode handler is removed so the checkbox
            // no longer calls into this object.
            base.DisposeManaged();

            if (designMode != null)
            {
                designMode.PropertyChanged -= DesignMode_PropertyChanged;
                designMode = null;
            }
        }
        #endregion
    }
}
