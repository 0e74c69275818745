/*
 * Wraps a log4net ILog so that logging calls work whether or not logging was configured. Each ILog
 * member forwards to the wrapped logger. When nothing is wrapped, the level checks return false
 * and the logging calls return without doing anything, and only Logger throws. DefaultLog serves a
 * single shared instance: InitDefaultLog configures log4net and builds it around a named logger,
 * while reading DefaultLog first builds one around nothing. The shared instance is set only once,
 * so InitDefaultLog must run before any code reads DefaultLog, or it throws
 * AlreadyInitializedException and logging stays silent.
 */
using System;
using log4net;
using log4net.Core;
using log4net.Config;

namespace Daldemex.WTN.Utility
{
    public class Log : ILog
    {
        /// <summary>
        /// Null means an unconfigured wrapper whose calls are ignored.
        /// </summary>
        private ILog _log;
        /// <summary>
        /// Once set, it is never replaced.
        /// </summary>
        private static Log _defaultLog;

        /// <summary>
        /// Init default log by providing a unique logfileName
        /// </summary>
        public static void InitDefaultLog(string logfileName, string name="root")
        {
            if (Log._defaultLog == null)
            {
                // The log file name is stored as a global context property before the
                // configuration is read, so appender settings that refer to the LogName property
                // can see it when XmlConfigurator.Configure builds them from the application's
                // configuration file.
                log4net.GlobalContext.Properties["LogName"] = logfileName;
                XmlConfigurator.Configure();

                // Wraps the logger with the given name, root by default; a second call throws
                // instead of reconfiguring.
                Log._defaultLog = new Log(LogManager.GetLogger(name));
            }
            else
            {
                throw new AlreadyInitializedException();
            }
        }

        /// <summary>
        /// get default log
        /// </summary>
        public static ILog DefaultLog 
        {
            get
            {
                if (Log._defaultLog == null)
                {
                    // Falls back to an unconfigured wrapper, so callers always get a usable ILog
                    // that discards everything.
                    Log._defaultLog = new Log(null);
                }

                return Log._defaultLog;
            }
        }

        #region ILog Members

        /// <summary>
        /// Public, so an instance can wrap any ILog; passing null yields a wrapper that ignores all
        /// calls.
        /// </summary>
        public Log(ILog log)
        {
            _log = log;
        }

        /// <summary>
        /// The ILog members are explicit implementations, reachable only through an ILog reference
        /// such as the one DefaultLog returns; a variable typed Log exposes only Logger.
        /// </summary>
        bool ILog.IsDebugEnabled
        {
            get 
            {
                // Reporting false when nothing is wrapped lets callers skip building messages that
                // would be discarded anyway.
                if (_log == null) return false;
                return _log.IsDebugEnabled;
            }

        }

        bool ILog.IsErrorEnabled
        {
            get
            {
                if (_log == null) return false;
                return _log.IsErrorEnabled;
            }
        }

        bool ILog.IsFatalEnabled
        {
            get
            {
                if (_log == null) return false;
                return _log.IsFatalEnabled;
            }
        }

        bool ILog.IsInfoEnabled
        {
            get
            {
                if (_log == null) return false;
                return _log.IsInfoEnabled;
            }
        }

        bool ILog.IsWarnEnabled
        {
            get
            {
                if (_log == null) return false;
                return _log.IsWarnEnabled;
            }
        }

        public ILogger Logger
        {
            get 
            { 
                // Unlike the other members, this throws NotInitializedException when nothing is
                // wrapped, since there is no underlying logger to return.
                if (_log == null) throw new NotInitializedException();
                return _log.Logger; 
            }
        }

        void ILog.Debug(object message, Exception exception)
        {
            // The wrapped logger is checked on every call, so a Log built with null stays silent
            // for its whole lifetime.
            if (_log == null) return;
            _log.Debug(message, exception);
        }

        void ILog.Debug(object message)
        {
            if (_log == null) return;
            _log.Debug(message);
        }

        void ILog.DebugFormat(IFormatProvider provider, string format, params object[] args)
        {
            if (_log == null) return;
            // Format arguments are handed on unformatted; when nothing is wrapped, no formatting
            // happens at all.
            _log.DebugFormat(provider, format, args);
        }

        void ILog.DebugFormat(string format, object arg0, object arg1, object arg2)
        {
            if (_log == null) return;
            _log.DebugFormat(format, arg0, arg1, arg2);
        }

        void ILog.DebugFormat(string format, object arg0, object arg1)
        {
            if (_log == null) return;
            _log.DebugFormat(format, arg0, arg1);
        }

        void ILog.DebugFormat(string format, object arg0)
        {
            if (_log == null) return;
            _log.DebugFormat(format, arg0);
        }

