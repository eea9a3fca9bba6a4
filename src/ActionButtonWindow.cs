/*
 * Action button child window whose button properties hold three action strings (pre, main and
 * post) run in that order on click. Changes to any of those strings recompute HasAction, and
 * HasAction selects between the active and disabled tooltip text. The window also owns an
 * auto-stop checkbox and an enable-condition logic property, and drives the standard-tooltip
 * switch from that condition. In design mode a click only selects the element. At run time a click
 * can first cancel pending queued actions, then sets InAction and passes the three actions to
 * AppActions through one shared container.
 */
using System.Linq;
using System.ComponentModel;

using CalBinding;
using CalAppPlatform;
using Cal.CalIO;

namespace CalMAN_Workflow
{
    /// <summary>
    /// Button window derived from basic ChildWindow.  Editable through ButtonPathVM button properties.
    /// </summary>
    public class ActionButtonWindow : ChildWindow
    {
        /// <summary>
        /// Backing field for HasAction, written only through its setter so that change
        /// notifications are raised.
        /// </summary>
        private bool _HasAction;
        public ButtonProperty ButtonProps { get; private set; }
        public GenericBoolLogicProperty EnableLogic { get; private set; }
        /// <summary>
        /// When EffectiveCheck is set on this checkbox, a click cancels pending queued actions on
        /// the context before this button's own actions run.
        /// </summary>
        public CheckBoxProperty AutoStopProp = new CheckBoxProperty(CheckBoxTypes.AUTOSTOP_IO, true);


        // Construct new action button.
        public ActionButtonWindow(ChildWindowBaseVM childContext, DataHistoryReportPageBase parent, ChildWindowSaved restoreData) :
            base(childContext, ChildWindowTypes.ACTIONBUTTON, parent, restoreData, new ChartSubType[1], new RunType[] { (RunType)11 })
        {
            // Created first because the change handler wired next and the SetActionState call at
            // the end of the constructor both read it.
            ButtonProps = new ButtonProperty(childContext);
            // Subscribed before RestoreData, so any change notifications raised while restoring
            // reach the handler.
            ButtonProps.PropertyChanged += ButtonProps_PropertyChanged;
            ButtonProps.RestoreData(restoreData);
            AutoStopProp.RestoreData(restoreData);
            // Adding it to the base CheckBoxProps collection lists it with the window's other
            // checkbox options.
            CheckBoxProps.CheckBoxes.Add(AutoStopProp);

            EnableLogic = new GenericBoolLogicProperty(childContext, restoreData, Localizer.LOC("ENABLED_CONDITION"));

            ToolTipProps.ShowDisabledToolTip = true;
            // UseStandardToolTip follows EnableLogic's Statement.IsTrue, so the standard tooltip
            // switches with the enable condition.
            ToolTipProps.SetBinding(ToolTipProperty.UseStandardToolTipProperty, new Binding("Statement.IsTrue") { Source = EnableLogic });
            // ToolTip is computed from ToolTipProps, so any change there has to be re-announced.
            ToolTipProps.PropertyChanged += ToolTipProps_PropertyChanged;
            _Properties.Add(ButtonProps);
            _Properties.Add(EnableLogic);

            TransparentBackground.IsRequested = true;


            // Runs after restoration so HasAction reflects the restored action strings even if
            // restoring raised no notifications.
            SetActionState();
        }

        private void ButtonProps_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "PreLogicAction")
            {
                // The image is replaced only while it is still the workflow's default button
                // image, so a user-chosen image survives a change of action; with no parent
                // workflow nothing is replaced.
                if ((childWindowContext.ParentWorkflow != null) && (ButtonProps.StaticButtonDescription.WF_Image == childWindowContext.ParentWorkflow.NamedImages.BUTTON_DEFAULT))
                {
                    ButtonProps.StaticButtonDescription.WF_Image = AppActions.GetDefaultImagePath(ButtonProps.PreLogicAction, childWindowContext.ParentWorkflow);
                }

            }

