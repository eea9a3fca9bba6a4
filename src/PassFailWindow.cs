using System.ComponentModel;
using Cal.CalIO;
using CalAppPlatform;

namespace CalMAN_Workflow
{
    /// <summary>
    /// Shows whether a pass/fail statement (fields compared with a margin, joined with AND/OR) holds now.
    /// </summary>
    public class PassFailWindow : ChildWindow
    {
        private ILogicComponent _Statement;

        public GenericBoolLogicProperty PassFailLogic { get; private set; }

        public PassFailWindow(ChildWindowBaseVM newContext, DataHistoryReportPageBase parent, ChildWindowSaved restoreData)
            : base(newContext, ChildWindowTypes.PASS_FAIL_LOGIC, parent, restoreData, new ChartSubType[] { ChartSubType.UnknownChart }, new RunType[] { (RunType)11 })
        {
            PassFailLogic = new GenericBoolLogicProperty(newContext, restoreData, Localizer.LOC("PASS_FAIL_CONDITION"));
            PassFailLogic.PropertyChanged += PassFailLogic_PropertyChanged;
            _Properties.Add(PassFailLogic);
            HookStatement();
        }

        /// <summary>
        /// True when the statement holds.
        /// </summary>
        public bool IsPass
        {
            get { return _Statement != null && _Statement.IsTrue; }
        }

        public string Statement
        {
            get { return _Statement?.ToString(); }
        }

        private void HookStatement()
        {
            if (_Statement != null)
            {
                _Statement.PropertyChanged -= Statement_PropertyChanged;
            }
            _Statement = PassFailLogic.Statement;
            if (_Statement != null)
            {
                _Statement.PropertyChanged += Statement_PropertyChanged;
            }
            OnPropertyChanged(nameof(IsPass));
            OnPropertyChanged(nameof(Statement));
        }

        private void PassFailLogic_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Statement")
            {
                HookStatement();
            }
        }

        private void Statement_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsTrue")
            {
                OnPropertyChanged(nameof(IsPass));
            }
        }

        protected override void DisposeManaged()
        {
            PassFailLogic.PropertyChanged -= PassFailLogic_PropertyChanged;
            if (_Statement != null)
            {
                _Statement.PropertyChanged -= Statement_PropertyChanged;
                _Statement = null;
            }
            base.DisposeManaged();
        }
    }
}
