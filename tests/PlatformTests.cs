using System;
using System.IO;
using System.Linq;
using Cal.CalDB;
using Cal.CalIO;
using CalAppPlatform;
using CalMAN.Stubs;
using Xunit;

namespace CalMAN.Tests
{
    // Changes process-wide state (string tables, language, log folder): runs alone.
    [CollectionDefinition("Platform", DisableParallelization = true)]
    public class PlatformCollection { }

    [Collection("Platform")]
    public class PlatformTests : IDisposable
    {
        private readonly string temp = Path.Combine(Path.GetTempPath(), "calman_platform_" + Guid.NewGuid().ToString("N"));

        public PlatformTests()
        {
            Directory.CreateDirectory(temp);
        }

        public void Dispose()
        {
            LanguageManager.TrySelectLanguage(Localizer.DefaultCulture);
            Localizer.StringTableFolder = null;
            AppLogger.Logger.LogFolder = null;
            Directory.Delete(temp, true);
        }

        // The shipped English table: beside the program, else in the source tree above the current or program folder.
        private static string ShippedTableFolder()
        {
            foreach (var start in new[] { AppDomain.CurrentDomain.BaseDirectory, Environment.CurrentDirectory })
            {
                for (var dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
                {
                    if (File.Exists(Path.Combine(dir.FullName, "Strings.en.txt")))
                        return dir.FullName;
                    var src = Path.Combine(dir.FullName, "src", "CalAppPlatform");
                    if (File.Exists(Path.Combine(src, "Strings.en.txt")))
                        return src;
                }
            }
            throw new FileNotFoundException("Strings.en.txt");
        }

        [Fact]
        public void Localizer_KnownKey_UnknownKey_AndLanguageChange()
        {
            File.Copy(Path.Combine(ShippedTableFolder(), "Strings.en.txt"), Path.Combine(temp, "Strings.en.txt"));
            File.WriteAllText(Path.Combine(temp, "Strings.fr.txt"), "# test table\nHISTORY=Historique\n");
            Localizer.StringTableFolder = temp;

            Assert.Equal("History", Localizer.LOC("HISTORY"));
            Assert.Equal("NO_SUCH_KEY_42", Localizer.LOC("NO_SUCH_KEY_42"));
            Assert.Equal("The file a.txt was written.", Localizer.LOC("FILE_WRITTEN").Replace("{0}", "a.txt"));
            Assert.Equal("Field \"x\" was not found.", Localizer.Instance.LOC("FIELD_NOT_FOUND", "x"));

            var names = LanguageManager.SupportedLanguages.Select(l => l.Name).ToList();
            Assert.Equal(new[] { "en", "fr" }, names);
            bool changed = false;
            EventHandler onChange = (s, e) => changed = true;
            LanguageManager.SelectedLanguageChanged += onChange;
            LanguageManager.SetSelectedLanguage(LanguageManager.SupportedLanguages.First(l => l.Name == "fr"));
            LanguageManager.SelectedLanguageChanged -= onChange;

            Assert.True(changed);
            Assert.Equal("fr", LanguageManager.SelectedLanguage.Name);
            Assert.Equal("Historique", Localizer.LOC("HISTORY"));
            Assert.Equal("Page", Localizer.LOC("PAGE"));           // missing in French: English
            Assert.Throws<ArgumentException>(() => LanguageManager.SetSelectedLanguage(System.Globalization.CultureInfo.GetCultureInfo("de")));
        }

        private CalAppContext StartApp()
        {
            return new CalAppContext(new Bootstrapper(new ConfigurationManager(temp, temp)), new ContextManager(), new LicenseServerStandIn());
        }

        [Fact]
        public void SettingsLanguageAndSession_SurviveRestart()
        {
            File.Copy(Path.Combine(ShippedTableFolder(), "Strings.en.txt"), Path.Combine(temp, "Strings.en.txt"));
            File.WriteAllText(Path.Combine(temp, "Strings.fr.txt"), "HISTORY=Historique\n");
            Localizer.StringTableFolder = temp;

            var app = StartApp();
            app.CurrentAppSettings.UI_Preferences.LeftPanelWidth = 321;
            LanguageManager.SetSelectedLanguage(LanguageManager.SupportedLanguages.First(l => l.Name == "fr"));
            app.NewDisplaySystem(true, "2", "3", false);
            Assert.Equal(1, app.CounterIncrement("runs"));
            app.Close();
            LanguageManager.TrySelectLanguage(Localizer.DefaultCulture);

            var again = StartApp();
            Assert.Equal(321, again.CurrentAppSettings.UI_Preferences.LeftPanelWidth);
            Assert.Equal("fr", again.CurrentAppSettings.UI_Preferences.language);
            Assert.Equal("Historique", Localizer.LOC("HISTORY"));
            Assert.Equal(6, again.ActiveCalibrationSession.Workstation.Displays.Count);
            Assert.Equal(2, again.CounterIncrement("runs"));
            Assert.False(again.LicensedFeatures.CurrentPermissions.Features.AutomatedControl);
            Assert.True(File.ReadAllText(again.Loader.Logger.CurrentLogFile).Contains("Licence refused"));
        }

        [Fact]
        public void CalibrationRecord_SurvivesRestart()
        {
            var files = new ConfigurationManager(temp, temp).UsersFileInfo;
            var db = new CalibrationDatabase(files);
            var session = db.NewSession();
            session.Name = "Lobby wall";
            session.Client.Name = "ACME";
            session.Client.Address.City = "Springfield";
            session.Client.Address.State = "OR";
            session.Calibrator.Name = "Pat";
            session.Workstation.Displays.Add(new DisplayRecord { Name = "Left", Row = 0, Col = 0 });
            session.Workstation.Displays.Add(new DisplayRecord { Name = "Right", Row = 0, Col = 1 });
            session.Workstation.SelectedDisplay = session.Workstation.Displays[1];
            session.Display = session.Workstation.SelectedDisplay;
            session.CalibrationFileNameFullPath = Path.Combine(temp, "lobby.calwf");
            var path = db.SaveCalibration(session);

            var db2 = new CalibrationDatabase(new ConfigurationManager(temp, temp).UsersFileInfo);
            Assert.Equal(new[] { path }, db2.Calibrations.ToArray());
            var loaded = db2.LoadCalibration(path);
            Assert.Equal("Lobby wall", loaded.Name);
            Assert.Equal(Path.Combine(temp, "lobby.calwf"), loaded.CalibrationFileNameFullPath);
            Assert.Equal("ACME", loaded.Client.Name);
            Assert.Equal("Springfield, OR", loaded.Client.Address.CityStateZip);
            Assert.Equal(new[] { "Left", "Right" }, loaded.Workstation.Displays.Select(d => d.Name).ToArray());
            Assert.Equal(1, loaded.Workstation.SelectedDisplay.Col);
            Assert.Equal("Right", loaded.Display.Name);

            var next = db2.NewSession();                       // identity, calibrator and workstation carry over
            Assert.Equal("Pat", next.Calibrator.Name);
            Assert.Equal("Right", next.Workstation.SelectedDisplay.Name);
        }

        [Fact]
        public void LicenceStandIn_Refuses_EverythingUnlicensed()
        {
            var licensing = new ApplicationLicensing(new LicenseServerStandIn());
            var permissions = licensing.CurrentPermissions;

            Assert.False(licensing.IsLicensed);
            Assert.False(permissions.Features.AutomatedControl);
            Assert.False(permissions.Features.IsDeveloperLicense);
            Assert.NotEmpty(permissions.RunTypes.LicensedRunTypes);
            Assert.True(Enum.GetValues(typeof(RunType)).Cast<RunType>().All(rt => permissions.RunTypes.LicensedRunTypes.ContainsKey(rt)));
            Assert.DoesNotContain(permissions.RunTypes.LicensedRunTypes.Values, l => l.Enabled);
        }
    }
}
