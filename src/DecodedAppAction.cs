/*
 * Parses an action string of the form AGENT.Command(param, param, ...) into an agent, a command
 * name and a parameter list. It also carries the contexts, cancellation container and completion
 * callback that AppActionQueue needs to execute the action. When both contexts are supplied, each
 * parameter that names a data field is replaced by that field's current value, while RawParameters
 * keeps the text as written. Malformed text does not throw here; it yields NOAGENT or an empty
 * command, which Validate reports.
 */
using Cal.CalIO;
using System;
using System.Text.RegularExpressions;
using CalBinding;
using CalAppPlatform;
using CalWinCOM;

using System.Collections.Generic;
using System.Linq;
using CalIO = Cal.CalIO;

namespace CalMAN_Workflow
{
    public class DecodedAppAction : IAppAction, IAppActionCommand
    {
        /// <summary>
        /// Agent that actions should be sent to.
        /// </summary>
        private readonly ActionAgents _Agent;

        /// <summary>
        /// Raw command parameters as provided before token replacement
        /// </summary>
        private readonly String[] _RawParameters;

        /// <summary>
        /// Command parameters with direct tokens replaced
        /// </summary>
        private readonly String[] _Parameters;

        #region IAppAction Members


        public ActionAgents Agent
        {
            get
            {
                return _Agent;
            }
        }

        public string[] RawParameters
        {
            get { return _RawParameters; }
        }

        public string[] Parameters
        {
            get
            {
                return _Parameters;
            }
        }

        public AppActionContainer Container
        {
            get;
            private set;
        }

        public CalAppPlatform.CalAppContext CurrentAppContext
        {
            get;
            private set;
        }

        public CalIO.CalContext IO_Context
        {
            get;
            private set;
        }

        public String Command
        {
            get;
            private set;
        }

        #endregion

        public System.Threading.SendOrPostCallback CompletedCallback
        {
            get;
            private set;
        }

        public bool Async
        {
            get;
            private set;
        }

        public string OriginalString
        {
            get;
            private set;
        }

        /// <summary>
        /// Convenience overload that gives the action its own new container, so it is never
        /// cancelled together with other actions.
        /// </summary>
        public DecodedAppAction(String actionString, 
                                CalAppPlatform.CalAppContext theAppContext,
                                CalIO.CalContext IO_Context,
                                System.Threading.SendOrPostCallback onCompletedAction) : 
                                this(actionString, 
                                     new AppActionContainer(), 
                                     theAppContext, 
                                     IO_Context, 
                                     onCompletedAction)
        {
        }

        public DecodedAppAction(String actionString, AppActionContainer container, 
                                CalAppPlatform.CalAppContext theAppContext,
                                CalIO.CalContext IO_Context,
                                System.Threading.SendOrPostCallback onCompletedAction = null)
        {
            this.OriginalString = actionString.Trim();

            this.Container = container;

            this.CurrentAppContext = theAppContext;
            this.IO_Context = IO_Context;

            // The agent is split off first, then the remainder is split into the command and its
            // parameters.
            string parsedString = ParseOutAgent(this.OriginalString, out _Agent);
            this.Command = ParseOutParameters(parsedString, out _RawParameters);

            _Parameters = new string[_RawParameters.Length];

            // Each parameter goes through ActionBase.TryGetDataFieldValueAsString, which replaces
            // a token of the form Prefix.Name with that field's value. On a false result or an
            // exception the raw text is kept. Without both contexts no lookup is possible, and
            // Parameters is the same array as RawParameters.
            if ((theAppContext != null) && (IO_Context != null))
            {
                for (int i = 0; i < _RawParameters.Length; ++i)
                {

                    this._Parameters[i] = this._RawParameters[i];

                    try
                    {
                        string modifiedParameter;

                        if (ActionBase.TryGetDataFieldValueAsString(new BasicDataFieldProviderSource(theAppContext, IO_Context),
                            this._Parameters[i], out modifiedParameter))
                        {
                            this._Parameters[i] = modifiedParameter;
                        }
                    }
                    catch
                    {
                        this._Parameters[i] = this._RawParameters[i];
                    }
                }
            }
            else
            {
                this._Parameters = this._RawParameters;
            }

            // Only the exact string METER.STOP, in any letter case and with no parameters, is
            // marked Async. AppActionQueue runs Async actions at once instead of queuing them.
            if (this.OriginalString.ToUpper() == "METER.STOP")
            {
                this.Async = true;
            }

            this.CompletedCallback = onCompletedAction;
        }

