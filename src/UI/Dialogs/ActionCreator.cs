using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using CalAppPlatform;

namespace CalMAN_Workflow
{
    // Builds an action string AGENT.COMMAND(param,...) from the agents and their commands; several actions are
    // separated by ';'. The text can also be edited directly.
    public class ActionCreator : ShellDialog, IActionCreator
    {
        public static readonly Dictionary<ActionAgents, Type> AgentCommands = new Dictionary<ActionAgents, Type>
        {
            { ActionAgents.DATASET, typeof(DataSetActions) },
            { ActionAgents.METER, typeof(MeterActions) },
            { ActionAgents.SOURCE, typeof(SourceActions) },
            { ActionAgents.DISPLAYACTION, typeof(DisplayActions) },
            { ActionAgents.WORKFLOW, typeof(WorkflowActions) },
            { ActionAgents.OPTIONS, typeof(OptionActions) },
            { ActionAgents.APPLICATION_SHELL, typeof(ApplicationShellActions) },
            { ActionAgents.LINK, typeof(LinkActions) },
        };

        private readonly ComboBox agent = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
        private readonly ComboBox command = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
        private readonly TextBox parameters = new TextBox();
        private readonly TextBox result = new TextBox { Multiline = true, Height = 80 };

        public ActionCreator(CalAppContext appContext, string actionString) : base("Action", 520, 300)
        {
            var rows = AddBody(Rows());
            AddRow(rows, "Agent", agent);
            AddRow(rows, "Command", command);
            AddRow(rows, "Parameters", parameters);
            AddRow(rows, "", new Button { Text = "Append", AutoSize = true }).Click += (s, e) => Append();
            AddRow(rows, "Action", result);
            AddOkCancel();
            foreach (ActionAgents a in AgentCommands.Keys) agent.Items.Add(a);
            agent.SelectedIndexChanged += (s, e) =>
            {
                command.Items.Clear();
                foreach (string name in Enum.GetNames(AgentCommands[(ActionAgents)agent.SelectedItem])) command.Items.Add(name);
                if (command.Items.Count > 0) command.SelectedIndex = 0;
            };
            agent.SelectedIndex = 0;
            result.Text = actionString ?? string.Empty;
        }

        public string ActionStringText
        {
            get { return result.Text.Trim(); }
        }

        // The action the agent, command and parameter boxes describe.
        public static string Compose(ActionAgents agent, string command, string parameters)
        {
            string text = agent + "." + command;
            return string.IsNullOrWhiteSpace(parameters) ? text : text + "(" + parameters.Trim() + ")";
        }

        private void Append()
        {
            if (command.SelectedItem == null) return;
            string action = Compose((ActionAgents)agent.SelectedItem, (string)command.SelectedItem, parameters.Text);
            result.Text = string.IsNullOrWhiteSpace(result.Text) ? action : result.Text.TrimEnd().TrimEnd(';') + ";" + action;
        }
    }
}
