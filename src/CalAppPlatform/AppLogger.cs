using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;

namespace CalAppPlatform
{
    public enum LoggingCategory
    {
        Error,
        Warning,
        WARN = Warning,
        Information,
        Actions,
        ThreadedWorkManager,
        ConfigXML,
        IO,
        CommandSet
    }

    public enum UI_IO_DebugDevice
    {
        Console,
        LogFile
    }

    // The program's log: one text file a day in the logging folder of the data folder (read back by LoggingVM).
    // Which categories are written is set by LogWriter.LogLevel (bits: 1 errors, 2 warnings, 4 info, 8 debug, 16 comm, 32 sockets, 64 UI IO).
    public static class AppLogger
    {
        public static LogWriter Logger { get; } = new LogWriter();

        public static void LogMessage(LoggingCategory category, string message)
        {
            Logger.Write(LevelOf(category), category.ToString(), message);
        }

        public static void WriteExceptionMessage(Exception ex)
        {
            if (ex == null)
                return;
            Logger.Write(LogWriter.Level_Errors, "Exception", ex.ToString());
        }

        public static void WriteDebugMessage(UI_IO_DebugDevice device, string message)
        {
            if (device == UI_IO_DebugDevice.Console)
                Console.Error.WriteLine(message);
            Logger.Write(LogWriter.Level_UI_IO, "UI_IO", message);
        }

        internal static int LevelOf(LoggingCategory category)
        {
            switch (category)
            {
                case LoggingCategory.Error: return LogWriter.Level_Errors;
                case LoggingCategory.Warning: return LogWriter.Level_Warnings;
                case LoggingCategory.Information: return LogWriter.Level_Info;
                case LoggingCategory.IO:
                case LoggingCategory.CommandSet: return LogWriter.Level_Comm;
                default: return LogWriter.Level_Debug;
            }
        }
    }

    // Writes log lines to the day's file in LogFolder, filtered by LogLevel.
    public class LogWriter
    {
        public const int Level_Errors = 1;
        public const int Level_Warnings = 2;
        public const int Level_Info = 4;
        public const int Level_Debug = 8;
        public const int Level_Comm = 16;
        public const int Level_Sockets = 32;
        public const int Level_UI_IO = 64;

        private readonly object sync = new object();

        public int LogLevel { get; set; } = Level_Errors | Level_Warnings | Level_Info;

        // Set by ConfigurationManager to UsersFileInfo.LoggingDir; nothing is written to disk while it is null.
        public string LogFolder { get; set; }

        public string CurrentLogFile
        {
            get
            {
                return LogFolder == null ? null
                    : Path.Combine(LogFolder, "CalMAN_" + DateTime.Now.ToString("yyyyMMdd", CultureInfo.InvariantCulture) + ".log");
            }
        }

        public void Write(int level, string category, string message)
        {
            if ((LogLevel & level) == 0)
                return;
            string line = string.Format(CultureInfo.InvariantCulture, "{0:yyyy-MM-dd HH:mm:ss.fff}\t{1}\t{2}", DateTime.Now, category, message);
            Trace.WriteLine(line);
            var file = CurrentLogFile;
            if (file == null)
                return;
            lock (sync)
            {
                try
                {
                    Directory.CreateDirectory(LogFolder);
                    File.AppendAllText(file, line + Environment.NewLine);
                }
                catch (IOException ex)
                {
                    Trace.WriteLine("Log write failed: " + ex.Message);
                }
                catch (UnauthorizedAccessException ex)
                {
                    Trace.WriteLine("Log write failed: " + ex.Message);
                }
            }
        }
    }
}
