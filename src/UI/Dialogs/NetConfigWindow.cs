using System;
using System.Windows.Forms;
using Cal.CalIO;

namespace CalMAN_Workflow
{
    // The pattern generator's network settings (APPLICATION_SHELL.ShowWifi): the Wi-Fi interface and channel asked for,
    // applied to the generator when confirmed.
    public class NetConfigWindow : ShellDialog
    {
        public NetConfigWindow(SourceDevice source, int wifiInterface, int wifiChannel) : base("Network - " + source.Name, 380, 170)
        {
            TableLayoutPanel rows = AddBody(Rows());
            NumericUpDown wifi = AddRow(rows, "Wi-Fi interface", new NumericUpDown { Minimum = 0, Maximum = 16 });
            NumericUpDown channel = AddRow(rows, "Wi-Fi channel (-1: not set)", new NumericUpDown { Minimum = -1, Maximum = 196 });
            wifi.Value = Math.Max(wifi.Minimum, Math.Min(wifi.Maximum, wifiInterface));
            channel.Value = Math.Max(channel.Minimum, Math.Min(channel.Maximum, wifiChannel));
            AddOkCancel();
            FormClosing += (s, e) =>
            {
                if (DialogResult != DialogResult.OK) return;
                source.WifiInterface = (int)wifi.Value;
                source.WifiChannel = (int)channel.Value;
            };
        }
    }
}