        void ILog.DebugFormat(string format, params object[] args)
        {
            if (_log == null) return;
            _log.DebugFormat(format, args);
        }

        void ILog.Error(object message, Exception exception)
        {

            if (_log == null) return;
            // This overload is the one SerialCommunicationService uses to report a failed Start
            // together with its exception.
            _log.Error(message, exception);
        }

        void ILog.Error(object message)
        {
            if (_log == null) return;
            // Rs485CommandController and the serial services log through this overload with
            // messages already built as strings.
            _log.Error(message);
        }

        void ILog.ErrorFormat(IFormatProvider provider, string format, params object[] args)
        {
            if (_log == null) return;
            _log.ErrorFormat(provider, format, args);
        }

        void ILog.ErrorFormat(string format, object arg0, object arg1, object arg2)
        {
            if (_log == null) return;
            _log.ErrorFormat(format, arg0, arg1, arg2);
        }

        void ILog.ErrorFormat(string format, object arg0, object arg1)
        {
            if (_log == null) return;
            _log.ErrorFormat(format, arg0, arg1);
        }

        void ILog.ErrorFormat(string format, object arg0)
        {
            if (_log == null) return;
            _log.ErrorFormat(format, arg0);
        }

        void ILog.ErrorFormat(string format, params object[] args)
        {
            if (_log == null) return;
            _log.ErrorFormat(format, args);
        }

        void ILog.Fatal(object message, Exception exception)
        {
            if (_log == null) return;
            _log.Fatal(message, exception);
        }

        void ILog.Fatal(object message)
        {
            if (_log == null) return;
            _log.Fatal(message);
        }

        void ILog.FatalFormat(IFormatProvider provider, string format, params object[] args)
        {
            if (_log == null) return;
            _log.FatalFormat(provider, format, args);
        }

        void ILog.FatalFormat(string format, object arg0, object arg1, object arg2)
        {
            if (_log == null) return;
            _log.FatalFormat(format, arg0, arg1, arg2);
        }

        void ILog.FatalFormat(string format, object arg0, object arg1)
        {
            if (_log == null) return;
            _log.FatalFormat(format, arg0, arg1);
        }

        void ILog.FatalFormat(string format, object arg0)
        {
            if (_log == null) return;
            _log.FatalFormat(format, arg0);
        }

        void ILog.FatalFormat(string format, params object[] args)
        {
            if (_log == null) return;
            _log.FatalFormat(format, args);
        }

        void ILog.Info(object message, Exception exception)
        {
            if (_log == null) return;
            _log.Info(message, exception);
        }

        void ILog.Info(object message)
        {
            if (_log == null) return;
            _log.Info(message);
        }

        void ILog.InfoFormat(IFormatProvider provider, string format, params object[] args)
        {
            if (_log == null) return;
            _log.InfoFormat(provider, format, args);
        }

        void ILog.InfoFormat(string format, object arg0, object arg1, object arg2)
        {
            if (_log == null) return;
            _log.InfoFormat(format, arg0, arg1, arg2);
        }

        void ILog.InfoFormat(string format, object arg0, object arg1)
        {
            if (_log == null) return;
            _log.InfoFormat(format, arg0, arg1);
        }

        void ILog.InfoFormat(string format, object arg0)
        {
            if (_log == null) return;
            _log.InfoFormat(format, arg0);
        }

        void ILog.InfoFormat(string format, params object[] args)
        {
            if (_log == null) return;
            _log.InfoFormat(format, args);
        }

        void ILog.Warn(object message, Exception exception)
        {
            if (_log == null) return;
            _log.Warn(message, exception);
        }

        void ILog.Warn(object message)
        {
            if (_log == null) return;
            // The manual flow control service reports port failures here, with the exception text
            // joined into the message rather than passed separately.
            _log.Warn(message);
        }

        void ILog.WarnFormat(IFormatProvider provider, string format, params object[] args)
        {
            if (_log == null) return;
            _log.WarnFormat(provider, format, args);
        }

        void ILog.WarnFormat(string format, object arg0, object arg1, object arg2)
        {
            if (_log == null) return;
            _log.WarnFormat(format, arg0, arg1, arg2);
        }

        void ILog.WarnFormat(string format, object arg0, object arg1)
        {
            if (_log == null) return;
            _log.WarnFormat(format, arg0, arg1);
        }

        void ILog.WarnFormat(string format, object arg0)
        {
            if (_log == null) return;
            _log.WarnFormat(format, arg0);
        }

        void ILog.WarnFormat(string format, params object[] args)
        {
            if (_log == null) return;
            _log.WarnFormat(format, args);
        }

        #endregion
    }
}
