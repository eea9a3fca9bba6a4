using System;
using System.Globalization;
using System.Windows.Forms;
using Cal.CalIO;

namespace CalMAN_Workflow
{
    // The gamut target editor window's view-model in a dialog: a new custom gamut, set up or read from the display, its
    // white and primaries (x y) edited by hand. The gamut there when confirmed is the VM's CurrentGamut.
    public class GamutTargetEditorDialog : ShellDialog
    {
        private static readonly string[] Corners = { "White", "Red", "Green", "Blue" };
        private readonly GamutTargetEditorVM vm;
        private readonly TextBox[] fields = new TextBox[8];

        public GamutTargetEditorDialog(GamutTargetEditorVM vm) : base("Gamut target editor", 420, 350)
        {
            this.vm = vm;
            TableLayoutPanel rows = AddBody(Rows());
            var run = AddRow(rows, "Read", new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList });
            foreach (object mode in Enum.GetValues(typeof(EditorGamutRun))) run.Items.Add(mode);
            run.SelectedItem = vm.RunMode;
            run.SelectedIndexChanged += (s, e) => vm.RunMode = (EditorGamutRun)run.SelectedItem;
            var name = AddRow(rows, "Name", new TextBox());
            for (int i = 0; i < fields.Length; i++)
            {
                fields[i] = AddRow(rows, Corners[i / 2] + (i % 2 == 0 ? " x" : " y"), new TextBox());
            }
            AddOkCancel();
            AddButton("Read display", DialogResult.None).Click += (s, e) => vm.ReadAllGamutData();
            AddButton("New", DialogResult.None).Click += (s, e) => vm.SetupQuickGamut(vm.RunMode == EditorGamutRun.Full_WRGBCMY);
            ChildWindowViews.Follow(vm, this, () =>
            {
                CalGamut gamut = vm.CurrentGamut;
                run.SelectedItem = vm.RunMode;
                name.Text = gamut?.GamutName ?? string.Empty;
                for (int i = 0; i < fields.Length; i++)
                {
                    fields[i].Enabled = name.Enabled = gamut != null;
                    fields[i].Text = gamut == null ? string.Empty : Shown(gamut, i);
                }
            });
            // Confirmed: the name and each coordinate typed over the one shown go into the gamut.
            FormClosing += (s, e) =>
            {
                CalGamut gamut = vm.CurrentGamut;
                if (DialogResult != DialogResult.OK || gamut == null) return;
                gamut.GamutName = name.Text;
                for (int i = 0; i < fields.Length; i++)
                {
                    if (fields[i].Text != Shown(gamut, i) && double.TryParse(fields[i].Text, NumberStyles.Float, CultureInfo.InvariantCulture, out double value))
                    {
                        if (i % 2 == 0) Point(gamut, i).x = value; else Point(gamut, i).y = value;
                    }
                }
                gamut.CalculateYn = true;
                gamut.ProcessGamutUpdate();
            };
        }

        private static GamutPoint Point(CalGamut gamut, int field)
        {
            return new[] { gamut.White, gamut.Red, gamut.Green, gamut.Blue }[field / 2];
        }

        private static string Shown(CalGamut gamut, int field)
        {
            GamutPoint point = Point(gamut, field);
            return (field % 2 == 0 ? point.x : point.y).ToString("0.0000", CultureInfo.InvariantCulture);
        }
    }
}
