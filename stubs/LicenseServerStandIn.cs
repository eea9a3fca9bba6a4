// Stand-in for the licence server (an outside service). It always refuses: the program then runs with the unlicensed
// permissions (every feature flag false, every run type licence disabled). It grants nothing, for any product or workstation.
using CalAppPlatform;

namespace CalMAN.Stubs
{
    public class LicenseServerStandIn : ILicenseServer
    {
        public LicenseResponse RequestLicense(string productName, string workstationName)
        {
            return new LicenseResponse
            {
                Granted = false,
                Message = "No licence server is available to this build; running unlicensed."
            };
        }
    }
}
