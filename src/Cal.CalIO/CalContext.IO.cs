using System.ComponentModel;
using System.Threading;

namespace Cal.CalIO
{
    // The hardware side of a context: its meter, source and display, and its IO state (in IO, cancelled).
    public partial class CalContext : IHardwareConsumer
    {
        MeterHardwareResponse meterResponse;
        SourceHardwareResponse sourceResponse;
        DisplayHardwareResponse displayResponse;
        int cancelGeneration;
        int ioDepth;
        volatile bool ioCancled;
        CalWinCOM.CalColorLibCOM _colorLib;

        internal ContextManager Manager { get; set; }

        public MeterHardwareResponse MeterResponse
        {
            get { return meterResponse; }
            set { if (meterResponse != value) { meterResponse = value; RaiseHardwareChanged("MeterResponse"); RaiseHardwareChanged("MeterData"); } }
        }

        public SourceHardwareResponse SourceResponse
        {
            get { return sourceResponse; }
            set { if (sourceResponse != value) { sourceResponse = value; RaiseHardwareChanged("SourceResponse"); RaiseHardwareChanged("SourceData"); } }
        }

        public DisplayHardwareResponse DisplayResponse
        {
            get { return displayResponse; }
            set { if (displayResponse != value) { displayResponse = value; RaiseHardwareChanged("DisplayResponse"); RaiseHardwareChanged("DisplayData"); } }
        }

        // True from a cancel of this context's IO until the next command queued after it starts.
        public bool IOCancled
        {
            get { return ioCancled; }
            set { ioCancled = value; RaiseHardwareChanged("IOCancled"); }
        }

        public bool HardwareInIO
        {
            get { return ioDepth > 0; }
        }

        internal int CancelGeneration
        {
            get { return Volatile.Read(ref cancelGeneration); }
        }

        internal void RequestCancel()
        {
            Interlocked.Increment(ref cancelGeneration);
            ioCancled = true;
            RaiseHardwareChanged("IOCancled");
        }

        internal void BeginIO()
        {
            ioCancled = false;
            if (Interlocked.Increment(ref ioDepth) == 1)
            {
                RaiseHardwareChanged("HardwareInIO");
                Manager?.UpdateHardwareInIO();
            }
        }

        internal void EndIO(bool isLast)
        {
            if (Interlocked.Decrement(ref ioDepth) == 0)
            {
                RaiseHardwareChanged("HardwareInIO");
                Manager?.UpdateHardwareInIO();
            }
        }

        // Commits the display's pending control and LUT changes; waits for it when wait is true.
        public void DoDisplayCommit(bool wait)
        {
            if (DisplayResponse == null)
            {
                return;
            }
            DirectHardwareCommand cmd = new DirectHardwareCommand(new DoDisplayUpdateFull(DisplayResponse));
            IOManager.Instance.EnqueueSyncCommand(cmd);
            if (wait)
            {
                cmd.WaitHandle.WaitOne();
            }
        }

        // The context's colour engine (CGT: MDFF, LUT and ICC files), made on first use.
        public CalWinCOM.CalColorLibCOM GetColorLibCOM()
        {
            return _colorLib ?? (_colorLib = new CalWinCOM.CalColorLibCOM());
        }

        void RaiseHardwareChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
