/*
 * Event data for a log entry: a level, a message and an optional exception, each kept in a private
 * field behind a plain get/set property with no checks.
 */
using System;

namespace evdaro.AdditionalTimingLibrary.OptiExchange
{
    public class LogEventArgs : EventArgs
    {
        LogLevels logLevel;
        string message;
        Exception exception;


        public LogLevels LogLevel
        {
            get { return this.logLevel; }
            set { this.logLevel = value; }
        }

        public string Message
        {
            get { return this.message; }
            set { this.message = value; }
        }

        public Exception Exception
        {
            get { return this.exception; }
            set { this.exception = value; }
        }
    }
}
