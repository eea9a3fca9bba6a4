using System;
using System.IO;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace CalMAN_Workflow
{
    // Edits a pass/fail logic statement as its saved node (XML of comparisons, data-field evaluators and constants);
    // the final statement is rebuilt from the edited node.
    public class PassFailStatementEditor : ShellDialog, IPassFailStatementEditor
    {
        private static readonly XmlSerializer serializer = new XmlSerializer(typeof(ChildWindowSavedProperty));
        private readonly TextBox text = new TextBox { Multiline = true, ScrollBars = ScrollBars.Both, WordWrap = false, Font = new System.Drawing.Font("Monospace", 9) };
        private readonly ChildWindowBaseVM context;
        private ILogicComponent final;

        public PassFailStatementEditor(ILogicComponent statement, ChildWindowBaseVM statementContext) : base("Pass/fail statement", 560, 420)
        {
            context = statementContext;
            AddBody(text);
            Controls.Add(new Label { Text = "Now: " + (statement?.ToString() ?? "(none)"), Dock = DockStyle.Top, Height = 24, AutoEllipsis = true });
            AddOkCancel();
            AddButton("Always false", DialogResult.None).Click += (s, e) => text.Text = ToXml(new ConstantLogicComponent(false).GetSavedPropertyNode());
            AddButton("Always true", DialogResult.None).Click += (s, e) => text.Text = ToXml(new ConstantLogicComponent(true).GetSavedPropertyNode());
            text.Text = statement == null ? string.Empty : ToXml(statement.GetSavedPropertyNode());
        }

        public static string ToXml(ChildWindowSavedProperty node)
        {
            using (var writer = new StringWriter())
            {
                serializer.Serialize(writer, node);
                return writer.ToString();
            }
        }

        public static ChildWindowSavedProperty FromXml(string xml)
        {
            using (var reader = new StringReader(xml))
            {
                return (ChildWindowSavedProperty)serializer.Deserialize(reader);
            }
        }

        public ILogicComponent RetrieveFinalStatement()
        {
            return final;
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            if (DialogResult == DialogResult.OK)
            {
                try
                {
                    final = LogicHelper.BuildLogicComponent(FromXml(text.Text), context);
                }
                catch (InvalidOperationException exc)
                {
                    final = null;
                    MessageBox.Show(this, exc.InnerException?.Message ?? exc.Message, Text);
                }
                if (final == null)
                {
                    MessageBox.Show(this, "This is not a logic statement.", Text);
                    e.Cancel = true;
                }
            }
            base.OnFormClosing(e);
        }
    }
}