            // Only these three properties affect HasAction, so other button changes skip the
            // recomputation.
            if (e.PropertyName == "PreLogicAction" || e.PropertyName == "LogicActionString" || e.PropertyName == "PostLogicAction")
            {
                SetActionState();
            }
        }

        private void ToolTipProps_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            
            OnPropertyChanged("ToolTip");
        }

        private void SetActionState()
        {
            // True if any of the three strings is non-empty; for example, an empty pre action, a
            // main action "X" and a null post action give true.
            HasAction = !string.IsNullOrEmpty(ButtonProps.PreLogicAction) || !string.IsNullOrEmpty(ButtonProps.PostLogicAction) || !string.IsNullOrEmpty(ButtonProps.LogicActionString);
        }

        public bool HasAction
        {
            get { return _HasAction; }
            // Raises both HasAction and ToolTip because ToolTip's getter reads HasAction; the
            // equality guard suppresses notifications when the value is unchanged.
            protected set
            {
                if (value != _HasAction)
                {
                    _HasAction = value;
                    OnPropertyChanged("HasAction");
                    OnPropertyChanged("ToolTip");
                }
            }
        }



        public string ToolTip
        {
            get
            {


                // Uses the active text when the button has an action and the disabled text
                // otherwise.
                var toolTip = HasAction ? ToolTipProps.ActiveToolTip : ToolTipProps.DisabledToolTip;

                // An empty or null text comes back as a single space rather than an empty string.
                return string.IsNullOrEmpty(toolTip) ? " " : toolTip;

            }
        }

        

        // Runs the pre, main and post button actions.
        public void ActionButton_Click(bool overrideDesignMode)
        {

            if (IsInDesignMode & !overrideDesignMode)
            {
                // Make this element seem "active" so that big settings panel has subjects for options panes.
                childWindowContext.TheAppContext.ActiveElement = this;
                return;
            }

            // If the child context is not a CalContext, the click does nothing further, and
            // InAction is not set.
            var calContext = childWindowContext.ChildCalContext as CalContext;
            if (calContext == null)
            {
                return;
            }

            if (AutoStopProp.EffectiveCheck)
            {
                // Pending queued actions are cancelled first, then the context's cancel flag is
                // cleared before this button's actions are performed.
                AppActionQueue.AppCancelPending(calContext);
                calContext.IOCancled = false;              
            }


            // This method sets InAction but never clears it.
            InAction = true;

            // prioritize in action execution since reentry is possible
            if (!string.IsNullOrWhiteSpace(ButtonProps.PreLogicAction) || !string.IsNullOrWhiteSpace(ButtonProps.LogicActionString) || !string.IsNullOrWhiteSpace(ButtonProps.PostLogicAction))
            {
                // A single container is shared by all three calls, so the pre, main and post
                // actions are passed together in that order.
                var theContainer = new AppActionContainer();

                AppActions.PerfomButtonAction(ButtonProps.PreLogicAction, theContainer, childWindowContext.TheAppContext, calContext, this);
                AppActions.PerfomButtonAction(ButtonProps.LogicActionString, theContainer, childWindowContext.TheAppContext, calContext, this);
                AppActions.PerfomButtonAction(ButtonProps.PostLogicAction, theContainer, childWindowContext.TheAppContext, calContext, this);
                
            }


        }

        /// <summary>
        /// Raises a change notification only when the value actually changes.
        /// </summary>
        public bool InAction 
        {
            get
            {
                return _InAction;
            }
            set
            {
                if (value != _InAction)
                {
                    _InAction = value;
                    OnPropertyChanged("InAction");
                }
            }
        }

        private bool _InAction;
        


        public override void RestoreChildWindow2(ChildWindowSaved restoreData)
        {
            // The base restores first, then each owned property re-reads its own saved data.
            base.RestoreChildWindow2(restoreData);

            ButtonProps.RestoreData(restoreData);
            AutoStopProp.RestoreData(restoreData);
            EnableLogic.RestoreData(restoreData);
        }
        protected override void DisposeManaged()
        {
            // The handler is detached before base disposal, and the owned properties are disposed
            // after it.
            ToolTipProps.PropertyChanged -= ToolTipProps_PropertyChanged;

            base.DisposeManaged();
            AutoStopProp.Dispose();
            ButtonProps.Dispose();
            EnableLogic.Dispose();
        }
    }
}
