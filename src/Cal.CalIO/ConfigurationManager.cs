using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Text.RegularExpressions;
using CalAppPlatform;

namespace Cal.CalIO
{
    // The program's configuration: the data folder (a setting: DataFolderOverride, else the CALMAN_DATA environment variable,
    // else "CalMAN" under the user's documents) with its files, the loader files beside the program, serial ports, CGT patch sets
    // and the cube file formats the program reads.
    public partial class ConfigurationManager
    {
        public const string DataFolderVariable = "CALMAN_DATA";

        private static readonly InputCubeFormat[] _InputCubeFormats =
        {
            new InputCubeFormat("Adobe/Resolve cube", ".cube"),
            new InputCubeFormat("Autodesk 3DL", ".3dl"),
            new InputCubeFormat("CalMAN CSV LUT", ".csv"),
        };

        public ConfigurationManager() : this(DefaultDataFolder, AppDomain.CurrentDomain.BaseDirectory)
        {
        }

        public ConfigurationManager(string dataFolder, string programFolder)
        {
            UsersFileInfo = new UsersFileInfo(dataFolder);
            LoaderFileInfo = new LoaderFileInfo(programFolder);
        }

        // Set by tests or the start to put the data folder elsewhere.
        public static string DataFolderOverride { get; set; }

        public static string DefaultDataFolder
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(DataFolderOverride))
                    return DataFolderOverride;
                var fromEnv = Environment.GetEnvironmentVariable(DataFolderVariable);
                if (!string.IsNullOrWhiteSpace(fromEnv))
                    return fromEnv;
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "CalMAN");
            }
        }

        public UsersFileInfo UsersFileInfo { get; private set; }

        public LoaderFileInfo LoaderFileInfo { get; private set; }

        public static IEnumerable<InputCubeFormat> InputCubeFormats { get { return _InputCubeFormats; } }

        // Patch-set name -> CSV file name (without extension), for the CSV files beside the displays configuration (the
        // program's Config folder: Hybrid_5, Lightning_LUT, Matrix_LUT, MatrixRamp ship there).
        public Dictionary<string, string> CGTPatchSets
        {
            get
            {
                var sets = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                var dir = Path.GetDirectoryName(LoaderFileInfo.DisplaysXmlPath);
                if (Directory.Exists(dir))
                {
                    foreach (var csv in Directory.GetFiles(dir, "*.csv"))
                    {
                        var name = Path.GetFileNameWithoutExtension(csv);
                        sets[name] = name;
                    }
                }
                // CubeCalibrationTypes.Lighting_LUT: the other spelling of Lightning_LUT.
                if (sets.ContainsKey("Lightning_LUT") && !sets.ContainsKey("Lighting_LUT"))
                    sets["Lighting_LUT"] = sets["Lightning_LUT"];
                return sets;
            }
        }

        // Serial port name -> port number; withAuto adds "Auto" (0) for "search every port".
        public Dictionary<string, int> SerialPorts(bool withAuto)
        {
            var ports = new Dictionary<string, int>();
            if (withAuto)
                ports.Add("Auto", 0);
            foreach (var name in SerialPort.GetPortNames().Distinct().OrderBy(n => n))
            {
                var digits = Regex.Match(name, @"(\d+)$");
                int number;
                if (digits.Success && int.TryParse(digits.Groups[1].Value, out number) && !ports.ContainsValue(number))
                    ports.Add(name, number);
            }
            return ports;
        }

        // Replaces the program's %NAME% folder variables, then the system's environment variables.
        public string ExpandEnvironmentVariables(string text)
        {
            if (string.IsNullOrEmpty(text))
                return text;
            var f = UsersFileInfo;
            text = text.Replace("%LICENSE%", f.LicensePath)
                .Replace("%CACHE%", f.LicenseCachePath)
                .Replace("%IDENTITY%", f.IdentityFilePath)
                .Replace("%SETTINGS%", f.SettingsFilePath)
                .Replace("%PROFILES%", f.ProfilesDirPath)
                .Replace("%COMPANY_INFO%", f.CompanyInfoPath)
                .Replace("%CALIBRATOR_INFO%", f.CalibratorInfoPath)
                .Replace("%LOGGING%", f.LoggingDir.FullName)
                .Replace("%CUST_WORKFLOWS%", f.CustWorkflowDirPath)
                .Replace("%CUST_REPORTS%", f.CustReportsDirPath)
                .Replace("%WORKFLOWS%", f.WorkflowDirPath)
                .Replace("%REPORTS%", f.ReportsDirPath)
                .Replace("%CDFXS%", f.CDFX_DirPath)
                .Replace("%LUTS%", f.LUT_DirPath)
                .Replace("%CALMAN_DATA%", f.DataFolder);
            return Environment.ExpandEnvironmentVariables(text);
        }
    }

    // A cube-LUT file format the program can read.
    public class InputCubeFormat
    {
        public InputCubeFormat(string name, string extension)
        {
            Name = name;
            Extension = extension;
        }

        public string Name { get; private set; }
        public string Extension { get; private set; }
        public string FileSearchFilter { get { return Name + " (*" + Extension + ")|*" + Extension; } }
    }
}
