using System.Collections.Generic;

namespace CalMAN_Workflow
{
    /// <summary>
    /// Holds the action strings run by a button or on entering/leaving a workflow part: the pre action, the logic
    /// (conditional) action and the post action, each an action string run by AppActions.
    /// </summary>
    public abstract class ActionLogicBaseProperty : Controls.ActionBaseProperty
    {
        public const string PRE_LOGIC_ACTION_KEY = "PreLogicAction";
        public const string LOGIC_ACTION_KEY = "LogicActionString";
        public const string POST_LOGIC_ACTION_KEY = "PostLogicAction";

        private string _PreLogicAction;
        private string _LogicActionString;
        private string _PostLogicAction;

        public ActionLogicBaseProperty(ChildWindowBaseVM childContext, bool hasLogicAction)
        {
            TheChildContext = childContext;
            HasLogicAction = hasLogicAction;
        }

        public ChildWindowBaseVM TheChildContext { get; set; }

        /// <summary>
        /// Whether the editor offers the conditional logic action besides the pre and post actions.
        /// </summary>
        public bool HasLogicAction { get; private set; }

        public virtual string PreLogicAction
        {
            get { return _PreLogicAction; }
            set
            {
                if (_PreLogicAction != value)
                {
                    _PreLogicAction = value;
                    OnPropertyChanged("PreLogicAction");
                }
            }
        }

        public string LogicActionString
        {
            get { return _LogicActionString; }
            set
            {
                if (_LogicActionString != value)
                {
                    _LogicActionString = value;
                    OnPropertyChanged("LogicActionString");
                }
            }
        }

        public string PostLogicAction
        {
            get { return _PostLogicAction; }
            set
            {
                if (_PostLogicAction != value)
                {
                    _PostLogicAction = value;
                    OnPropertyChanged("PostLogicAction");
                }
            }
        }

        public override void RestoreData(ChildWindowSaved restoreData)
        {
            if (restoreData == null)
            {
                return;
            }
            ChildWindowSavedProperty prop;
            if (restoreData.Properties.TryFindNode(PRE_LOGIC_ACTION_KEY, out prop))
            {
                PreLogicAction = prop.Value;
            }
            if (restoreData.Properties.TryFindNode(LOGIC_ACTION_KEY, out prop))
            {
                LogicActionString = prop.Value;
            }
            if (restoreData.Properties.TryFindNode(POST_LOGIC_ACTION_KEY, out prop))
            {
                PostLogicAction = prop.Value;
            }
        }

        public override void SaveData(ChildWindowSaved saveData)
        {
            saveData.Properties.Add(new ChildWindowSavedProperty(PRE_LOGIC_ACTION_KEY, PreLogicAction));
            saveData.Properties.Add(new ChildWindowSavedProperty(LOGIC_ACTION_KEY, LogicActionString));
            saveData.Properties.Add(new ChildWindowSavedProperty(POST_LOGIC_ACTION_KEY, PostLogicAction));
        }

        protected override void DisposeManaged()
        {
            TheChildContext = null;
            base.DisposeManaged();
        }
    }
}
