using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using CalAppPlatform;

namespace Cal.CalIO
{
    // Owns the measurement contexts and the connected hardware: finds meters, sources and displays through the device drivers,
    // keeps the current (global) ones and hands them to the contexts that follow them.
    public class ContextManager : INotifyPropertyChanged, CalMAN_Workflow.ICalDataSourceProvider
    {
        // Questions the IO layer asks the user (forwarded to the shell).
        public static class UserPrompt
        {
            public static DialogResult GetUserResponse(string message, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
            {
                return UI_IUserInteraction.GetUserResponse(message, caption, buttons, icon);
            }
        }

        static readonly List<IDeviceDriver> drivers = new List<IDeviceDriver>();
        static bool driversLoaded;

        public event PropertyChangedEventHandler PropertyChanged;

        readonly object sync = new object();
        readonly List<CalContext> contexts = new List<CalContext>();
        readonly List<MeterHardwareResponse> meters = new List<MeterHardwareResponse>();
        readonly List<SourceHardwareResponse> sources = new List<SourceHardwareResponse>();
        readonly List<DisplayHardwareResponse> displays = new List<DisplayHardwareResponse>();
        MeterHardwareResponse meterResponse;
        SourceHardwareResponse sourceResponse;
        DisplayHardwareResponse displayResponse;
        bool hardwareInIO;
        HardwareDataFields dataFields;

        #region Drivers

        // Every device driver of the program: the IDeviceDriver classes of this assembly.
        public static IList<IDeviceDriver> Drivers
        {
            get
            {
                lock (drivers)
                {
                    if (!driversLoaded)
                    {
                        driversLoaded = true;
                        Type[] types;
                        try
                        {
                            types = typeof(ContextManager).Assembly.GetTypes();
                        }
                        catch (System.Reflection.ReflectionTypeLoadException exc)
                        {
                            types = exc.Types.Where(t => t != null).ToArray(); // the types that load (some need WPF, absent under Mono)
                        }
                        foreach (Type t in types.Where(t => typeof(IDeviceDriver).IsAssignableFrom(t)
                            && !t.IsAbstract && !t.IsInterface && t.GetConstructor(Type.EmptyTypes) != null))
                        {
                            drivers.Add((IDeviceDriver)Activator.CreateInstance(t));
                        }
                    }
                    return drivers.ToList();
                }
            }
        }

        IEnumerable<HardwareDevice> FindDevices(DeviceKind kind, int serialMask, ConnectionMethod method, string address)
        {
            return Drivers.Where(d => d.Kind == kind).SelectMany(d => d.Find(serialMask, method, address) ?? new HardwareDevice[0]).ToList();
        }

        #endregion

        #region Contexts

        public IEnumerable<CalContext> Contexts
        {
            get { lock (sync) { return contexts.ToList(); } }
        }

        // A new context under the options, using the current hardware.
        public CalContext GetNewContext(IOptionParent options)
        {
            CalContext c = new CalContext(options) { Manager = this };
            c.MeterResponse = MeterResponse;
            c.SourceResponse = SourceResponse;
            c.DisplayResponse = DisplayResponse;
            lock (sync)
            {
                contexts.Add(c);
            }
            OnPropertyChanged("Contexts");
            return c;
        }

        public void RemoveContext(CalContext context)
        {
            if (context == null)
            {
                return;
            }
            IOManager.Instance.Cancel(context);
            bool removed;
            lock (sync)
            {
                removed = contexts.Remove(context);
            }
            if (removed)
            {
                context.Dispose();
                OnPropertyChanged("Contexts");
            }
        }

        #endregion

        #region Hardware

        public IEnumerable<MeterHardwareResponse> ConnectedMeterResponses
        {
            get { lock (sync) { return meters.ToList(); } }
        }

        public SourceHardwareResponse[] ConnectedSourceResponses
        {
            get { lock (sync) { return sources.ToArray(); } }
        }

        public DisplayHardwareResponse[] ConnectedDisplayResponses
        {
            get { lock (sync) { return displays.ToArray(); } }
        }

        public MeterHardwareResponse MeterResponse
        {
            get { return meterResponse; }
            set { SetGlobal(ref meterResponse, value, "MeterResponse", (c, o, n) => { if (c.MeterResponse == o) c.MeterResponse = n; }); }
        }

        public SourceHardwareResponse SourceResponse
        {
            get { return sourceResponse; }
            set { SetGlobal(ref sourceResponse, value, "SourceResponse", (c, o, n) => { if (c.SourceResponse == o) c.SourceResponse = n; }); }
        }

        public DisplayHardwareResponse DisplayResponse
        {
            get { return displayResponse; }
            set { SetGlobal(ref displayResponse, value, "DisplayResponse", (c, o, n) => { if (c.DisplayResponse == o) c.DisplayResponse = n; }); }
        }

        // True while any context's hardware is in IO.
        public bool HardwareInIO
        {
            get { return hardwareInIO; }
            private set
            {
                if (hardwareInIO != value)
                {
                    hardwareInIO = value;
                    OnPropertyChanged("HardwareInIO");
                }
            }
        }

        internal void UpdateHardwareInIO()
        {
            HardwareInIO = Contexts.Any(c => c.HardwareInIO);
        }

        void SetGlobal<T>(ref T field, T value, string name, Action<CalContext, T, T> follow) where T : class
        {
            T old = field;
            if (old == value)
            {
                return;
            }
            field = value;
            foreach (CalContext c in Contexts)
            {
                follow(c, old, value);
            }
            OnPropertyChanged(name);
            // the data fields of the current hardware ("MeterResponse.DisplayName", ...) are now another device's
            OnPropertyChanged("PropertyNames");
        }

