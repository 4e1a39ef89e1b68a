/*
 * Implements the contracts logger interface with methods that return without writing anything, so
 * a client given this logger produces no log output. Info, Warn and Error each forward to the
 * Debug overload with the same parameters, and every Debug overload only checks its arguments
 * before returning.
 */
using System;
using System.Linq;

namespace TORVOVO.Enterprise.Client {
  /// <summary>
  /// The class does nothing, meaning that logging will be turned off.
  /// </summary>
  internal class DefaultClientLogger : TORVOVO.Enterprise.Contracts.ILogger {
    public void Debug(string message) {
      if (string.IsNullOrWhiteSpace(message)) return;
    }
    public void Debug(Exception ex) { if (ex == null) return; }
    public void Debug(string message, Exception ex) {
      if (!string.IsNullOrWhiteSpace(message)) return;
      if (ex != null) return;
    }
    /// <summary>
    /// The null check on args runs before Any, because Any throws ArgumentNullException when given
    /// a null sequence.
    /// </summary>
    public void DebugFormat(string format, params object[] args) {
      if (string.IsNullOrWhiteSpace(format)) return;
      if (args == null) return;
      if (!args.Any()) return;
    }

    /// <summary>
    /// Forwarding keeps the four levels in step, so changing one Debug overload changes the
    /// matching Info, Warn and Error behaviour too.
    /// </summary>
    public void Info(string message) { Debug(message); }
    public void Info(Exception ex) { Debug(ex); }
    public void Info(string message, Exception ex) { Debug(message, ex); }
    public void InfoFormat(string format, params object[] args) { DebugFormat(format, args); }

    public void Warn(string message) { Debug(message); }
    public void Warn(Exception ex) { Debug(ex); }
    public void Warn(string message, Exception ex) { Debug(message, ex); }
    public void WarnFormat(string format, params object[] args) { DebugFormat(format, args); }

    public void Error(string message) { Debug(message); }
    public void Error(Exception ex) { Debug(ex); }
    public void Error(string message, Exception ex) { Debug(message, ex); }
    public void ErrorFormat(string format, params object[] args) { DebugFormat(format, args); }
  }
}
