using System;
using Cal.CalIO;

namespace CalAppPlatform
{
    // The feature switches a licence grants.
    public class LicenseFeatures
    {
        public bool AutomatedControl { get; set; }
        public bool IsDeveloperLicense { get; set; }
    }

    // What the program may do under the current licence: its features and its licensed run types.
    public class LicensePermissions
    {
        public LicensePermissions(LicenseFeatures features, RunTypeLicenses runTypes)
        {
            Features = features ?? throw new ArgumentNullException(nameof(features));
            RunTypes = runTypes ?? throw new ArgumentNullException(nameof(runTypes));
        }

        public LicenseFeatures Features { get; private set; }

        public RunTypeLicenses RunTypes { get; private set; }

        // No feature, every run type listed and disabled.
        public static LicensePermissions Unlicensed()
        {
            return new LicensePermissions(new LicenseFeatures(), RunTypeLicenses.FromNames(null));
        }
    }
}
