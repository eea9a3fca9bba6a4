/*
 * Turns a semicolon-separated string of actions into DecodedAppAction objects that share one
 * container and queues them, and picks a default button image for an action string.
 * PerfomButtonAction hands each action to AppActionQueue in order. Only the last action gets a
 * completion callback, and that callback clears the owning button's busy flag. Because the actions
 * share a container, a failure in one causes the rest of the chain to be skipped.
 * GetDefaultImagePath decodes a string without contexts only to read its agent and command.
 */
using Cal.CalIO;
using System;
using System.Threading;
using CalAppPlatform;
using System.Windows.Forms;
using System.Collections.Generic;
using CalIO = Cal.CalIO;

namespace CalMAN_Workflow
{
    /// <summary>
    /// Contains actions that are available to execute from all client agents.
    /// </summary>
    public class AppActions : ActionBase
    {
        public static List<Tuple<string, CalAppContext, CalIO.CalContext>> DeferredActions;

        /// <summary>
        /// Reads the input string, decodes it using the decode action method, and then executes the action using IOManager.
        /// </summary>
        /// <param name="actionString">The action to be executed</param>
        public static void PerformAction(String actionString, CalAppContext theAppContext, CalIO.CalContext IO_Context)
        {
            // A new container per call keeps a failure in this chain from cancelling actions
            // queued by other calls.
            AppActionContainer actionContainer = new AppActionContainer();
            PerfomButtonAction(actionString, actionContainer, theAppContext, IO_Context, null);
        }

        public static void PerfomButtonAction(String actionString, AppActionContainer actionContainer, CalAppContext theAppContext, CalIO.CalContext IO_Context, ActionButtonWindow button, bool addToFront = false)
        {
            if (string.IsNullOrEmpty(actionString))
            {
                return;
            }

            string[] splitActions = { ";" };
            // Empty segments are removed, but whitespace-only ones are kept. A segment such as " "
            // decodes to NOAGENT and does nothing when executed. Example:
            // "METER.READALL;WORKFLOW.NEXT" yields two actions.
            string[] tempActions = actionString.Split(splitActions, StringSplitOptions.RemoveEmptyEntries);

            int last = tempActions.Length - 1;
            DecodedAppAction nextCommand = null;

            if (tempActions.Length == 0)
            {
                return;
            }

            // With addToFront, action i is inserted at queue position i, so the chain stays in
            // order at the head. Example: queue [X,Y] with actions a,b becomes [a,X,Y], then
            // [a,b,X,Y].
            for (int i = 0; i < last; i++)
            {
                nextCommand = new DecodedAppAction(tempActions[i], actionContainer, theAppContext, IO_Context, null);
                AppActionQueue.Instance.EnqueueSyncCommand(nextCommand, addToFront ? i : -1);
            }

            // Only the last action carries this callback. ExecuteCommand invokes it after success,
            // failure or skip, and ClearQueue and ClearIO_Context invoke it when they drop the
            // action, so in each of those cases the button's InAction flag is reset.
            SendOrPostCallback onCompletedAction = delegate(object v) { if (button != null)  button.InAction = false; };

            nextCommand = new DecodedAppAction(tempActions[last], actionContainer, theAppContext, IO_Context, onCompletedAction);
            AppActionQueue.Instance.EnqueueSyncCommand(nextCommand, addToFront ? last : -1);
        }

