/*
 * Implements ILogger with fixed level flags, where only debug reports as enabled, and routes every
 * Info, Warn and Error call through guard checks into the matching Debug or DebugFormat overload.
 * The Debug overloads end after their own guard checks without producing output, so calls through
 * this class leave no record. Which null or blank arguments stop a call early differs slightly
 * from one overload to another.
 */
using System;

namespace PrintEngine.Logging;

// this is a default logger for process that don't use external logger. it's not ver user friendly so it is preferred to suppoly external logger when possible
public sealed class DefaultLogger : ILogger
{
    /// <summary>
    /// Returns true if this instance is in debug mode.
    /// </summary>
    public bool IsDebugEnabled => true;

    /// <summary>
    /// Returns true if this instance is logging informations.
    /// </summary>
    public bool IsInfoEnabled => false;

    /// <summary>
    /// Returns true if this instance is logging warnings.
    /// </summary>
    public bool IsWarnEnabled => false;

    /// <summary>
    /// Returns true if this instance is logging errors.
    /// </summary>
    public bool IsErrorEnabled => false;

    public void Debug(string message)
    {
        if (string.IsNullOrWhiteSpace(message))
        {
            return;
        }
    }

    public void Debug(Exception ex)
    {
        if (ex == null)
        {
            return;
        }
    }

    /// <summary>
    /// Checks only the message; a null exception still passes this guard, unlike the Info, Warn and
    /// Error overloads taking a message and an exception, which stop on either.
    /// </summary>
    public void Debug(string message, Exception ex)
    {
        if (string.IsNullOrWhiteSpace(message))
        {
            return;
        }
    }

    /// <summary>
    /// Returns early when format is blank or args are null or empty; for example,
    /// DebugFormat("Ready") ends at the second check.
    /// </summary>
    public void DebugFormat(string format, params object[] args)
    {
        if (string.IsNullOrWhiteSpace(format))
        {
            return;
        }

        if ((args == null) || (args.Length == 0))
        {
            return;
        }
    }

    #region ILogger Members

    /// <summary>
    /// Info("started") passes the guard and calls Debug("started"), which repeats the same blank
    /// check; Info("  ") returns at once.
    /// </summary>
    public void Info(string message)
    {
        if (string.IsNullOrWhiteSpace(message))
        {
            return;
        }

        Debug(message);
    }

    public void Info(Exception ex)
    {
        if (ex == null)
        {
            return;
        }

        Debug(ex);
    }

    /// <summary>
    /// Both guards must pass before forwarding, so Info("failed", null) returns without reaching
    /// Debug.
    /// </summary>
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

        Debug(message, ex);
    }

    /// <summary>
    /// Repeats the DebugFormat guards before forwarding; InfoFormat("{0}", 5) reaches DebugFormat
    /// with one argument.
    /// </summary>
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

        DebugFormat(format, args);
    }

    /// <summary>
    /// Same routing as Info: a non-blank message goes to Debug(string).
    /// </summary>
    public void Warn(string message)
    {
        if (string.IsNullOrWhiteSpace(message))
        {
            return;
        }

        Debug(message);
    }

    public void Warn(Exception ex)
    {
        if (ex == null)
        {
            return;
        }

        Debug(ex);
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

        Debug(message, ex);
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

        DebugFormat(format, args);
    }
    #endregion

    #region IApplicationLogger Members

    /// <summary>
    /// Error follows the same pattern; none of these methods consult IsErrorEnabled or the other
    /// level flags.
    /// </summary>
    public void Error(string message)
    {
        if (string.IsNullOrWhiteSpace(message))
        {
            return;
        }

        Debug(message);
    }

    public void Error(Exception ex)
    {
        if (ex == null)
        {
            return;
        }

        Debug(ex);
    }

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

        Debug(message, ex);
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

        DebugFormat(format, args);
    }
    #endregion
}
