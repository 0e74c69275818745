using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Text;
using evdaro.Assorted;

namespace evdaro.Logging
{
    /// <summary>
    /// Writes log entries to "name_yyyy-MM-dd.log" in its folder, a new file each day. Entries are written at once
    /// and under one lock, so lines from several threads never mix. A failing write (disk full, file locked) goes to
    /// System.Diagnostics.Trace instead of throwing.
    /// </summary>
    public class Logging
    {
        static readonly object fileLock = new object();

        readonly string folder;
        readonly string name;

        /// <summary>
        /// The program's main log, set by the constructor with setAsDefault; null until then.
        /// </summary>
        public static Logging DefaultLogging { get; private set; }

        /// <summary>
        /// Logs into <paramref name="folder"/> (created when missing) under <paramref name="name"/>; with
        /// <paramref name="setAsDefault"/> this instance becomes DefaultLogging. The synchronization object is not
        /// needed for writing, since the file access is locked.
        /// </summary>
        public Logging(ISynchronizeInvoke synchronizationObject, string folder, string name, bool setAsDefault)
        {
            if (string.IsNullOrEmpty(folder))
                throw new ArgumentException("A log folder is needed.", nameof(folder));
            this.folder = folder;
            this.name = string.IsNullOrEmpty(name) ? "Log" : name;
            Directory.CreateDirectory(folder);
            if (setAsDefault)
                DefaultLogging = this;
        }

        /// <summary>
        /// Logs an information entry; with <paramref name="trace"/> it also goes to System.Diagnostics.Trace.
        /// </summary>
        public void Log(string text, bool trace)
        {
            Log(LogTypes.Information, text, null, null, trace);
        }

        /// <summary>
        /// Logs an exception entry: the text, then the exception with its inner exceptions and stack traces.
        /// <paramref name="source"/>, when given, is named in the entry.
        /// </summary>
        public void Log(string text, Exception exception, object source = null, bool trace = true)
        {
            Log(LogTypes.Exception, text, exception, source, trace);
        }

        /// <summary>
        /// Logs an entry of the given type; <paramref name="source"/>, when given, is named in the entry.
        /// </summary>
        public void Log(LogTypes type, string text, object source, bool trace)
        {
            Log(type, text, null, source, trace);
        }

        /// <summary>
        /// Appends the line as it is (no time or type) to today's file.
        /// </summary>
        public void LogLine(string line)
        {
            string file = Path.Combine(folder, name + "_" + DateTime.Now.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + ".log");
            try
            {
                lock (fileLock)
                {
                    Directory.CreateDirectory(folder);
                    File.AppendAllText(file, (line ?? "") + System.Environment.NewLine, Encoding.UTF8);
                }
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                System.Diagnostics.Trace.WriteLine("Log write to " + file + " failed (" + e.Message + "): " + line);
            }
        }

        void Log(LogTypes type, string text, Exception exception, object source, bool trace)
        {
            var entry = new StringBuilder();
            entry.Append(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture)).Append(" [").Append(type).Append("] ");
            if (source != null)
                entry.Append(source).Append(": ");
            entry.Append(text);
            if (exception != null)
                entry.Append(System.Environment.NewLine).Append(exception.ToCombinedString("    ", true, int.MaxValue));
            LogLine(entry.ToString());
            if (trace)
                System.Diagnostics.Trace.WriteLine(entry.ToString());
        }
    }
}