        public void AddMeter(MeterHardwareResponse meter)
        {
            lock (sync)
            {
                if (meters.Any(m => m.Meter == meter.Meter))
                {
                    return;
                }
                meters.Add(meter);
            }
            OnPropertyChanged("ConnectedMeterResponses");
            if (MeterResponse == null)
            {
                MeterResponse = meter;
            }
        }

        public void AddSource(SourceHardwareResponse source)
        {
            lock (sync)
            {
                if (sources.Any(s => s.Source == source.Source))
                {
                    return;
                }
                sources.Add(source);
            }
            OnPropertyChanged("ConnectedSourceResponses");
            SourceResponse = source;
        }

        public void AddDisplay(DisplayHardwareResponse display)
        {
            lock (sync)
            {
                if (displays.Any(d => d.Display == display.Display))
                {
                    return;
                }
                displays.Add(display);
            }
            OnPropertyChanged("ConnectedDisplayResponses");
            DisplayResponse = display;
        }

        public void RemoveMeter(MeterHardwareResponse meter)
        {
            lock (sync)
            {
                if (!meters.Remove(meter))
                {
                    return;
                }
            }
            meter.Status = HardwareConnectionStatus.DISCONNECTED;
            OnPropertyChanged("ConnectedMeterResponses");
            if (MeterResponse == meter)
            {
                MeterResponse = ConnectedMeterResponses.FirstOrDefault();
            }
        }

        public void RemoveSource(SourceHardwareResponse source)
        {
            lock (sync)
            {
                if (!sources.Remove(source))
                {
                    return;
                }
            }
            source.Status = HardwareConnectionStatus.DISCONNECTED;
            OnPropertyChanged("ConnectedSourceResponses");
            if (SourceResponse == source)
            {
                SourceResponse = ConnectedSourceResponses.FirstOrDefault();
            }
        }

        public void RemoveDisplay(DisplayHardwareResponse display)
        {
            lock (sync)
            {
                if (!displays.Remove(display))
                {
                    return;
                }
            }
            display.Status = HardwareConnectionStatus.DISCONNECTED;
            OnPropertyChanged("ConnectedDisplayResponses");
            if (DisplayResponse == display)
            {
                DisplayResponse = ConnectedDisplayResponses.FirstOrDefault();
            }
        }

        #endregion

        #region Find

        // Finds meters on a serial port (0 = every port) whose serial number matches the mask (0 = any) and connects them.
        public IEnumerable<MeterHardwareResponse> GetMetersSerial(int serialMask, int port)
        {
            return FindMeters(serialMask, ConnectionMethod.COM, port > 0 ? "COM" + port : "");
        }

        // Finds meters on a connection (USB, or the network sensors at a source's address) and connects them.
        public IEnumerable<MeterHardwareResponse> FindMeters(int serialMask, ConnectionMethod method, string address)
        {
            List<MeterHardwareResponse> found = new List<MeterHardwareResponse>();
            foreach (MeterDevice m in FindDevices(DeviceKind.Meter, serialMask, method, address).OfType<MeterDevice>())
            {
                MeterHardwareResponse r = ConnectedMeterResponses.FirstOrDefault(x => x.Meter == m) ?? new MeterHardwareResponse(m, address);
                AddMeter(r);
                found.Add(r);
            }
            AppLogger.LogMessage(LoggingCategory.IO, string.Format("Find meter ({0} {1}): {2} found", method, address, found.Count));
            return found;
        }

        public SourceHardwareResponse FindSource(int serialMask, ConnectionMethod method, string address)
        {
            SourceDevice s = FindDevices(DeviceKind.Source, serialMask, method, address).OfType<SourceDevice>().FirstOrDefault();
            if (s == null)
            {
                return null;
            }
            SourceHardwareResponse r = ConnectedSourceResponses.FirstOrDefault(x => x.Source == s) ?? new SourceHardwareResponse(s, address);
            AddSource(r);
            return r;
        }

        public DisplayHardwareResponse FindDisplay(int serialMask, ConnectionMethod method, string address)
        {
            return FindDisplay(serialMask, method, address, 0, -1);
        }

        // A display behind a wall controller: controller picks one of the displays answering at the address (0 = first), and
        // it must have a wall segment for the monitor (window) number, unless window is -1.
        public DisplayHardwareResponse FindDisplay(int serialMask, ConnectionMethod method, string address, int controller, int window)
        {
            DisplayDevice d = FindDevices(DeviceKind.Display, serialMask, method, address).OfType<DisplayDevice>().ElementAtOrDefault(controller);
            if (d == null || (window >= 0 && !d.WallSegments.Any(seg => seg.MonitorID.Value == window)))
            {
                return null;
            }
            DisplayHardwareResponse r = ConnectedDisplayResponses.FirstOrDefault(x => x.Display == d) ?? new DisplayHardwareResponse(d, address);
            AddDisplay(r);
            return r;
        }

        #endregion

        #region Data fields (the "connected hardware" data source, reports)

        string[] CalMAN_Workflow.ICalDataSourceProvider.PropertyNames
        {
            get { return DataFields.PropertyNames; }
        }

        CalMAN_Workflow.IFieldValue CalMAN_Workflow.ICalDataSourceProvider.GetPropertyValue(string propertyName)
        {
            return DataFields.GetPropertyValue(propertyName);
        }

        HardwareDataFields DataFields
        {
            get { return dataFields ?? (dataFields = new HardwareDataFields(this, true)); }
        }

        #endregion

        void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
