/*
 * Adapts a log4net ILog to the ILogger contract, sending each call to the matching Debug, Info,
 * Warn or Error method of the wrapped logger. Every method first filters its input and returns
 * without logging on a blank message or format, a null exception, or a format call with no
 * arguments. The overloads that take both a message and an exception log nothing if either one is
 * missing. The format overloads build the text with string.Format before handing it on.
 */
using System;
using log4net;
using TORVOVO.Enterprise.Contracts;

namespace TORVOVO.Enterprise.Logging
{
    public class EnterpriseClientLogger : ILogger
    {
        /// <summary>
        /// Fixed text used as the message when only an exception is passed, so log4net still gets a
        /// message to print ahead of the exception details.
        /// </summary>
        private const string ExceptionMessage = "An Exception occured:";
        private readonly ILog _logger;

        public EnterpriseClientLogger(ILog logger)
        {
            // A null logger is rejected here, so every method below can call _logger without
            // checking it.
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public void Debug(string message)
        {
            // Null, empty and whitespace-only messages are all dropped, so a call like Debug("
            // ") writes nothing.
            if (string.IsNullOrWhiteSpace(message))
            {
                return;
            }

            _logger.Debug(message);
        }

        public void Debug(Exception ex)
        {
            if (ex == null)
            {
                return;
            }

            // log4net receives the fixed text as the message and the exception as a separate
            // argument, so the exception's details are kept.
            _logger.Debug(ExceptionMessage, ex);
        }

        public void Debug(string message, Exception ex)
        {
            if (string.IsNullOrWhiteSpace(message))
            {
                return;
            }

            // A non-blank message with a null exception is dropped here, not logged on its own;
            // call Debug(string) to log the message alone.
            if (ex == null)
            {
                return;
            }

            _logger.Debug(message, ex);
        }

        public void DebugFormat(string format, params object[] args)
        {
            if (string.IsNullOrWhiteSpace(format))
            {
                return;
            }

            // A format call without arguments logs nothing, even when the format has no
            // placeholders, so DebugFormat("Started") writes no entry.
            if (args == null || args.Length == 0)
            {
                return;
            }

            // string.Format throws FormatException when a placeholder index has no argument, e.g.
            // "{1}" with one argument; nothing here catches it, so it reaches the caller.
            string formattedMessage = string.Format(format, args);
            _logger.Debug(formattedMessage);
        }

        public void Info(string message)
        {
            if (string.IsNullOrWhiteSpace(message))
            {
                return;
            }

            _logger.Info(message);
        }

        public void Info(Exception ex)
        {
            if (ex == null)
            {
                return;
            }

            // Same pattern as the Debug overloads, at Info level.
            _logger.Info(ExceptionMessage, ex);
        }

        public void Info(string message, Exception ex)
        {
            if (string.IsNullOrWhiteSpace(message))
            {
                return;
            }

            if (ex == null)
            {
                return;
            }

            _logger.Info(message, ex);
        }

        public void InfoFormat(string format, params object[] args)
        {
            if (string.IsNullOrWhiteSpace(format))
            {
                return;
            }

            // Empty or null args skip the entry, as in DebugFormat.
            if (args == null || args.Length == 0)
            {
                return;
            }

            string formattedMessage = string.Format(format, args);
            _logger.Info(formattedMessage);
        }

        public void Warn(string message)
        {
            if (string.IsNullOrWhiteSpace(message))
            {
                return;
            }

            _logger.Warn(message);
        }

        public void Warn(Exception ex)
        {
            if (ex == null)
            {
                return;
            }

            // Warn-level counterpart of Debug(Exception), using the same fixed message.
            _logger.Warn(ExceptionMessage, ex);
        }

        public void Warn(string message, Exception ex)
        {
            if (string.IsNullOrWhiteSpace(message))
            {
                return;
            }

            if (ex == null)
            {
                return;
            }

            _logger.Warn(message, ex);
        }

        public void WarnFormat(string format, params object[] args)
        {
            if (string.IsNullOrWhiteSpace(format))
            {
                return;
            }

            if (args == null || args.Length == 0)
            {
                return;
            }

            string formattedMessage = string.Format(format, args);
            _logger.Warn(formattedMessage);
        }

        public void Error(string message)
        {
            if (string.IsNullOrWhiteSpace(message))
            {
                return;
            }

            _logger.Error(message);
        }

        public void Error(Exception ex)
        {
            if (ex == null)
            {
                return;
            }

            _logger.Error(ExceptionMessage, ex);
        }

        public void Error(string message, Exception ex)
        {
            if (string.IsNullOrWhiteSpace(message))
            {
                return;
            }

            // Error entries also need both parts; a message without an exception is dropped.
            if (ex == null)
            {
                return;
            }

            _logger.Error(message, ex);
        }

        public void ErrorFormat(string format, params object[] args)
        {
            if (string.IsNullOrWhiteSpace(format))
            {
                return;
            }

            if (args == null || args.Length == 0)
            {
                return;
            }

            // Formatting happens before the call to log4net, so the text is built here whether or
            // not Error level is enabled.
            string formattedMessage = string.Format(format, args);
            _logger.Error(formattedMessage);
        }
    }
}
