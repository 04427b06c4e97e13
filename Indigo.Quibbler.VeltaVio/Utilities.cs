/*
 * A static logging helper that writes messages either to the Windows event log or to a log file
 * named after the executing assembly under the user's application data folder. Whether logging is
 * on, and which target it uses, are read from the appSettings keys Log.Enable and Log.Target when
 * the class is first used; both can be changed afterwards through the properties. Every Log
 * overload ends in Log(string, MessageType), which drops the message while logging is disabled and
 * swallows any error raised while writing it.
 */
using System.Diagnostics;
using System.Configuration;
using System.IO;

namespace Indigo.Quibbler.VeltaVio
{
    internal class Utilities
    {
        private static string _applicationName = "Universal News Reader";
        /// <summary>
        /// Parsed from Log.Target by enum name; a missing or unknown value gives File.
        /// </summary>
        private static LogTargetType _logTarget = _GetLogType();
        /// <summary>
        /// Parsed from Log.Enable with bool.Parse, so only true or false, in any case, are
        /// accepted; a missing or other value leaves logging on.
        /// </summary>
        private static bool _isEnabled = _GetIsEnabled();

        public static string ApplicationName
        {
            get { return _applicationName; }
            set { _applicationName = value; }
        }

        public static LogTargetType LogTarget
        {
            get { return _logTarget; }
            set { _logTarget = value; }
        }

        public static bool IsEnabled
        {
            get { return _isEnabled; }
            set { _isEnabled = value; }
        }

        public static string LogsDirPath
        {
            get
            {
                // Ends with a separator; _WriteToFileLog strips it with GetDirectoryName to get
                // the folder itself.
                return System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), @"Universal News Reader\Logs\");
            }
        }

        public static string DataStorePath 
        {
            get
            {
                return System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), @"Universal News Reader\DataStore\");
            }
        }

        public static void Log(string message)
        {
            Log(message, MessageType.Information);
        }

        /// <summary>
        /// Appends the message and stack trace of the exception and of each inner exception,
        /// outermost first, and logs the whole text as one Error entry.
        /// </summary>
        public static void Log(string message, System.Exception ex)
        {
            string errMessage = message;

            while (ex != null)
            {
                errMessage += System.Environment.NewLine + ex.Message + System.Environment.NewLine + ex.StackTrace + System.Environment.NewLine;
                ex = ex.InnerException;
            }
            Log(errMessage, MessageType.Error);
        }

        public static void Log(string message, MessageType messageType)
        {
            if(!IsEnabled)
            {
                return;
            }

            // Any exception from the writers, such as lacking the rights to create an event
            // source, is swallowed so that a logging failure does not reach the caller.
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
            }
        }

        public static string  GetCurrentVersion()
        {
            return System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        private static bool _GetIsEnabled()
        {
            try
            {
                return bool.Parse(ConfigurationSettings.AppSettings["Log.Enable"]);
            }
            catch
            {
            }

            return true;

            
        }

        private static LogTargetType _GetLogType()
        {
            try
            {
                return (LogTargetType)System.Enum.Parse(typeof(LogTargetType), ConfigurationSettings.AppSettings["Log.Target"]);
            }
            catch
            {
            }
            return LogTargetType.File;
        }

        private static void _WriteToEventLog(string message, MessageType messageType)
        {
            string sourceName = ApplicationName;
            string logname = "Application";
            // On first use the source is registered in the Application log; registering an event
            // source needs administrative rights.
            if (!EventLog.SourceExists(sourceName))
            {
                EventLog.CreateEventSource(sourceName, logname);
            }

            switch(messageType)
            {
                case MessageType.Error:
                    EventLog.WriteEntry(sourceName,message,EventLogEntryType.Error);
                    break;
                case MessageType.Warning:
                    EventLog.WriteEntry(sourceName,message,EventLogEntryType.Warning);
                    break;
                // Information, and any value without its own case, is written as an Information
                // entry.
                case MessageType.Information:
                default:
                    EventLog.WriteEntry(sourceName,message,EventLogEntryType.Information);
                    break;
            }

        }

        private static void _WriteToFileLog(string message, MessageType messageType)
        {
            string logsDirPath = LogsDirPath;

            if (!Directory.Exists(logsDirPath))
            {
                Directory.CreateDirectory(logsDirPath);
            }

            // GetDirectoryName of a path ending in a separator returns the folder itself, so
            // ...\Logs\ gives ...\Logs. The log file is then named after the executing assembly,
            // for example MyApp.log.
            string logFilePath = Path.GetDirectoryName(logsDirPath);

            logFilePath = Path.Combine(logFilePath, System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + ".log");

            // Each entry starts on a new line with the local time and the name of the message
            // type, before the text.
            message = string.Format("\r\n {0}: {1}: {2}",System.DateTime.Now,messageType,message);

            // AppendAllText creates the file if it is missing and opens and closes it once per
            // entry.
            File.AppendAllText(logFilePath, message);
        }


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

    }
}
