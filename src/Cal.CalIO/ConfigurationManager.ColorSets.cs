using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace Cal.CalIO
{
    // The user colour sets (CGT patch sets), kept as MDFF files in the data folder's colour-set folder, one per set name.
    public partial class ConfigurationManager
    {
        private readonly object colorSetSync = new object();
        private List<CustomColorDefinitionSet> colorSets;

        public IReadOnlyList<CustomColorDefinitionSet> ColorSets
        {
            get
            {
                lock (colorSetSync)
                    return LoadColorSets().ToList();
            }
        }

        // Adds the set (replacing one of the same name) and stores it.
        public void AddColorSet(CustomColorDefinitionSet set)
        {
            if (set == null)
                throw new ArgumentNullException(nameof(set));
            lock (colorSetSync)
            {
                var sets = LoadColorSets();
                sets.RemoveAll(s => s.Name == set.Name);
                sets.Add(set);
                Directory.CreateDirectory(UsersFileInfo.ColorSetsDirPath);
                File.WriteAllText(ColorSetPath(set.Name), ToMDFF(set));
            }
        }

        // Removes the set of that name and its file; false when there was none.
        public bool RemoveColorSet(CustomColorDefinitionSet set)
        {
            if (set == null)
                throw new ArgumentNullException(nameof(set));
            lock (colorSetSync)
            {
                var removed = LoadColorSets().RemoveAll(s => s.Name == set.Name) > 0;
                if (File.Exists(ColorSetPath(set.Name)))
                    File.Delete(ColorSetPath(set.Name));
                return removed;
            }
        }

        private List<CustomColorDefinitionSet> LoadColorSets()
        {
            if (colorSets != null)
                return colorSets;
            colorSets = new List<CustomColorDefinitionSet>();
            if (Directory.Exists(UsersFileInfo.ColorSetsDirPath))
            {
                foreach (var file in Directory.GetFiles(UsersFileInfo.ColorSetsDirPath, "*.mdff"))
                {
                    try
                    {
                        colorSets.Add(new CustomColorDefinitionSet(file, false));
                    }
                    catch (InvalidDataException ex)
                    {
                        CalAppPlatform.AppLogger.WriteExceptionMessage(ex);
                    }
                }
            }
            return colorSets;
        }

        private string ColorSetPath(string name)
        {
            foreach (var c in Path.GetInvalidFileNameChars())
                name = name.Replace(c, '_');
            return Path.Combine(UsersFileInfo.ColorSetsDirPath, name + ".mdff");
        }

        // The set in MDFF text, patches in their current order.
        private static string ToMDFF(CustomColorDefinitionSet set)
        {
            var text = new StringBuilder();
            text.AppendLine("MDFF 1");
            text.AppendLine("DataRange " + set.DataRange.ToString(CultureInfo.InvariantCulture));
            foreach (var rgb in set.Patches)
                text.AppendLine(string.Join(" ", rgb.Take(3).Select(v => v.ToString("R", CultureInfo.InvariantCulture))));
            return text.ToString();
        }
    }
}
