/*
 * Adapts a log4net ILog to the ILogger interface, giving callers level checks plus Debug, Info,
 * Warn and Error writes, each in message-only, exception-only, message-with-exception and format
 * forms. Each write first drops blank messages, and null exceptions where one is expected. It then
 * passes the text through Decorate, which prefixes the calling class, method and source line when
 * debug symbols supply a line number. ServiceLocatorExtension.CreateLogger builds the instances.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using log4net;
using PrintEngine.Logging;

namespace TORVOVO.Core
{
    internal sealed class Log4NetLogger : ILogger
    {
        private const string ExceptionMessage = "An Exception occured:";
        private readonly ILog _logger;

        internal Log4NetLogger(ILog logger)
        {
            // A null ILog would only fail on the first write, so the constructor rejects it up
            // front.
            if (logger == null) throw new ArgumentNullException(nameof(logger));
            _logger = logger;
        }

        /// <summary>
        /// The four Is*Enabled properties forward straight to log4net, so callers can skip building
        /// costly messages for disabled levels.
        /// </summary>
        public bool IsDebugEnabled => _logger.IsDebugEnabled;

        public bool IsInfoEnabled => _logger.IsInfoEnabled;

        public bool IsWarnEnabled => _logger.IsWarnEnabled;

        public bool IsErrorEnabled => _logger.IsErrorEnabled;

        #region Debug

        public void Debug(string message)
        {
            if (string.IsNullOrWhiteSpace(message)) return;

            _logger.Debug(Decorate(message));
        }

        public void Debug(Exception ex)
        {
            if (ex == null) return;

            // With no message of its own, the exception is logged under the fixed ExceptionMessage
            // text, still decorated with the caller's location.
            _logger.Debug(Decorate(ExceptionMessage), ex);
        }

        public void Debug(string message, Exception ex)
        {
            // Both checks must pass: a blank message or a null exception makes the whole call log
            // nothing, not even the other half.
            if (string.IsNullOrWhiteSpace(message)) return;
            if (ex == null) return;

            _logger.Debug(Decorate(message), ex);
        }

        public void DebugFormat(string format, params object[] args)
        {
            if (string.IsNullOrWhiteSpace(format)) return;
            // A format call with no arguments logs nothing, even when the format string alone is a
            // full message. string.Format throws FormatException when a placeholder index exceeds
            // the argument count.
            if (args == null || args.Length == 0) return;


            var message = string.Format(format, args);
            _logger.Debug(Decorate(message));
        }

        #endregion


        #region Info
        public void Info(string message)
        {
            if (string.IsNullOrWhiteSpace(message)) return;

            _logger.Info(Decorate(message));
        }

        public void Info(Exception ex)
        {
            if (ex == null) return;

            _logger.Info(Decorate(ExceptionMessage), ex);
        }

        public void Info(string message, Exception ex)
        {
            if (string.IsNullOrWhiteSpace(message)) return;
            if (ex == null) return;

            _logger.Info(Decorate(message), ex);
        }

        public void InfoFormat(string format, params object[] args)
        {
            if (string.IsNullOrWhiteSpace(format)) return;
            if (args == null || args.Length == 0) return;


            var message = string.Format(format, args);
            _logger.Info(Decorate(message));
        }
        #endregion


        #region Warn

        public void Warn(string message)
        {
            if (string.IsNullOrWhiteSpace(message)) return;

            _logger.Warn(Decorate(message));
        }

        public void Warn(Exception ex)
        {
            if (ex == null) return;

            _logger.Warn(Decorate(ExceptionMessage), ex);
        }

        public void Warn(string message, Exception ex)
        {
            if (string.IsNullOrWhiteSpace(message)) return;
            if (ex == null) return;

            _logger.Warn(Decorate(message), ex);
        }

        public void WarnFormat(string format, params object[] args)
        {
            if (string.IsNullOrWhiteSpace(format)) return;
            if (args == null || args.Length == 0) return;


            var message = string.Format(format, args);
            _logger.Warn(Decorate(message));
        }
        #endregion


        #region Error

        public void Error(string message)
        {
            if (string.IsNullOrWhiteSpace(message)) return;

            _logger.Error(Decorate(message));
        }

        public void Error(Exception ex)
        {
            if (ex == null) return;

            _logger.Error(Decorate(ExceptionMessage), ex);
        }

        public void Error(string message, Exception ex)
        {
            if (string.IsNullOrWhiteSpace(message)) return;
            if (ex == null) return;

            _logger.Error(Decorate(message), ex);
        }

        public void ErrorFormat(string format, params object[] args)
        {
            if (string.IsNullOrWhiteSpace(format)) return;
            if (args == null || args.Length == 0) return;


            var message = string.Format(format, args);
            _logger.Error(Decorate(message));
        }

        #endregion


        private string Decorate(string message)
        {
            if (string.IsNullOrWhiteSpace(message)) return message;

            // Skips two frames. Frame 0 is Decorate and frame 1 is the public
            // Debug/Info/Warn/Error method, so frame 2 is the code that called the logger. This
            // holds only while Decorate is called directly from those methods.
            var frame = new StackFrame(2, true);
            var line = frame.GetFileLineNumber();
            if (line > 0)
            {
                var method = frame.GetMethod();

                return $"Class: {method.DeclaringType.FullName}|Method: {method.Name}()|Line#: {line}|Message: {message}";
            }

            return message;
        }


    }

}
