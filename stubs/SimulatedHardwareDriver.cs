// Stand-in for the device drivers that search serial ports, USB and the network: it "finds" the simulated meters (the
// spectro-radiometer first, then the colorimeter), pattern generator and display, all attached to the one simulated
// screen. Found through ContextManager's find paths.
using System.Collections.Generic;
using System.Linq;

namespace Cal.CalIO.Simulation
{
    public abstract class SimulatedHardwareDriver : IDeviceDriver
    {
        static readonly object sync = new object();
        static SimulatedMeter meter;
        static SimulatedColorimeter colorimeter;
        static SimulatedPatternGenerator source;
        static SimulatedDisplay display;

        public abstract DeviceKind Kind { get; }

        public IEnumerable<HardwareDevice> Find(int serialMask, ConnectionMethod method, string address)
        {
            HardwareDevice[] d;
            lock (sync)
            {
                switch (Kind)
                {
                    case DeviceKind.Meter:
                        d = new HardwareDevice[] { meter ?? (meter = new SimulatedMeter(SimulatedDisplayModel.Bench)),
                            colorimeter ?? (colorimeter = new SimulatedColorimeter(SimulatedDisplayModel.Bench)) };
                        break;
                    case DeviceKind.Source:
                        d = new[] { source ?? (source = new SimulatedPatternGenerator(SimulatedDisplayModel.Bench)) };
                        break;
                    default:
                        d = new[] { display ?? (display = new SimulatedDisplay(SimulatedDisplayModel.Bench)) };
                        break;
                }
            }
            // Simulated devices answer on any port and to serial mask 0 or one matching their number.
            return d.Where(x => serialMask == 0 || x.SerialNumber.EndsWith(serialMask.ToString()));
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
