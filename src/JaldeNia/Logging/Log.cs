/*
 * Holds one log entry, stamping it with the local date and time as strings at the moment it is
 * created.
 */
using System;

namespace JaldeNia.Logging
{
    internal class Log
    {
        #region Public properties

        public string Message { get; set; }

        public string LogTime { get; set; }

        public string LogDate { get; set; }

        public LogLevel Level { get; set; }

        #endregion

        #region Constructor

        public Log(string message, LogLevel level)
        {
            Message = message;
            LogDate = DateTime.Now.ToString("yyyy-MM-dd");
            // hh is the 12-hour clock, so tt adds the AM/PM marker.
            LogTime = DateTime.Now.ToString("hh:mm:ss.fff tt");
            Level = level;
        }

        #endregion
    }
}
