using System;
using System.Collections.Generic;
using System.Linq;

namespace Cal.CalIO
{
    // The licence of one run type.
    public class RunTypeLicense
    {
        public RunTypeLicense(RunType runType, bool enabled)
        {
            RunType = runType;
            Enabled = enabled;
        }

        public RunType RunType { get; private set; }
        public bool Enabled { get; private set; }
    }

    // Every run type with whether the licence enables it.
    public class RunTypeLicenses
    {
        public RunTypeLicenses(IEnumerable<RunType> enabledRunTypes)
        {
            var enabled = new HashSet<RunType>(enabledRunTypes ?? Enumerable.Empty<RunType>());
            LicensedRunTypes = Enum.GetValues(typeof(RunType)).Cast<RunType>().Distinct()
                .ToDictionary(rt => rt, rt => new RunTypeLicense(rt, enabled.Contains(rt)));
        }

        public Dictionary<RunType, RunTypeLicense> LicensedRunTypes { get; private set; }

        // The licences for the run-type names a licence server granted (unknown names are ignored; null grants none).
        public static RunTypeLicenses FromNames(IEnumerable<string> names)
        {
            var enabled = new List<RunType>();
            foreach (var name in names ?? Enumerable.Empty<string>())
            {
                RunType rt;
                if (CalAppPlatform.AppUtility.EnumTryParse(name, out rt))
                    enabled.Add(rt);
            }
            return new RunTypeLicenses(enabled);
        }
    }
}
