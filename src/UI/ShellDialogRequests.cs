using System;
using System.Collections;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Cal.CalIO;
using CalAppPlatform;

namespace CalMAN_Workflow
{
    // Answers the app context's dialog requests: file pickers (the subject is the filter, a save's first parameter the path it
    // suggests), the calibration save, a pick from a list (find client, by name), the gamut target editor, the video wall and
    // network set-ups, the pattern window, and a PropertyGrid editor on the subject for the record editors and the other windows.
    public static class ShellDialogRequests
    {
        public static void Handle(IWin32Window owner, ShellDialogRequestEventArgs request)
        {
            request.Handled = true;
            switch (request.Dialog)
            {
                case ShellDialogs.OpenFile:
                    using (var open = new OpenFileDialog { Filter = request.Subject as string ?? "All files|*.*" })
                    {
                        request.Accepted = open.ShowDialog(owner) == DialogResult.OK;
                        request.Result = open.FileName;
                    }
                    break;
                case ShellDialogs.SaveFile:
                case ShellDialogs.SaveCalibration:
                    string suggested = request.Parameters.FirstOrDefault() as string;
                    using (var save = new SaveFileDialog { Filter = request.Subject as string ?? "Calibration|*" + CalAppContext.CalibrationFileExtension })
                    {
                        if (suggested != null)
                        {
                            save.InitialDirectory = System.IO.Path.GetDirectoryName(suggested);
                            save.FileName = System.IO.Path.GetFileName(suggested);
                        }
                        request.Accepted = save.ShowDialog(owner) == DialogResult.OK;
                        request.Result = save.FileName;
                    }
                    break;
                case ShellDialogs.FindClient:
                    request.Result = Pick(owner, "Find client", request.Subject as IEnumerable);
                    request.Accepted = request.Result != null;
                    break;
                case ShellDialogs.GamutTargetEditor:
                    request.Result = EditGamut((MainForm)owner);
                    request.Accepted = request.Result != null;
                    break;
                case ShellDialogs.WallConfig:
                    request.Accepted = Confirm(owner, (request.Subject as IHardwareConsumer)?.DisplayResponse?.Display, d => new WallConfigWindow(d));
                    break;
                case ShellDialogs.NetConfig:
                    request.Accepted = Confirm(owner, (request.Subject as SourceHardwareResponse)?.Source, s => new NetConfigWindow(s, (int)request.Parameters[0], (int)request.Parameters[1]));
                    break;
                case ShellDialogs.PatternWindow:
                case ShellDialogs.PatternWindowSecondaryScreen:
                    ShowPatternWindow(request.Subject as CalContext, request.Dialog == ShellDialogs.PatternWindowSecondaryScreen);
                    request.Accepted = true;
                    break;
                default:
                    request.Accepted = Edit(owner, request.Dialog.ToString(), request.Subject);
                    break;
            }
        }

        // Edits an object in a PropertyGrid; true when confirmed.
        public static bool Edit(IWin32Window owner, string title, object subject)
        {
            using (var form = new PropertyDialog(title, subject))
            {
                return form.ShowDialog(owner) == DialogResult.OK;
            }
        }

        // A device's dialog, confirmed; a message when the device is not connected.
        private static bool Confirm<T>(IWin32Window owner, T device, Func<T, Form> dialog) where T : HardwareDevice
        {
            if (device == null)
            {
                UI_IUserInteraction.ShowUserMessage("No " + (typeof(T) == typeof(DisplayDevice) ? "display" : "pattern generator") + " is connected.", "CalMAN", MessageBoxIcon.Warning);
                return false;
            }
            using (Form form = dialog(device))
            {
                return form.ShowDialog(owner) == DialogResult.OK;
            }
        }

        // The gamut target editor window (made as the factory makes it, on the shown page) in a dialog: its gamut when confirmed.
        private static CalGamut EditGamut(MainForm main)
        {
            var window = (GamutTargetEditorWindow)ChildWindowFactory.ItemTypesEnumToChildWindow(ChildWindowTypes.GAMUT_EDITOR, main.Page.Page, main.AppContext);
            try
            {
                using (var form = new GamutTargetEditorDialog(window.GamutVM))
                {
                    return form.ShowDialog(main) == DialogResult.OK ? window.GamutVM.CurrentGamut : null;
                }
            }
            finally
            {
                window.Dispose();
            }
        }

        private static object Pick(IWin32Window owner, string title, IEnumerable items)
        {
            using (var form = new PropertyDialog(title, null))
            {
                var list = form.SetList(items);
                list.DisplayMember = "Name";
                return form.ShowDialog(owner) == DialogResult.OK ? list.SelectedItem : null;
            }
        }

        // A window filled with the pattern the source shows now (maximized on the second screen when asked).
        private static void ShowPatternWindow(CalContext context, bool secondaryScreen)
        {
            var form = new Form { Text = "Pattern", BackColor = Color.Black, Size = new Size(480, 320) };
            var timer = new Timer { Interval = 250 };
            timer.Tick += (s, e) =>
            {
                SourceHardwareResponse source = context?.SourceResponse ?? (UI_Provider.Provider as MainForm)?.AppContext.TheContextManager.SourceResponse;
                form.BackColor = PatternView.PatternColor(source?.LastPattern);
            };
            form.FormClosed += (s, e) => timer.Dispose();
            if (secondaryScreen && Screen.AllScreens.Length > 1)
            {
                form.StartPosition = FormStartPosition.Manual;
                form.Location = Screen.AllScreens.First(sc => !sc.Primary).Bounds.Location;
                form.FormBorderStyle = FormBorderStyle.None;
                form.WindowState = FormWindowState.Maximized;
            }
            timer.Start();
            form.Show();
        }
    }
}
