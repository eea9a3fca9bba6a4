using System;
using System.Collections.Generic;
using System.ComponentModel;
using CalBinding;

namespace CalMAN_Workflow
{
    /// <summary>
    /// A logic statement joining two statements with AND or OR; either side can itself be a comparison, a pass/fail
    /// field evaluator or a constant.
    /// </summary>
    public class LogicComparision : SimpleDependencyObject, ILogicComponent
    {
        public static readonly string LogicComparisionKey = "LogicComparision";
        private static readonly string Operator_Key = "LogicComparision_Operator";
        private static readonly string Left_Key = "LogicComparision_Left";
        private static readonly string Right_Key = "LogicComparision_Right";

        private readonly ChildWindowBaseVM _DataContext;
        private ILogicComponent _LeftObj;
        private ILogicComponent _RightObj;
        private LogicalOperators _Operator;
        private bool _IsTrue;

        public LogicComparision(ChildWindowBaseVM dataContext)
        {
            _DataContext = dataContext;
            LeftObj = new DefaultLogic();
            RightObj = new DefaultLogic();
        }

        public LogicComparision(ChildWindowBaseVM dataContext, ILogicComponent left, LogicalOperators op, ILogicComponent right)
            : this(dataContext)
        {
            Operator = op;
            LeftObj = left;
            RightObj = right;
        }

        public ILogicComponent LeftObj
        {
            get { return _LeftObj; }
            set { SetSide(ref _LeftObj, value, nameof(LeftObj)); }
        }

        public ILogicComponent RightObj
        {
            get { return _RightObj; }
            set { SetSide(ref _RightObj, value, nameof(RightObj)); }
        }

        public LogicalOperators Operator
        {
            get { return _Operator; }
            set
            {
                if (_Operator != value)
                {
                    _Operator = value;
                    OnPropertyChanged(nameof(Operator));
                    ReEval();
                }
            }
        }

        private void SetSide(ref ILogicComponent side, ILogicComponent value, string name)
        {
            if (side == value) return;
            if (side != null)
            {
                side.PropertyChanged -= Side_PropertyChanged;
            }
            side = value ?? new DefaultLogic();
            side.PropertyChanged += Side_PropertyChanged;
            OnPropertyChanged(name);
            ReEval();
        }

        private void Side_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IsTrue))
            {
                ReEval();
            }
        }

        public bool IsTrue
        {
            get { return _IsTrue; }
            private set
            {
                if (_IsTrue != value)
                {
                    _IsTrue = value;
                    OnPropertyChanged(nameof(IsTrue));
                }
            }
        }

        public bool IsDefault
        {
            get { return _LeftObj.IsDefault && _RightObj.IsDefault; }
        }

        public void ReEval()
        {
            if (_LeftObj == null || _RightObj == null) return;
            IsTrue = Operator == LogicalOperators.And ? _LeftObj.IsTrue && _RightObj.IsTrue : _LeftObj.IsTrue || _RightObj.IsTrue;
        }

        public void Restore(ChildWindowSaved savedData)
        {
            if (savedData == null) return;
            ChildWindowSavedProperty node;
            LogicalOperators op;
            if (savedData.Properties.TryFindNode(Operator_Key, out node) && Enum.TryParse(node.Value, out op))
            {
                Operator = op;
            }
            if (savedData.Properties.TryFindNode(Left_Key, out node) && node.NestedProperties.Count > 0)
            {
                LeftObj = LogicHelper.BuildLogicComponent(node.NestedProperties[0], _DataContext);
            }
            if (savedData.Properties.TryFindNode(Right_Key, out node) && node.NestedProperties.Count > 0)
            {
                RightObj = LogicHelper.BuildLogicComponent(node.NestedProperties[0], _DataContext);
            }
            ReEval();
        }

        public ChildWindowSavedProperty GetSavedPropertyNode()
        {
            return new ChildWindowSavedProperty(LogicComparisionKey, "")
            {
                NestedProperties = new List<ChildWindowSavedProperty>()
                {
                    new ChildWindowSavedProperty(Operator_Key, Operator.ToString()),
                    new ChildWindowSavedProperty(Left_Key, "") { NestedProperties = new List<ChildWindowSavedProperty>() { _LeftObj.GetSavedPropertyNode() } },
                    new ChildWindowSavedProperty(Right_Key, "") { NestedProperties = new List<ChildWindowSavedProperty>() { _RightObj.GetSavedPropertyNode() } }
                }
            };
        }

        public ILogicComponent Copy()
        {
            return new LogicComparision(_DataContext, _LeftObj.Copy(), Operator, _RightObj.Copy());
        }

        public override string ToString()
        {
            return "(" + _LeftObj + " " + (Operator == LogicalOperators.And ? "AND" : "OR") + " " + _RightObj + ")";
        }

        protected override void DisposeManaged()
        {
            if (_LeftObj != null)
            {
                _LeftObj.PropertyChanged -= Side_PropertyChanged;
                _LeftObj.Dispose();
                _LeftObj = null;
            }
            if (_RightObj != null)
            {
                _RightObj.PropertyChanged -= Side_PropertyChanged;
                _RightObj.Dispose();
                _RightObj = null;
            }
            base.DisposeManaged();
        }
    }
}
