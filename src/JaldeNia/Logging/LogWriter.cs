/*
 * Appends log entries to a text file through one shared writer. Callers get the writer from
 * Instance, which on first use builds it, picks the log path and creates the static queue, so
 * every WriteToLog depends on Instance having run. Each WriteToLog queues a Log under a lock on
 * the queue and may flush the whole queue to the file. The finalizer flushes whatever is still
 * queued.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using PdfImageExtractor;

namespace JaldeNia.Logging
{
    internal class LogWriter
    {
        #region Singleton implementation

        private static LogWriter instance;
        private static readonly object instanceLock = new object();

        private LogWriter()
        {
            try
            {
                logPath = AppHelpers.GetUserFilePath("Log", "Log.txt");
            }
            catch (Exception)
            {
                // If the user path lookup throws, the log goes next to the entry assembly instead.
                logPath = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + "\\JaldeNiaLog.txt";
            }
        }

        ~LogWriter()
        {
            FlushLog();
        }

        public static LogWriter Instance
        {
            get {
                // Locked so that threads reading it at once on first use share one writer and
                // one queue.
                lock (instanceLock)
                {
                    if (instance == null)
                    {
                        instance = new LogWriter();

                        logQueue = new Queue<Log>();
                    }
                }

                return instance;
            }
        }

        #endregion

        #region Private fields

        private static int maxLogAge = 5; // seconds
        private static int queueSize = 3; // log records
        private static DateTime LastFlushed = DateTime.Now; // last log flush to log file time
        /// <summary>
        /// While this is true, every WriteToLog flushes at once, so the size and age limits above
        /// never decide a flush.
        /// </summary>
        private static bool InstantFlush = true;

        private static Queue<Log> logQueue;
        private static string logPath;

        #endregion

        #region Public methods

        public void WriteToLog(string message, LogLevel level)
        {
            lock (logQueue)
            {
                Log log = new Log(message, level);
                logQueue.Enqueue(log);

                // Order matters here: DoPeriodicFlush resets LastFlushed, so it runs and restarts
                // the timer only when neither earlier test has already forced a flush.
                if (InstantFlush || logQueue.Count >= queueSize || DoPeriodicFlush()) FlushLog();
            }
        }

        #endregion

        #region Private methods

        private bool DoPeriodicFlush()
        {
            // Periodic flushes (store logs in a file every 5 seconds)
            if ((DateTime.Now - LastFlushed).TotalSeconds >= maxLogAge)
            {
                LastFlushed = DateTime.Now;
                return true;
            }
            return false;
        }

        private void FlushLog()
        {
            if (logQueue.Count == 0) return;
        
            // Append mode creates the file if it is missing and keeps earlier entries; the file is
            // opened and closed once per flush.
            using (var stream = File.Open(logPath, FileMode.Append, FileAccess.Write))
            using (var writer = new StreamWriter(stream))
            {
                // Drains the queue in arrival order, writing the date and time, level and message
                // separated by tabs, then a separator line.
                while (logQueue.Count > 0)
                {
                    // Get record from queue
                    var LogRecord = logQueue.Dequeue();
        
                    // Write record to log file
                    writer.WriteLine(string.Format("{0} {1}\t{2}\t{3}",
                        LogRecord.LogDate, LogRecord.LogTime, LogRecord.Level, LogRecord.Message));
                    writer.WriteLine(new string('=', 50));
                }
            }
        }

        #endregion
    }
}
