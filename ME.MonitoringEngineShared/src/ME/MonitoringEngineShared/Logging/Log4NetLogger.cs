using System;
using System.Diagnostics;
using System.Reflection;
using log4net;

namespace PrintEngine.Logging;

/// <summary>
/// ILogger adapter over log4net. Every message is prefixed with the caller's class, method and line
/// when symbols are available.
/// </summary>
public sealed class Log4NetLogger : ILogger
{
    private const string ExceptionMessage = "An Exception occured:";

    private readonly ILog _logger;

    /// <summary>
    /// Ctor
    /// </summary>
    /// <param name="logger">Log4Net object to delegate log calls to.</param>
    public Log4NetLogger(ILog logger)
    {
        // Fails fast, so that no later log call can hit a null delegate.
        if (logger == null)
        {
            throw new ArgumentNullException(nameof(logger));
        }

        _logger = logger;
    }

    /// <summary>
    /// Returns true if this instance is in debug mode.
    /// </summary>
    public bool IsDebugEnabled => _logger.IsDebugEnabled;

    /// <summary>
    /// Returns true if this instance is logging informations.
    /// </summary>
    public bool IsInfoEnabled => _logger.IsInfoEnabled;

    /// <summary>
    /// Returns true if the underlying logger is logging warnings.
    /// </summary>
    public bool IsWarnEnabled => _logger.IsWarnEnabled;

    /// <summary>
    /// Returns true if the underlying logger is logging errors.
    /// </summary>
    public bool IsErrorEnabled => _logger.IsErrorEnabled;

    /// <summary>
    /// Delegates <see cref="ILog.Debug(object)"/> method.
    /// </summary>
    /// <param name="message">The message.</param>
    public void Debug(string message)
    {
        // Blank messages are dropped silently rather than logged.
        if (string.IsNullOrWhiteSpace(message))
        {
            return;
        }

        _logger.Debug(Decorate(message));
    }

    /// <summary>
    /// Delegates <see cref="ILog.Debug(object, Exception)"/> method.
    /// </summary>
    /// <param name="ex">The exception to be logged</param>
    public void Debug(Exception ex)
    {
        if (ex == null)
        {
            return;
        }

        _logger.Debug(Decorate(ExceptionMessage), ex);
    }

    /// <summary>
    /// Delegates <see cref="ILog.Debug(object, Exception)"/> method.
    /// </summary>
    /// <param name="message">The message.</param>
    /// <param name="ex">The exception.</param>
    public void Debug(string message, Exception ex)
    {
        // Both a message and an exception are required; if either is missing, nothing is logged,
        // not even the other.
        if (string.IsNullOrWhiteSpace(message))
        {
            return;
        }

        if (ex == null)
        {
            return;
        }
        _logger.Debug(Decorate(message), ex);
    }

    public void DebugFormat(string format, params object[] args)
    {
        if (string.IsNullOrWhiteSpace(format))
        {
            return;
        }

        // A call without arguments is dropped entirely, even if the format holds plain text.
        if ((args == null) || (args.Length == 0))
        {
            return;
        }

        // Throws FormatException if the placeholders in format exceed the number of args.
        var message = string.Format(format, args);
        _logger.Debug(Decorate(message));
    }

    #region ILogger Members

    /// <summary>
    /// Delegates <see cref="ILog.Info(object)"/> method.
    /// </summary>
    /// <param name="message">The message.</param>
    public void Info(string message)
    {
        if (string.IsNullOrWhiteSpace(message))
        {
            return;
        }

        _logger.Info(Decorate(message));
    }

    /// <summary>
    /// Delegates <see cref="ILog.Info(object, Exception)"/> method.
    /// </summary>
    /// <param name="ex">The exception.</param>
    public void Info(Exception ex)
    {
        if (ex == null)
        {
            return;
        }

        _logger.Info(Decorate(ExceptionMessage), ex);
    }

