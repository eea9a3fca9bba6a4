using System;
using System.Linq;

namespace CalAppPlatform
{
    // Small helpers shared by the whole program.
    public static class AppUtility
    {
        private static bool? _IsUnitTestRunning;

        // Parses an enum value by name (the exact name first, else case-insensitive: enums joined from other versions have
        // distinct values whose names differ only in case, e.g. ChartSubType.Luminance/LUMINANCE) or by its number;
        // false when the text names no defined value.
        public static bool EnumTryParse<T>(this string value, out T result) where T : struct
        {
            result = default(T);
            if (string.IsNullOrWhiteSpace(value))
                return false;
            T parsed;
            if (!Enum.TryParse(value.Trim(), false, out parsed) && !Enum.TryParse(value.Trim(), true, out parsed))
                return false;
            if (!Enum.IsDefined(typeof(T), parsed) && !IsFlagsCombination(parsed))
                return false;
            result = parsed;
            return true;
        }

        // True when the program runs inside a unit-test host (xunit); message boxes and telemetry are then skipped.
        public static bool IsUnitTestRunning
        {
            get
            {
                if (!_IsUnitTestRunning.HasValue)
                {
                    _IsUnitTestRunning = AppDomain.CurrentDomain.GetAssemblies()
                        .Any(a => a.FullName.StartsWith("xunit", StringComparison.OrdinalIgnoreCase));
                }
                return _IsUnitTestRunning.Value;
            }
            set { _IsUnitTestRunning = value; }
        }

        // Opens a file, folder or web address with the Linux desktop's opener (xdg-open on the PATH), for where Mono's shell
        // execution finds no handler; false on other systems or when it cannot be started.
        public static bool OpenWithDesktop(string target)
        {
            if (Environment.OSVersion.Platform != PlatformID.Unix || string.IsNullOrEmpty(target))
                return false;
            try
            {
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("xdg-open", "\"" + target + "\"") { UseShellExecute = false });
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        // Whether the computer runs on mains power: the system's answer, else (Mono on X11 has none) the kernel's power supplies.
        public static System.Windows.Forms.PowerLineStatus PowerLineStatus
        {
            get
            {
                try
                {
                    return System.Windows.Forms.SystemInformation.PowerStatus.PowerLineStatus;
                }
                catch (NotImplementedException)
                {
                    var supplies = new System.IO.DirectoryInfo("/sys/class/power_supply");
                    if (!supplies.Exists)
                        return System.Windows.Forms.PowerLineStatus.Unknown;
                    Func<System.IO.DirectoryInfo, string, string> read = (d, f) =>
                        System.IO.File.Exists(System.IO.Path.Combine(d.FullName, f)) ? System.IO.File.ReadAllText(System.IO.Path.Combine(d.FullName, f)).Trim() : "";
                    var mains = supplies.GetDirectories().Where(d => read(d, "type") != "Battery").ToList();
                    if (mains.Any(d => read(d, "online") == "1"))
                        return System.Windows.Forms.PowerLineStatus.Online;
                    return mains.Count > 0 ? System.Windows.Forms.PowerLineStatus.Offline : System.Windows.Forms.PowerLineStatus.Unknown;
                }
            }
        }

        private static bool IsFlagsCombination<T>(T value) where T : struct
        {
            if (!typeof(T).IsDefined(typeof(FlagsAttribute), false))
                return false;
            long bits = Convert.ToInt64(value);
            long all = 0;
            foreach (var v in Enum.GetValues(typeof(T)))
                all |= Convert.ToInt64(v);
            return (bits & ~all) == 0;
        }
    }
}