        /// <summary>
        /// Separates the input string into a two strings (agent name and the command)
        /// </summary>
        /// <param name="agent">string containing the command portion of the input</param>
        private String ParseOutAgent(String text, out ActionAgents agent)
        {
            agent = ActionAgents.NOAGENT;

            string parsedString = "";

            if (string.IsNullOrWhiteSpace(text))
            {
                return parsedString;
            }
            
            // Only the first period separates the agent, so periods inside parameters survive.
            // Example: "METER.READSINGLE(1.5)" gives METER and "READSINGLE(1.5)". An unknown
            // prefix still returns the remainder, with NOAGENT. A missing or leading period
            // returns an empty string.
            int periodIndex = text.IndexOf(".");

            if (periodIndex > 0)
            {
                ActionAgents agentToLaunch;

                if (AppUtility.EnumTryParse<ActionAgents>(text.Substring(0, periodIndex), out agentToLaunch))
                {
                    agent = agentToLaunch;
                }

                parsedString = text.Substring(periodIndex + 1, text.Length - periodIndex - 1);
            }

            return parsedString;
        }

        /// <summary>
        /// Parses out the parameters of the input string following this format: .........".
        /// </summary>
        /// <param name="newParams">string containing the parameters portion of the input</param>
        private String ParseOutParameters(String fullCommandString, out String[] parameters)
        {
            parameters = new String[0];

            if (string.IsNullOrEmpty(fullCommandString))
            {
                //only command. No parameter
                return "";
            }

            // Splits on commas and parentheses outside double quotes; the lookahead requires an
            // even number of quotes after the split point. Example: READSINGLE(Red, "a,b") splits
            // into READSINGLE, Red, ' "a,b"' and a trailing empty element. That gives the command
            // READSINGLE and the parameters Red and a,b.
            Regex csvSplit = new Regex("[,()](?=(?:[^\"]*\"[^\"]*\")*(?![^\"]*\"))");
            String[] splitElements = csvSplit.Split(fullCommandString);

            if (splitElements.Length == 0)
            {
                return "";
            }

            List<String> newParameters = new List<string>();
            bool first = true;
            foreach (var element in splitElements)
            {
                if (first)
                {
                    first = false;
                    continue;
                }

                // Empty elements are dropped, so CMD() has no parameters and CMD(a,,b) yields only
                // two, shifting later positions.
                if (!string.IsNullOrEmpty(element))
                {
                    // Only spaces are trimmed here. An element that then starts with a quote has
                    // quotes stripped from both ends.
                    var trimedElement = element.Trim(new char[] { ' ' });
                    if (trimedElement.Length > 0 && trimedElement[0] == '\"')
                    {
                        newParameters.Add(trimedElement.Trim(new char[] { '\"' }));
                    }
                    else
                    {
                        newParameters.Add(trimedElement);
                    }
                }
            }

            parameters = newParameters.ToArray();

            //the actual command
            return splitElements[0].Trim(new char[] { ' ', '\t', '\r', '\n' });
        }

        /// <summary>
        /// Verifies if a command was successfully decoded and is valid.
        /// </summary>
        /// <returns></returns>
        public bool Validate()
        {
            // Valid only when the agent prefix parsed and a non-blank command remained.
            return this.Agent != ActionAgents.NOAGENT && !String.IsNullOrWhiteSpace(this.Command);
        }

        /// <summary>
        /// Copies the OnCompleted handler from the decoded app action and clears it from the decoded app action.
        /// </summary>
        /// <returns>SendOrPostCallback obtained from the decoded app action</returns>
        public System.Threading.SendOrPostCallback CopyAndClearCallback()
        {
            // Hands the callback to the caller. Afterwards CompletedCallback on this object is
            // null, so ExecuteCommand's finally will not invoke it for this object.
            System.Threading.SendOrPostCallback returnValue = this.CompletedCallback;
            this.CompletedCallback = null;

            return returnValue;
        }

        public override string ToString()
        {
            // The type name and the original string are joined with no separator.
            return base.ToString() + this.OriginalString;
        }

    }
}
