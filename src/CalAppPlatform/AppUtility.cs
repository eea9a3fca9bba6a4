using System;
using System.Linq;

namespace CalAppPlatform
{
    // Small helpers shared by the whole program.
    public static class AppUtility
    {
        private static bool? _IsUnitTestRunning;

        // Parses an enum value by name (case-insensitive) or by its number; false when the text names no defined value.
        public static bool EnumTryParse<T>(this string value, out T result) where T : struct
        {
            result = default(T);
            if (string.IsNullOrWhiteSpace(value))
                return false;
            T parsed;
            if (!Enum.TryParse(value.Trim(), true, out parsed))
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
