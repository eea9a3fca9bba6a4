using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Cal.CalDB;
using Cal.CalIO;

namespace CalAppPlatform
{
    // Finding hardware (through the context manager), the shell's record editors and windows, the calibration session.
    public partial class CalAppContext
    {
        #region Find hardware

        // Searches every serial port for any meter.
        public void ShowFindMeter()
        {
            ShowFindMeter(0);
        }

        public void ShowFindMeter(int serialMask)
        {
            var prefs = CurrentAppSettings.UI_Preferences;
            prefs.LastMeterSearchMask = serialMask;
            ReportFound("meter", TheContextManager.GetMetersSerial(serialMask, 0).Any());
        }

        // Searches USB for any meter.
        public void ShowFindMeterUSB()
        {
            ReportFound("meter", TheContextManager.FindMeters(0, ConnectionMethod.USB, "").Any());
        }

        public void ShowFindSource()
        {
            ShowFindSource(0);
        }

        public void ShowFindSource(int serialMask)
        {
            ShowFindSource(serialMask, ConnectionMethod.COM, "");
        }

        public void ShowFindSource(int serialMask, string port)
        {
            ShowFindSource(serialMask, ConnectionMethod.COM, port);
        }

        public void ShowFindSource(int serialMask, ConnectionMethod method, string address)
        {
            ReportFound("source", TheContextManager.FindSource(serialMask, method, address ?? "") != null);
        }

        // A network source at an address with its sensors (meters answering at the same address, given by their serial masks).
        public void ShowFindSource(string ipAddress, List<int> sensorSerialMasks)
        {
            bool found = TheContextManager.FindSource(0, ConnectionMethod.IP, ipAddress) != null;
            ReportFound("source", found);
            if (found)
            {
                foreach (int mask in sensorSerialMasks ?? new List<int>())
                {
                    ReportFound("sensor " + mask + " at " + ipAddress, TheContextManager.FindMeters(mask, ConnectionMethod.IP, ipAddress).Any());
                }
            }
        }

        public void ShowFindDisplay()
        {
            ShowFindDisplay(0);
        }

        public void ShowFindDisplay(int serialMask)
        {
            ShowFindDisplay(serialMask, ConnectionMethod.COM, "");
        }

        public void ShowFindDisplay(int serialMask, string port)
        {
            ShowFindDisplay(serialMask, ConnectionMethod.COM, port);
        }

        public void ShowFindDisplay(int serialMask, ConnectionMethod method, string address)
        {
            ReportFound("display", TheContextManager.FindDisplay(serialMask, method, address ?? "") != null);
        }

        // A display behind a wall controller at an address (IP or port): the controller number picks the display among those
        // answering there, the window number the wall segment (monitor) that is then driven.
        public void ShowFindDisplay(int serialMask, string address, int controller, int window)
        {
            ConnectionMethod method = System.Net.IPAddress.TryParse(address ?? "", out _) ? ConnectionMethod.IP : ConnectionMethod.COM;
            DisplayHardwareResponse display = TheContextManager.FindDisplay(serialMask, method, address ?? "", controller, window);
            DynamicControl monitor = display?.AvailableControls.FirstOrDefault(c => c.Key == CalDisplay.MonitorID_Key);
            if (monitor != null)
            {
                monitor.Value = window;
            }
            ReportFound("display (controller " + controller + ", window " + window + ")", display != null);
        }

        private void ReportFound(string what, bool found)
        {
            AppLogger.LogMessage(found ? LoggingCategory.Information : LoggingCategory.Warning, found ? "Found " + what + "." : "No " + what + " found.");
            if (!found)
                UI_IUserInteraction.ShowUserMessage("No " + what + " was found.", Localizer.LOC("WARNING"), MessageBoxIcon.Warning);
        }

        #endregion

        #region Records

        public void EditCalibration()
        {
            EditRecord(ShellDialogs.EditCalibration, ActiveCalibrationSession);
        }

        public void EditCurrentIdentity()
        {
            EditRecord(ShellDialogs.EditIdentity, ActiveCalibrationSession.Identity);
        }

        public void EditCurrentCalibrator()
        {
            EditRecord(ShellDialogs.EditCalibrator, ActiveCalibrationSession.Calibrator);
        }

        public void EditCurrentClient()
        {
            EditRecord(ShellDialogs.EditClient, ActiveCalibrationSession.Client);
        }

        public void EditCurrentLocation()
        {
            EditRecord(ShellDialogs.EditLocation, ActiveCalibrationSession.Location);
        }

        public void EditCurrentDisplaySystem()
        {
            EditRecord(ShellDialogs.EditDisplaySystem, ActiveCalibrationSession.Workstation);
        }

        public void EditCurrentDisplay()
        {
            EditRecord(ShellDialogs.EditDisplay, ActiveCalibrationSession.Display ?? ActiveCalibrationSession.Workstation.SelectedDisplay);
        }

