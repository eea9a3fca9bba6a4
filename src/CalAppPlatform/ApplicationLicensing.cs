using System;
using Cal.CalIO;

namespace CalAppPlatform
{
    // What a licence server answers to a licence request.
    public class LicenseResponse
    {
        public bool Granted { get; set; }
        public string Message { get; set; }
        public Guid LicenseID { get; set; }
        public LicenseFeatures Features { get; set; }
        public string[] LicensedRunTypes { get; set; }
    }

    // The licence server the program asks at start (stubs/ holds its stand-in, which always refuses).
    public interface ILicenseServer
    {
        LicenseResponse RequestLicense(string productName, string workstationName);
    }

    // The licence the workstation holds.
    public class LicenseWorkstation
    {
        public LicenseWorkstation(Guid licenseID, string workstationName)
        {
            LicenseID = licenseID;
            WorkstationName = workstationName;
        }

        // Guid.Empty when no licence was granted.
        public Guid LicenseID { get; private set; }
        public string WorkstationName { get; private set; }
    }

    // The program's licence check: asks the licence server once and keeps what it granted. Anything it did not grant is refused:
    // a refusal (or a failed request) leaves the unlicensed permissions (every feature off, no run type licensed).
    public class ApplicationLicensing
    {
        public const string ProductName = "CalMAN";

        public ApplicationLicensing(ILicenseServer server)
        {
            if (server == null)
                throw new ArgumentNullException(nameof(server));
            LicenseResponse response = null;
            try
            {
                response = server.RequestLicense(ProductName, Environment.MachineName);
            }
            catch (Exception ex)
            {
                AppLogger.WriteExceptionMessage(ex);
            }

            ServerMessage = response?.Message ?? "no answer from the licence server";
            if (response != null && response.Granted && response.Features != null)
            {
                LW = new LicenseWorkstation(response.LicenseID, Environment.MachineName);
                CurrentPermissions = new LicensePermissions(response.Features, RunTypeLicenses.FromNames(response.LicensedRunTypes));
                AppLogger.LogMessage(LoggingCategory.Information, "Licence granted: " + response.LicenseID);
            }
            else
            {
                LW = new LicenseWorkstation(Guid.Empty, Environment.MachineName);
                CurrentPermissions = LicensePermissions.Unlicensed();
                AppLogger.LogMessage(LoggingCategory.Warning, "Licence refused: " + ServerMessage);
            }
        }

        public LicenseWorkstation LW { get; private set; }

        // What the licence server answered (its message), or that it gave no answer.
        public string ServerMessage { get; private set; }

        public LicensePermissions CurrentPermissions { get; private set; }

        public bool IsLicensed { get { return LW.LicenseID != Guid.Empty; } }
    }
}
