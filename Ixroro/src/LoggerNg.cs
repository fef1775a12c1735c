/*
 * Static logger that writes each entry as one line through System.Diagnostics.Trace, to a file
 * listener set up by Init. Init must run first: it resets the level to INFO, sets the separator
 * and the file, and throws if the file's folder is missing. Info, Warn and Error always write;
 * only Debug is filtered by Niveau. LoggerItem turns a tab-separated line back into its fields.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace Ixroro
{
    public static class Logger
    {
        public enum Level
        {
            INFO,
            WARN,
            ERR,
            EXPT,
            DEBG
        };

        private static string _logFilename;
        private static char _separator;
        private static TextWriterTraceListener _txtWriterListener;

        public static Level Niveau { get; set; }


        /// <summary>
        /// With the default tab, Info("Main", "start") writes the timestamp, INFO, [Main] and
        /// start, separated by tabs; Trace sends it to every registered listener.
        /// </summary>
        private static void WriteEntry(string module, string type, string msg)
        {
            Trace.WriteLine(string.Format("{0}{1}{2}{1}[{3}]{1}{4}", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), _separator,
                type, module, msg));
        }

        public static void ClearLog()
        {
            if (_logFilename != null)
            {
                // The listener is detached and closed before the delete so that its handle on the
                // file is released.
                Trace.Listeners.Remove(_txtWriterListener);
                Trace.Flush();
                _txtWriterListener.Close();
                _txtWriterListener.Dispose();
                try
                {
                    // If the delete throws IOException, no new listener is added, so the warning
                    // and later entries reach only the other Trace listeners; other exception
                    // types, such as UnauthorizedAccessException, propagate.
                    File.Delete(_logFilename);
                    _txtWriterListener = new TextWriterTraceListener(_logFilename);
                    Trace.Listeners.Add(_txtWriterListener);
                    Trace.AutoFlush = true;
                }
                catch (IOException ex)
                {
                    Warn("Logger.ClearLog", "Impossible d'effacer le log." + ex.Message);
                }
            }
        }

        public static void Debug(string module, string msg)
        {
            // Init sets Niveau to INFO, so debug lines appear only once a caller sets Niveau to
            // DEBG.
            if (Niveau == Level.DEBG)
                WriteEntry(module, "DEBG", msg);
        }

        public static void Error(string module, string msg)
        {
            WriteEntry(module, "ERR ", msg);
        }

        public static void Error(string module, Exception ex)
        {
            // Only the exception message is logged; the stack trace and inner exceptions are
            // dropped.
            WriteEntry(module, "EXPT", ex.Message);
        }
        public static string GetFilename()
        {
            return _logFilename;
        }

        public static void Info(string module, string msg)
        {
            WriteEntry(module, "INFO", msg);
        }

        public static void Init(string logFileName, char separator = '\t')
        {
            Niveau = Level.INFO;
            _separator = separator;
            _logFilename = null;
            var fi = new FileInfo(logFileName);
            if (Directory.Exists(fi.DirectoryName))
            {
                _txtWriterListener = new TextWriterTraceListener(logFileName);
                Trace.Listeners.Add(_txtWriterListener);
                Trace.AutoFlush = true;
                _logFilename = logFileName;
                return;
            }

            // Simplist error reporting : File unreachable
            throw new Exception("Logger : Le chemin d'accés pour le fichier log : " + logFileName + " est introuvable.");
        }

        public static void Warn(string module, string msg)
        {
            WriteEntry(module, "WARN", msg);
        }
    }

    public class LoggerItem
    {
        DateTime _dateHeure;

        public LoggerItem(string logLine)
        {
            // Splits on tab whatever separator Logger was given, so only lines written with the
            // default separator parse into fields.
            var items = logLine.Split('\t');
            try
            {
                DateHeure = DateTime.MinValue;
                // TryParse writes straight into the field behind DateHeure and leaves it at
                // DateTime.MinValue when the text is not a date.
                DateTime.TryParse(items[0], out _dateHeure);
                // An unknown level tag makes Enum.Parse throw, and a line with fewer than four
                // fields throws on indexing. For example, the line "hello" fails at items[1], so
                // the catch marks it EXPT, keeps the whole line as Message and leaves Module null.
                // Module keeps the brackets that WriteEntry puts around it.
                Niveau = (Logger.Level)Enum.Parse(typeof(Logger.Level), items[1]);
                Module = items[2];
                Message = items[3];
            }
            catch (Exception)
            {
                Niveau = Logger.Level.EXPT;
                Message = logLine;
            }
        }

        public DateTime DateHeure { get { return _dateHeure; } set { _dateHeure = value; } }
        public string Message { get; set; }
        public string Module { get; set; }
        public Logger.Level Niveau { get; set; }
    }

}
