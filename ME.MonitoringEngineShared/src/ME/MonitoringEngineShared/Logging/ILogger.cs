/*
 * Declares the logging contract: four levels, each with an enabled flag and overloads taking a
 * message, an exception, both, or a format string with arguments. Checking the flag first lets a
 * caller skip building a costly message when that level is off.
 */
using System;

namespace PrintEngine.Logging
{
  public interface ILogger
  {
    // Debug
    bool IsDebugEnabled { get; }
    void Debug(string message);
    void Debug(Exception ex);
    void Debug(string message, Exception ex);
    void DebugFormat(string format, params object[] args);

    // Info
    bool IsInfoEnabled { get; }
    void Info(string message);
    void Info(Exception ex);
    void Info(string message, Exception ex);
    void InfoFormat(string format, params object[] args);

    // Warning
    bool IsWarnEnabled { get; }
    void Warn(string message);
    void Warn(Exception ex);
    void Warn(string message, Exception ex);
    void WarnFormat(string format, params object[] args);

    // Error
    bool IsErrorEnabled { get; }
    void Error(string message);
    void Error(Exception ex);
    void Error(string message, Exception ex);
    void ErrorFormat(string format, params object[] args);
  }
}
