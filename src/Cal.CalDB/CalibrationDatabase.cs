using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CalAppPlatform;

namespace Cal.CalDB
{
    // The calibration records, kept as plain XML files in the data folder: the identity (Identity.xml), the calibrator
    // (CalibratorInfo.xml), the workstation with its displays (Workstation.xml) and one record file per saved calibration
    // session in the calibrations folder (the session's own data file, CalibrationFileNameFullPath, is the workflow's business).
    public class CalibrationDatabase
    {
        public const string CalibrationExtension = ".calx.xml";

        private readonly UsersFileInfo files;

        public CalibrationDatabase(UsersFileInfo usersFiles)
        {
            files = usersFiles ?? throw new ArgumentNullException(nameof(usersFiles));
            Directory.CreateDirectory(files.CalibrationsDirPath);
        }

        // Names the record columns (set by the application context to its DB_Localizer).
        public IDB_Localizer Localizer { get; set; }

        public string CalibrationsFolder { get { return files.CalibrationsDirPath; } }

        // The saved calibration files, newest first.
        public IEnumerable<string> Calibrations
        {
            get
            {
                return new DirectoryInfo(files.CalibrationsDirPath).GetFiles("*" + CalibrationExtension)
                    .OrderByDescending(f => f.LastWriteTimeUtc).Select(f => f.FullName).ToList();
            }
        }

        // A new session for this workstation, its identity and calibrator.
        public TemporaryCalibration NewSession()
        {
            var session = new TemporaryCalibration { Name = "Calibration " + DateTime.Now.ToString("yyyy-MM-dd HHmm") };
            session.UseContacts(LoadContact(files.IdentityFilePath), LoadContact(files.CalibratorInfoPath));
            session.UseWorkstation(LoadWorkstation());
            session.Display = session.Workstation.SelectedDisplay;
            return session;
        }

        public WorkstationRecord LoadWorkstation()
        {
            var record = ReadOrNull<WorkstationRecord>(files.WorkstationFilePath) ?? new WorkstationRecord { Name = Environment.MachineName };
            record.FilePath = files.WorkstationFilePath;
            return record;
        }

        // Saves the session record (to its record file, else to a new file named after it in the calibrations folder),
        // with the identity, calibrator and workstation files. Returns the record file.
        public string SaveCalibration(TemporaryCalibration session)
        {
            if (session == null)
                throw new ArgumentNullException(nameof(session));
            var path = session.RecordFilePath ?? NewCalibrationPath(session.Name);
            session.LastSaved = DateTime.Now;
            CalXML_Writer.WriteXMLString(path, session);
            session.RecordFilePath = path;
            SaveRecords(session);
            AppLogger.LogMessage(LoggingCategory.Information, "Calibration saved: " + path);
            return path;
        }

        // Saves what a session shares with the next ones: the identity, calibrator and workstation files.
        public void SaveRecords(TemporaryCalibration session)
        {
            CalXML_Writer.WriteXMLString(files.IdentityFilePath, session.IdentityXML);
            CalXML_Writer.WriteXMLString(files.CalibratorInfoPath, session.CalibratorXML);
            session.WorkstationXML.FilePath = files.WorkstationFilePath;
            session.Workstation.SaveChanges();
        }

        // A new workstation record (a new display system) that saves to the workstation file.
        public WorkstationRecord NewWorkstation(string name)
        {
            return new WorkstationRecord { Name = name, FilePath = files.WorkstationFilePath };
        }

        public TemporaryCalibration LoadCalibration(string path)
        {
            var session = ReadOrNull<TemporaryCalibration>(path);
            if (session == null)
                throw new FileNotFoundException("Calibration file not found", path);
            session.RecordFilePath = Path.GetFullPath(path);
            session.WorkstationXML.FilePath = files.WorkstationFilePath;
            return session;
        }

        // The distinct clients of the saved sessions, by name.
        public IEnumerable<IClient> GetClients()
        {
            return Calibrations.Select(p => ReadOrNull<TemporaryCalibration>(p)).Where(c => c != null && !string.IsNullOrEmpty(c.Client.Name))
                .GroupBy(c => c.Client.Name).Select(g => g.First().Client).ToList();
        }

        private string NewCalibrationPath(string name)
        {
            var safe = new string((string.IsNullOrWhiteSpace(name) ? "Calibration" : name)
                .Select(ch => Path.GetInvalidFileNameChars().Contains(ch) ? '_' : ch).ToArray());
            var path = Path.Combine(files.CalibrationsDirPath, safe + CalibrationExtension);
            for (int i = 2; File.Exists(path); i++)
                path = Path.Combine(files.CalibrationsDirPath, safe + " (" + i + ")" + CalibrationExtension);
            return path;
        }

        private static ContactRecord LoadContact(string path)
        {
            return ReadOrNull<ContactRecord>(path) ?? new ContactRecord();
        }

        private static T ReadOrNull<T>(string path) where T : class
        {
            try
            {
                return CalXML_Writer.GetSerializedData<T>(path);
            }
            catch (InvalidOperationException ex)
            {
                AppLogger.WriteExceptionMessage(ex);
                return null;
            }
        }
    }
}
