using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace CalAppPlatform
{
    // The languages the program can show: one per string table present. The choice is kept in the preferences by whoever
    // listens to SelectedLanguageChanged (CalAppContext writes it to Preferences.language).
    public static class LanguageManager
    {
        public static event EventHandler SelectedLanguageChanged;

        public static IEnumerable<CultureInfo> SupportedLanguages
        {
            get
            {
                var list = new List<CultureInfo>();
                foreach (var name in Localizer.GetTableCultures())
                {
                    try
                    {
                        list.Add(CultureInfo.GetCultureInfo(name));
                    }
                    catch (CultureNotFoundException)
                    {
                        AppLogger.LogMessage(LoggingCategory.Warning, "Unknown culture for string table: " + name);
                    }
                }
                return list.OrderBy(c => c.Name).ToList();
            }
        }

        public static CultureInfo SelectedLanguage
        {
            get { return CultureInfo.GetCultureInfo(Localizer.CurrentCulture); }
        }

        public static void SetSelectedLanguage(CultureInfo language)
        {
            if (language == null)
                throw new ArgumentNullException(nameof(language));
            if (!SupportedLanguages.Any(l => l.Name == language.Name))
                throw new ArgumentException("No string table for language " + language.Name, nameof(language));
            Localizer.SetCulture(language.Name);
            SelectedLanguageChanged?.Invoke(null, EventArgs.Empty);
        }

        // Selects a language by name (as kept in the preferences); a name with no string table selects English.
        public static bool TrySelectLanguage(string name)
        {
            var lang = SupportedLanguages.FirstOrDefault(l => string.Equals(l.Name, name, StringComparison.OrdinalIgnoreCase));
            Localizer.SetCulture(lang?.Name ?? Localizer.DefaultCulture);
            return lang != null;
        }
    }
}