    /// <summary>
    /// Delegates <see cref="ILog.Info(object, Exception)"/> method.
    /// </summary>
    /// <param name="message">The message.</param>
    /// <param name="ex">The exception.</param>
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
        _logger.Info(Decorate(message), ex);
    }

    public void InfoFormat(string format, params object[] args)
    {
        if (string.IsNullOrWhiteSpace(format))
        {
            return;
        }

        if ((args == null) || (args.Length == 0))
        {
            return;
        }

        var message = string.Format(format, args);
        _logger.Info(Decorate(message));
    }

    /// <summary>
    /// Delegates <see cref="ILog.Warn(object)"/> method.
    /// </summary>
    /// <param name="message">The message.</param>
    public void Warn(string message)
    {
        if (string.IsNullOrWhiteSpace(message))
        {
            return;
        }

        _logger.Warn(Decorate(message));
    }

    /// <summary>
    /// Delegates <see cref="ILog.Warn(object, Exception)"/> method.
    /// </summary>
    /// <param name="ex">The exception.</param>
    public void Warn(Exception ex)
    {
        if (ex == null)
        {
            return;
        }

        _logger.Warn(Decorate(ExceptionMessage), ex);
    }

    /// <summary>
    /// Delegates <see cref="ILog.Warn(object, Exception)"/> method.
    /// </summary>
    /// <param name="message">The message.</param>
    /// <param name="ex">The exception.</param>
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
        _logger.Warn(Decorate(message), ex);
    }

    public void WarnFormat(string format, params object[] args)
    {
        if (string.IsNullOrWhiteSpace(format))
        {
            return;
        }

        if ((args == null) || (args.Length == 0))
        {
            return;
        }

        var message = string.Format(format, args);
        _logger.Warn(Decorate(message));
    }
    #endregion

    #region IApplicationLogger Members

    /// <summary>
    /// Delegates <see cref="ILog.Error(object)"/> method.
    /// </summary>
    /// <param name="message">The message.</param>
    public void Error(string message)
    {
        if (string.IsNullOrWhiteSpace(message))
        {
            return;
        }

        _logger.Error(Decorate(message));
    }

    /// <summary>
    /// Delegates <see cref="ILog.Error(object, Exception)"/> method.
    /// </summary>
    /// <param name="ex">The exception.</param>
    public void Error(Exception ex)
    {
        if (ex == null)
        {
            return;
        }

        _logger.Error(Decorate(ExceptionMessage), ex);
    }

    /// <summary>
    /// Delegates <see cref="ILog.Error(object, Exception)"/> method.
    /// </summary>
    /// <param name="message">The message.</param>
    /// <param name="ex">The exception.</param>
    public void Error(string message, Exception ex)
    {
        if (string.IsNullOrWhiteSpace(message))
        {
            return;
        }

        if (ex == null)
        {
            return;
        }

        _logger.Error(Decorate(message), ex);
    }

    public void ErrorFormat(string format, params object[] args)
    {
        if (string.IsNullOrWhiteSpace(format))
        {
            return;
        }

        if ((args == null) || (args.Length == 0))
        {
            return;
        }

        var message = string.Format(format, args);
        _logger.Error(Decorate(message));
    }
    #endregion

    /// <summary>
    /// Must be called directly from a public log method. The frame depth of 2 assumes the stack
    /// Decorate, then the log method, then the user code.
    /// </summary>
    private string Decorate(string message)
    {
        if (string.IsNullOrWhiteSpace(message))
        {
            return message;
        }

        // Frame 2 is the caller of the public log method. Adding any wrapper layer would shift it
        // and report the wrong site.
        var sf = new StackFrame(2, true);

        var lineNumber = sf.GetFileLineNumber();

        // The line number is 0 when no PDB is available. In that case the message passes through
        // undecorated.
        if (lineNumber > 0)
        {
            var mb = sf.GetMethod();

            // DeclaringType can be null for dynamic methods, which would make this throw.
            return string.Format("Class: {0}|Method: {1}()|Line#: {2}|Message: {3}", mb.DeclaringType.FullName, mb.Name, lineNumber, message);
        }

        return message;
    }
}