        public static WorkflowImage GetDefaultImagePath(String commandString, WorkflowBase currentWorkflow)
        {
            // This default is kept for unknown agents, for commands that do not parse as that
            // agent's enum, and for commands without a case below.
            WorkflowImage defaultImage = currentWorkflow.NamedImages.BUTTON_DEFAULT;

            // With null contexts, parameters are not resolved. commandString must not be null,
            // because the constructor trims it.
            DecodedAppAction tempAction = new DecodedAppAction(commandString, null, null, null);

            switch (tempAction.Agent)
            {

                case ActionAgents.METER:
                    MeterActions meterAction;
                    if(AppUtility.EnumTryParse<MeterActions>(tempAction.Command, out meterAction))
                    {
                        switch(meterAction)
                        {
                            // These luminance, saturation and color checker reads keep the default
                            // image.
                            case MeterActions.READGAMUTLUMINANCE:
                            case MeterActions.READGAMUTLUMINANCEPRIMARIES:
                            case MeterActions.READGAMUTLUMINANCESECONDARIES:
                            case MeterActions.READGAMUTSATURATION:
                            case MeterActions.READCOLORCHECKER:
                                break;
                            case MeterActions.READALL:
                                defaultImage = currentWorkflow.NamedImages.METER_READALL;
                                break;
                            case MeterActions.READGAMUT:
                                defaultImage = currentWorkflow.NamedImages.METER_READGAMUT;
                                break;
                            case MeterActions.READGRAYSCALE:
                                defaultImage = currentWorkflow.NamedImages.METER_READGRAYSCALE;
                                break;
                            // READSPECTRUM shares the grayscale image, and READSINGLESPECTRUM
                            // below shares the single-gamut image.
                            case MeterActions.READSPECTRUM:
                                defaultImage = currentWorkflow.NamedImages.METER_READGRAYSCALE;
                                break;
                            case MeterActions.READCONTINUOUS:
                                defaultImage = currentWorkflow.NamedImages.METER_READCONTINUOUS;
                                break;
                            case MeterActions.READSINGLE:
                                defaultImage = currentWorkflow.NamedImages.METER_READSINGLE;
                                break;
                            case MeterActions.READSINGLEGRAYSCALE:
                                defaultImage = currentWorkflow.NamedImages.METER_READSINGLEGRAYSCALE;
                                break;
                            case MeterActions.READSINGLEGAMUT:
                                defaultImage = currentWorkflow.NamedImages.METER_READSINGLEGAMUT;
                                break;
                            case MeterActions.READSINGLESPECTRUM:
                                defaultImage = currentWorkflow.NamedImages.METER_READSINGLEGAMUT;
                                break;
                            case MeterActions.STOP:
                                defaultImage = currentWorkflow.NamedImages.METER_STOP;
                                break;
                        }
                    }
                    break;

                case ActionAgents.WORKFLOW:
                    WorkflowActions workflowAction;
                    if (AppUtility.EnumTryParse<WorkflowActions>(tempAction.Command, out workflowAction))
                    {
                        switch (workflowAction)
                        {
                            case WorkflowActions.NEXT:
                                defaultImage = currentWorkflow.NamedImages.WORKFLOW_NEXT;
                                break;

                            case WorkflowActions.PREVIOUS:
                                defaultImage = currentWorkflow.NamedImages.WORKFLOW_PREVIOUS;
                                break;

                            case WorkflowActions.GET_LAYOUT_HELP:
                                defaultImage = currentWorkflow.NamedImages.HELP;
                                break;
                        }
                    }
                    break;

                case ActionAgents.DISPLAYACTION:
                    DisplayActions displayAction;
                    if (AppUtility.EnumTryParse<DisplayActions>(tempAction.Command, out displayAction))
                    {
                        switch (displayAction)
                        {
                            case DisplayActions.COMMITDISPLAYCONTROLS:
                                defaultImage = currentWorkflow.NamedImages.DISPLAY_COMMIT;
                                break;

                            // These auto-calibration and data-send commands all share the autocal
                            // image.
                            case DisplayActions.SETALLGRAYSCALE:
                            case DisplayActions.SETALLGAMUT:
                            case DisplayActions.SETALLCUBE:
                            case DisplayActions.AUTO_CAL_CURRENT:
                            case DisplayActions.SENDGRAYSCALEDATA:
                            case DisplayActions.SENDGAMUTDATA:
                                defaultImage = currentWorkflow.NamedImages.DISPLAY_AUTOCAL;
                                break;
                        }
                    }
                    break;
            }

            return defaultImage;
        }
    }
}
