using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace CalAppPlatform
{
    // The program's string tables: LOC(key) gives the text of the selected language, falling back to English, then to the key itself.
    // Tables are plain files "Strings.<culture>.txt" (KEY=text per line) in StringTableFolder (the program's folder by default).
    public class Localizer
    {
        public const string DefaultCulture = "en";
        private const string FilePrefix = "Strings.";
        private const string FileSuffix = ".txt";

        private static readonly object sync = new object();
        private static string _StringTableFolder;
        private static Dictionary<string, string> english;
        private static Dictionary<string, string> selected;
        private static string _CurrentCulture = DefaultCulture;

        // The one instance handed out by CalAppContext.Localizer.
        public static Localizer Instance { get; } = new Localizer();

        public static string StringTableFolder
        {
            get { return _StringTableFolder ?? AppDomain.CurrentDomain.BaseDirectory; }
            set
            {
                lock (sync)
                {
                    _StringTableFolder = value;
                    english = null;
                    selected = null;
                }
            }
        }

        public static string CurrentCulture
        {
            get { return _CurrentCulture; }
        }

        public static string LOC(string key)
        {
            if (string.IsNullOrEmpty(key))
                return key;
            lock (sync)
            {
                EnsureLoaded();
                string text;
                if (selected != null && selected.TryGetValue(key, out text))
                    return text;
                if (english.TryGetValue(key, out text))
                    return text;
                return key;
            }
        }

        // Instance form used through CalAppContext.Localizer: the text with {0}, {1}... filled in when arguments are given.
        public string LOC(string key, params object[] args)
        {
            string text = Localizer.LOC(key);
            return args == null || args.Length == 0 ? text : string.Format(text, args);
        }

        public static bool HasString(string key)
        {
            return LOC(key) != key;
        }

        // The text for a hardware error code: "DLL_ERROR_<Errors name>" if the table has it, else the generic "DLL_ERROR" text.
        public static string GetErrorDescription(int errorValue)
        {
            if (Enum.IsDefined(typeof(Errors), errorValue))
            {
                string key = "DLL_ERROR_" + ((Errors)errorValue).ToString();
                string text = LOC(key);
                if (text != key)
                    return text;
            }
            return LOC("DLL_ERROR").Replace("{0}", errorValue.ToString(CultureInfo.InvariantCulture));
        }

        // Switches the selected table; LanguageManager calls this.
        internal static void SetCulture(string cultureName)
        {
            lock (sync)
            {
                _CurrentCulture = string.IsNullOrEmpty(cultureName) ? DefaultCulture : cultureName;
                selected = null;
            }
        }

        internal static string GetTablePath(string cultureName)
        {
            return Path.Combine(StringTableFolder, FilePrefix + cultureName + FileSuffix);
        }

        // Culture names of the tables present in the folder.
        internal static IEnumerable<string> GetTableCultures()
        {
            var folder = StringTableFolder;
            if (!Directory.Exists(folder))
                yield break;
            foreach (var file in Directory.GetFiles(folder, FilePrefix + "*" + FileSuffix))
            {
                var name = Path.GetFileName(file);
                yield return name.Substring(FilePrefix.Length, name.Length - FilePrefix.Length - FileSuffix.Length);
            }
        }

        private static void EnsureLoaded()
        {
            if (english == null)
                english = ReadTable(GetTablePath(DefaultCulture));
            if (selected == null && _CurrentCulture != DefaultCulture)
                selected = ReadTable(GetTablePath(_CurrentCulture));
        }

        private static Dictionary<string, string> ReadTable(string path)
        {
            var table = new Dictionary<string, string>(StringComparer.Ordinal);
            if (!File.Exists(path))
                return table;
            foreach (var rawLine in File.ReadAllLines(path, Encoding.UTF8))
            {
                var line = rawLine.TrimStart();
                if (line.Length == 0 || line[0] == '#')
                    continue;
                int eq = line.IndexOf('=');
                if (eq <= 0)
                    continue;
                table[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Replace("\\n", Environment.NewLine);
            }
            return table;
        }
    }
}
