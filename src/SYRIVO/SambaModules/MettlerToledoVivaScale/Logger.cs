/*
 * Writes timestamped text entries to log files under the user's documents folder. It prefers a
 * SambaPOS5 subfolder and falls back to the documents folder itself when that subfolder is
 * missing. The three Log overloads build a level tag and message, adding the exception type and
 * its full ToString for the exception forms, and all go through WriteLogEntry, which checks the
 * folder and then appends. SambaLog, LogRoot, Dump and Custom write to other targets directly. The
 * folder choice is static state shared by every caller.
 */
using System;
using System.IO;
using System.Text;

namespace SYRIVO.SambaModules.MettlerToledoVivaScale
{
    public static class Logger
    {
        private static readonly string _logFileName = "scale_log.txt";
        private static readonly string _myDocuments = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
        private static readonly string _sambaDocuments = Path.Combine(_myDocuments, "SambaPOS5");
        private static readonly string _sambaLogFile = Path.Combine(_sambaDocuments, "log.txt");
        /// <summary>
        /// These start in the SambaPOS5 folder. LoggingFolderCheck moves them to the documents
        /// folder when that subfolder is missing, and nothing moves them back if the subfolder
        /// appears later.
        /// </summary>
        private static string _logFolder = _sambaDocuments;
        private static string _logFile = Path.Combine(_sambaDocuments, _logFileName);

        public enum Level
        {
            Debug,
            Error,
            Fatal,
            Fine,
            Info,
            None,
            Severe,
            Warning
        }

        public static void Log(Level level, string logText)
        {
            // For example, Log(Level.Info, "ready") produces "[INFO]  ready" plus a newline, and
            // WriteLogEntry then puts the timestamp in front.
            WriteLogEntry($"[{level.ToString().ToUpper()}]  {logText}{Environment.NewLine}");
        }

        public static void Log(Level level, Exception e)
        {
            var exMessage = new StringBuilder();
            exMessage.AppendLine($"[{level.ToString().ToUpper()}]  [{e.GetType()}]");
            exMessage.AppendLine(e.ToString());
            exMessage.AppendLine(string.Empty);
            WriteLogEntry(exMessage.ToString());
        }

        public static void Log(Level level, string logText, Exception e)
        {
            var exMessage = new StringBuilder();
            exMessage.AppendLine($"[{level.ToString().ToUpper()}]  {logText} - [{e.GetType()}]");
            exMessage.AppendLine(e.ToString());
            exMessage.AppendLine(string.Empty);
            WriteLogEntry(exMessage.ToString());
        }

        public static void LogRoot(Level level, string logText)
        {
            var logTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
            File.AppendAllText("c:/log.txt", logTime + "  " + "[" + level.ToString().ToUpper() + "]  " + logText + Environment.NewLine);
        }

        public static void Dump(string fileName, string dumpText)
        {
            LoggingFolderCheck();
            File.WriteAllText(Path.Combine(_logFolder, fileName), dumpText);
        }

        public static void Custom(string fileNameWithPath, string dumpText)
        {
            File.WriteAllText(fileNameWithPath, dumpText);
        }

        public static void SambaLog(string logText)
        {
            if (Directory.Exists(_sambaDocuments))
            {
                var logTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                // Unlike the Log overloads, the level is written as "Debug", not upper-cased.
                File.AppendAllText(_sambaLogFile, $"{logTime}  [{Level.Debug}]  {logText}{Environment.NewLine}");
            }
            else
            {
                // With no SambaPOS5 folder, the text goes to the normal log, which
                // LoggingFolderCheck will have placed in the documents folder.
                Log(Level.Debug, logText);
            }
        }

        private static void LoggingFolderCheck()
        {
            if (!Directory.Exists(_sambaDocuments))
            {
                // Dump and WriteLogEntry both call this first, so the fallback path is set before
                // any write.
                _logFolder = _myDocuments;
                _logFile = Path.Combine(_myDocuments, _logFileName);
            }
        }

        private static void WriteLogEntry(string logText)
        {
            LoggingFolderCheck();

            // The timestamp is taken once, so every retry writes the same time.
            var logTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
            var isLocked = true;
            var tries = 0;
            // Up to five attempts are made and every exception is swallowed. If all five fail, the
            // entry is dropped without any error reaching the caller.
            while (isLocked && tries < 5)
            {
                try
                {
                    tries++;
                    File.AppendAllText(_logFile, logTime + "  " + logText);
                    isLocked = false;
                }
                catch
                {

                }
            }
        }
    }
}
