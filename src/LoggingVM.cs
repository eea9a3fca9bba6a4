/*
 * Presents the logger's level bitmask as seven bindable bool properties and lists the files in the
 * user's logging directory. Each getter tests one bit of Loader.Logger.LogLevel through
 * IsLevelEnabled. Each setter changes that bit through SetLogLevel and raises PropertyChanged only
 * when the value actually differs. The Warnings flag is also mirrored into the app context's
 * ShowDLLWarnings, both at construction and on every change.
 */
using Cal.CalIO;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace CalMAN_Workflow
{
    public class LoggingVM : INotifyPropertyChanged
    {
        /// <summary>
        /// Each level is a distinct power of two, so a level is one bit and any mix of levels is
        /// their sum, such as 5 for errors plus info.
        /// </summary>
        private const int Level_Errors = 1;
        private const int Level_Warnings = 2;
        private const int Level_Info = 4;
        private const int Level_Debug = 8;
        private const int Level_Comm = 16;
        private const int Level_Sockets = 32;
        private const int Level_UI_IO = 64;

        private ChildWindowBaseVM childWindowContext;

        /// <summary>
        /// Static, so it is filled by the first constructed instance and shared by all later ones.
        /// </summary>
        private static ErrorLog[] _LogFiles;

        public LoggingVM(ChildWindowBaseVM appContext)
        {
            childWindowContext = appContext;
            if(_LogFiles == null)
            {
                _LogFiles = GetCurrentErrorLogs();
            }
            // Copies the current warnings bit so the app context agrees with the logger before any
            // setter runs.
            childWindowContext.TheAppContext.ShowDLLWarnings = this.Warnings;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public bool Errors
        {
            get { return this.IsLevelEnabled(Level_Errors); }
            set
            {
                if (this.Errors != value)
                {
                    this.SetLogLevel(Level_Errors, value);
                    OnPropertyChanged(nameof(Errors));
                }
            }
        }

        public bool Warnings
        {
            get { return this.IsLevelEnabled(Level_Warnings); }
            set
            {
                if(this.Warnings != value)
                {
                    this.SetLogLevel(Level_Warnings, value);
                    childWindowContext.TheAppContext.ShowDLLWarnings = value;
                    OnPropertyChanged(nameof(Warnings));
                }
            }
        }

        public bool Info
        {
            get { return this.IsLevelEnabled(Level_Info); }
            set
            {
                if (this.Info != value)
                {
                    this.SetLogLevel(Level_Info, value);
                    OnPropertyChanged(nameof(Info));
                }
            }
        }

        public bool Debug
        {
            get { return this.IsLevelEnabled(Level_Debug); }
            set
            {
                if (this.Debug != value)
                {
                    this.SetLogLevel(Level_Debug, value);
                    OnPropertyChanged(nameof(Debug));
                }
            }
        }

        public bool Comm
        {
            get { return this.IsLevelEnabled(Level_Comm); }
            set
            {
                if (this.Comm != value)
                {
                    this.SetLogLevel(Level_Comm, value);
                    OnPropertyChanged(nameof(Comm));
                }
            }
        }
        public bool Sockets
        {
            get { return this.IsLevelEnabled(Level_Sockets); }
            set
            {
                if (this.Sockets != value)
                {
                    this.SetLogLevel(Level_Sockets, value);
                    OnPropertyChanged(nameof(Sockets));
                }
            }
        }
        public bool UI_IO
        {
            get { return this.IsLevelEnabled(Level_UI_IO); }
            set
            {
                if (this.UI_IO != value)
                {
                    this.SetLogLevel(Level_UI_IO, value);
                    OnPropertyChanged(nameof(UI_IO));
                }
            }
        }

        /// <summary>
        /// Rescans the logging directory on every read, independently of the static array.
        /// </summary>
        public ErrorLog[] LogFiles
        {
            get
            {
                return GetCurrentErrorLogs();
            }
        }

        private bool IsLevelEnabled(int levelToCheck)
        {
            // OR-ing in the bit leaves the mask unchanged only when the bit is already set. With a
            // mask of 5, checking warnings gives 5|2=7, which differs, so the result is false.
            return (childWindowContext.Loader.Logger.LogLevel | levelToCheck) == childWindowContext.Loader.Logger.LogLevel;
        }

        private void SetLogLevel(int levelToSet, bool enabled)
        {
            int currentFlags = childWindowContext.Loader.Logger.LogLevel;
            // The bit is checked before adding or subtracting, which makes the arithmetic act as a
            // set or a clear. Enabling warnings on 5 yields 7, disabling info on 7 yields 3, and
            // repeating either step leaves the mask as it is.
            if (enabled)
            {
                if (!this.IsLevelEnabled(levelToSet))
                {
                    currentFlags = currentFlags + levelToSet;
                }
            }
            else
            {
                if (this.IsLevelEnabled(levelToSet))
                {
                    currentFlags = currentFlags - levelToSet;
                }
            }
            childWindowContext.Loader.Logger.LogLevel = currentFlags;
        }

        private ErrorLog[] GetCurrentErrorLogs()
        {
            List<ErrorLog> logFiles = new List<ErrorLog>();

            // Files are ordered newest first by last write time. Any file removed between the
            // listing and the ErrorLog constructor makes that constructor throw.
            var dirErrorFiles = this.childWindowContext.TheConfigurationManager.UsersFileInfo.LoggingDir.GetFiles().OrderByDescending(FileInfo => FileInfo.LastWriteTime);
            foreach (var dirErrorFile in dirErrorFiles)
            {
                logFiles.Add(new ErrorLog(dirErrorFile));
            }
            return logFiles.ToArray();
        }

        private void OnPropertyChanged(string propertyName)
        {
            // Skips raising the event when nothing is subscribed.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
