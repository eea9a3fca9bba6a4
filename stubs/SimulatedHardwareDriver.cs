// Stand-in for the device drivers that search serial ports, USB and the network: it "finds" the simulated meter,
// pattern generator and display, all attached to the one simulated screen. Found through ContextManager's find paths.
using System.Collections.Generic;

namespace Cal.CalIO.Simulation
{
    public abstract class SimulatedHardwareDriver : IDeviceDriver
    {
        static readonly object sync = new object();
        static SimulatedMeter meter;
        static SimulatedPatternGenerator source;
        static SimulatedDisplay display;

        public abstract DeviceKind Kind { get; }

        public IEnumerable<HardwareDevice> Find(int serialMask, ConnectionMethod method, string address)
        {
            HardwareDevice d;
            lock (sync)
            {
                switch (Kind)
                {
                    case DeviceKind.Meter:
                        d = meter ?? (meter = new SimulatedMeter(SimulatedDisplayModel.Bench));
                        break;
                    case DeviceKind.Source:
                        d = source ?? (source = new SimulatedPatternGenerator(SimulatedDisplayModel.Bench));
                        break;
                    default:
                        d = display ?? (display = new SimulatedDisplay(SimulatedDisplayModel.Bench));
                        break;
                }
            }
            // Simulated devices answer on any port and to serial mask 0 or one matching their number.
            if (serialMask != 0 && !d.SerialNumber.EndsWith(serialMask.ToString()))
            {
                return new HardwareDevice[0];
            }
            return new[] { d };
        }
    }

    public class SimulatedMeterDriver : SimulatedHardwareDriver
    {
        public override DeviceKind Kind { get { return DeviceKind.Meter; } }
    }

    public class SimulatedSourceDriver : SimulatedHardwareDriver
    {
        public override DeviceKind Kind { get { return DeviceKind.Source; } }
    }

    public class SimulatedDisplayDriver : SimulatedHardwareDriver
    {
        public override DeviceKind Kind { get { return DeviceKind.Display; } }
    }
}
