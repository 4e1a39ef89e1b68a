/*
 * Declares a logging contract with four severity levels: Debug, Info, Warn and Error. Each level
 * has the same four overloads: a message, an exception, a message with its exception, and a format
 * string with arguments. How entries are written or filtered is left to implementers.
 */
using System;

namespace TORVOVO.Enterprise.Contracts
{
    /// <summary>
    /// Defines a basic logging interface, use error level logging to catch exceptions.
    /// </summary>
    public interface ILogger
    {
        #region debug

        void Debug(string message);
        void Debug(Exception ex);
        void Debug(string message, Exception ex);
        void DebugFormat(string format, params object[] args);

        #endregion

        #region info

        void Info(string message);
        void Info(Exception ex);
        void Info(string message, Exception ex);
        void InfoFormat(string format, params object[] args);

        #endregion

        #region warn

        void Warn(string message);
        void Warn(Exception ex);
        void Warn(string message, Exception ex);
        void WarnFormat(string format, params object[] args);

        #endregion

        #region error

        void Error(string message);
        void Error(Exception ex);
        void Error(string message, Exception ex);
        void ErrorFormat(string format, params object[] args);

        #endregion
    }
}
