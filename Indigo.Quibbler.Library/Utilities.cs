/*
 * Static logging and path helpers for the library. Log writes, when enabled, either to the Windows
 * Application event log or by appending to a text file. The target and the enabled flag are read
 * from app settings when the class is first used, with defaults of file and enabled, and can be
 * changed later through the public properties. The exception overload flattens the whole
 * inner-exception chain into one Error message, and failures while writing are swallowed.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Configuration;

namespace Indigo.Quibbler.Library
{
    internal class Utilities
    {
        public enum LogTargetType
        {
            EventLog,
            File
        }

        public enum MessageType
        {
            Information,
            Warning,
            Error
        }

        /// <summary>
        /// Also used as the event log source name.
        /// </summary>
        private static string _applicationName = "Universal News Reader";

        public static string ApplicationName
        {
            get { return Utilities._applicationName; }
            set { Utilities._applicationName = value; }
        }

        /// <summary>
        /// Static field initializers run in textual order when the class is first used, so the
        /// config is read once and never reread afterwards.
        /// </summary>
        private static LogTargetType _logTarget = _GetLogType();

        public static LogTargetType LogTarget
        {
            get { return Utilities._logTarget; }
            set { Utilities._logTarget = value; }
        }

        private static bool _isEnabled = _GetIsEnabled();

        public static bool IsEnabled
        {
            get { return Utilities._isEnabled; }
            set { Utilities._isEnabled = value; }
        }

        /// <summary>
        /// The path ends in a separator, so Path.GetDirectoryName in _WriteToFileLog returns the
        /// Logs folder itself rather than its parent.
        /// </summary>
        public static string LogsDirPath
        {
            get
            {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"Universal News Reader\Logs\");
            }
        }

        /// <summary>
        /// Same path as LibManager's fallback for a missing DataStorePath setting.
        /// </summary>
        public static string DataStorePath
        {
            get
            {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"Universal News Reader\DataStore\");
            }
        }

        public static void Log(string message)
        {
            Utilities.Log(message, MessageType.Information);
        }

        /// <summary>
        /// Example: an outer exception "A" wrapping "B" yields the message, then A's message and
        /// stack trace, then B's message and stack trace, all on separate lines.
        /// </summary>
        public static void Log(string message, Exception ex)
        {
            string messageBody = message;
            while (ex != null)
            {
                messageBody = messageBody + Environment.NewLine + ex.Message + Environment.NewLine + ex.StackTrace + Environment.NewLine;
                ex = ex.InnerException;
            }
            Utilities.Log(messageBody, MessageType.Error);
        }

        public static void Log(string message, MessageType messageType)
        {
            if (!IsEnabled)
            {
                return;
            }
            try
            {
                switch (LogTarget)
                {
                    case LogTargetType.EventLog:
                        _WriteToEventLog(message, messageType);
                        break;
                    case LogTargetType.File:
                        _WriteToFileLog(message, messageType);
                        break;
                }
            }
            catch
            {
                //Fail Silently
            }
        }
	
        public static string GetCurrentVersion()
        {
            return Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        /// <summary>
        /// A missing or non-boolean Log.Enable makes bool.Parse throw, which leaves logging
        /// enabled; only a value that parses to false turns it off.
        /// </summary>
        private static bool _GetIsEnabled()
        {
            try
            {
                return bool.Parse(ConfigurationSettings.AppSettings["Log.Enable"]);
            }
            catch
            { }
            return true;
        }

        /// <summary>
        /// Enum.Parse here is case-sensitive, so only "EventLog" or "File" match exactly. A missing
        /// or unknown value falls back to File.
        /// </summary>
        private static LogTargetType _GetLogType()
        {
            try
            {
                return (LogTargetType)Enum.Parse(typeof(LogTargetType), ConfigurationSettings.AppSettings["Log.Target"]);
            }
            catch
            { }
            return LogTargetType.File;
        }

        /// <summary>
        /// Registers the source in the Application log on first use. Without enough rights the
        /// check or registration throws, Log's catch swallows it, and the message is lost.
        /// </summary>
        private static void _WriteToEventLog(string message, MessageType messageType)
        {
            string sourceName = ApplicationName;
            string logName = "Application";

            if (!EventLog.SourceExists(sourceName))
            {
                EventLog.CreateEventSource(sourceName, logName);
            }
            // Information and any other message type are written as Information entries.
            switch (messageType)
            {
                case MessageType.Error: EventLog.WriteEntry(sourceName, message, EventLogEntryType.Error); break;
                case MessageType.Warning: EventLog.WriteEntry(sourceName, message, EventLogEntryType.Warning); break;
                default: EventLog.WriteEntry(sourceName, message, EventLogEntryType.Information); break;
            }

        }

        private static void _WriteToFileLog(string message, MessageType messageType)
        {
            string logsDirPath = Utilities.LogsDirPath;
            if (!Directory.Exists(logsDirPath))
            {
                Directory.CreateDirectory(logsDirPath);
            }
            string logFilePath = Path.GetDirectoryName(logsDirPath);
            logFilePath = Path.Combine(logFilePath, Assembly.GetExecutingAssembly().GetName().Name + ".log");
            // Each entry starts with a line break, followed by the local timestamp and the message
            // type, and is appended to <assembly name>.log in the Logs folder.
            message = String.Format("\r\n {0}: {1}: {2}", DateTime.Now, messageType, message);
            File.AppendAllText(logFilePath, message);
        }
    }
}