        // A new display system (workstation) set up in the shell's editor.
        public void NewDisplaySystem(bool isArray)
        {
            var workstation = CalDB.NewWorkstation(Environment.MachineName);
            if (RequestShellDialog(new ShellDialogRequestEventArgs(ShellDialogs.NewDisplaySystem, workstation, isArray)))
                UseWorkstation(workstation);
        }

        // A display wall of rows x columns displays; showEditor opens it in the shell's editor before it is kept.
        public void NewDisplaySystem(bool isArray, string rows, string columns, bool showEditor)
        {
            int rowCount = isArray ? Convert.ToInt32(rows) : 1;
            int colCount = isArray ? Convert.ToInt32(columns) : 1;
            if (rowCount < 1 || colCount < 1)
                throw new FormatException("A display system needs at least one row and one column.");
            var workstation = CalDB.NewWorkstation(Environment.MachineName);
            for (int r = 0; r < rowCount; r++)
                for (int c = 0; c < colCount; c++)
                    workstation.Displays.Add(new DisplayRecord { Name = string.Format("Display {0}-{1}", r + 1, c + 1), Row = r, Col = c });
            workstation.SelectedDisplay = workstation.Displays[0];
            if (showEditor && !RequestShellDialog(new ShellDialogRequestEventArgs(ShellDialogs.NewDisplaySystem, workstation, isArray)))
                return;
            UseWorkstation(workstation);
        }

        // Picks a client of the saved calibrations for the session.
        public void ShowFindClient()
        {
            var request = new ShellDialogRequestEventArgs(ShellDialogs.FindClient, CalDB.GetClients().ToList());
            if (RequestShellDialog(request) && request.Result is IClient client)
            {
                var record = ActiveCalibrationSession.ClientXML;
                record.Name = client.Name;
                record.Email = client.Email;
                record.AddressXML = client.Address.ToXML();
                OnPropertyChanged(nameof(ActiveCalibrationSession));
            }
        }

        // Starts a new calibration session (with the workstation, identity and calibrator of the last one).
        public void ShowStartCalibration()
        {
            ShowStartCalibration(null);
        }

        public void ShowStartCalibration(string sessionName)
        {
            var session = CalDB.NewSession();
            if (!string.IsNullOrEmpty(sessionName))
                session.Name = sessionName;
            var request = new ShellDialogRequestEventArgs(ShellDialogs.StartCalibration, session);
            if (RequestShellDialog(request) || !request.Handled)
                ActiveCalibrationSession = session;
        }

        private void EditRecord(ShellDialogs dialog, object record)
        {
            if (record == null)
                return;
            if (RequestShellDialog(new ShellDialogRequestEventArgs(dialog, record)))
            {
                CalDB.SaveRecords(ActiveCalibrationSession);
                if (ActiveCalibrationSession.RecordFilePath != null)
                    CalDB.SaveCalibration(ActiveCalibrationSession);
                OnPropertyChanged(nameof(ActiveCalibrationSession));
            }
        }

        private void UseWorkstation(WorkstationRecord workstation)
        {
            ActiveCalibrationSession.UseWorkstation(workstation);
            ActiveCalibrationSession.Display = workstation.SelectedDisplay;
            workstation.SaveChanges();
            OnPropertyChanged(nameof(ActiveCalibrationSession));
        }

        #endregion

        #region Shell windows

        public void ShowPatternWindow()
        {
            RequestShellDialog(new ShellDialogRequestEventArgs(ShellDialogs.PatternWindow, CurrentIOContext));
        }

        public void ShowPatternWindowSecondaryScreen()
        {
            RequestShellDialog(new ShellDialogRequestEventArgs(ShellDialogs.PatternWindowSecondaryScreen, CurrentIOContext));
        }

        public void ShowWallConfigWindow()
        {
            RequestShellDialog(new ShellDialogRequestEventArgs(ShellDialogs.WallConfig, GlobalHardware));
        }

        // The gamut confirmed in the shell's gamut target editor becomes the context's gamut target.
        public void ShowGamutTargetEditor()
        {
            var context = CurrentIOContext;
            var request = new ShellDialogRequestEventArgs(ShellDialogs.GamutTargetEditor, context);
            if (RequestShellDialog(request) && request.Result is CalGamut gamut)
                context.Options.GamutCoordinates = gamut;
        }

        // Sets the current context's targets from a Dolby Vision golden reference (a target file) the user picks.
        public void ImportDVGoldenReference()
        {
            ImportTargets("Dolby Vision golden reference (*.ctfx;*.xml)|*.ctfx;*.xml");
        }

        // The network settings of a source (its Wi-Fi interface and channel).
        public void ShowNetConfig(int wifiInterface, int wifiChannel)
        {
            RequestShellDialog(new ShellDialogRequestEventArgs(ShellDialogs.NetConfig, TheContextManager.SourceResponse, wifiInterface, wifiChannel));
        }

        #endregion
    }
}
