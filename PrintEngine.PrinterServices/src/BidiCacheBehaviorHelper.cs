/*
 * Temporarily replaces a printer's desired bidi cache setting for as long as the helper lives,
 * then restores it on Dispose and reports how stale the printer's bidi data is through an optional
 * callback. The constructor saves the printer's current setting and installs the requested one,
 * but only when the printer object also implements IBidiCacheBehavior. It then calls the callback
 * once with an unknown age. Dispose puts the saved setting back and reads the refresh time stamps
 * and errors to call the callback a second time. Callback failures are logged rather than thrown,
 * so neither creation nor disposal fails because of the callback.
 */
using PrintEngine.Common.Framework.DiscoveryAndCommunication;
using PrintEngine.Logging;
using System.Collections.Generic;
using System;

namespace PrintEngine.PrinterServices
{
    
    
    public class BidiCacheBehaviorHelper : IDisposable
    {
        /// <summary>
        /// Stays null when the printer does not implement IBidiCacheBehavior; Dispose treats null
        /// as "nothing to restore" and then skips the callback as well.
        /// </summary>
        private Nullable<DesiredBidiCacheBehaviorSetting> _previousDesiredBidiCacheBehavior;
        private IBidiCacheBehavior _bidiCacheBehaviorInterface;
        private bool _disposed = false;
        /// <summary>
        /// Callback arguments are the age since the last refresh (null when unknown), a freshness
        /// flag, and the printer's communication errors.
        /// </summary>
        private Action<Nullable<TimeSpan>, bool, List<PrinterCommunicationError>> _setBidiAge = null;

        private BidiCacheBehaviorHelper(IPrinter printerInterface, DesiredBidiCacheBehaviorSetting desiredBidiCacheBehavior, Action<Nullable<TimeSpan>, bool, List<PrinterCommunicationError>> setBidiAge)
        {
            // The cast yields null for printers without the interface, so their setting is left
            // alone, yet the callback below is still invoked.
            var bidiCacheBehaviorInterface = printerInterface as IBidiCacheBehavior;
            if (bidiCacheBehaviorInterface != null)
            {
                _bidiCacheBehaviorInterface = bidiCacheBehaviorInterface;
                _previousDesiredBidiCacheBehavior = bidiCacheBehaviorInterface.DesiredBidiCacheBehavior;
                _bidiCacheBehaviorInterface.DesiredBidiCacheBehavior = desiredBidiCacheBehavior;
            }
            _setBidiAge = setBidiAge;
            if (_setBidiAge != null)
            {
                try
                {
                    // The block starts by reporting no age, a false flag and no errors. An
                    // exception from the callback is only logged, so the helper is still returned.
                    _setBidiAge(null, false, null);
                }
                catch (Exception e)
                {
                    ProxyLogger.Instance.Error(e);
                }
            }
        }

        /// <summary>
        /// If you hold the returned object, for the duration of obj lifetime bidi cache setting will be
        /// set as specified on BidiCacheBehaviorHelper() creation, at obj dispose time preivous setting is returned back to printer.
        /// </summary>
        /// <param name="printerInterface"></param>
        /// <param name="desiredBidiCacheBehavior"></param>
        /// <returns></returns>
        public static BidiCacheBehaviorHelper DeclareBidiCacheBehaviorBlock(IPrinter printerInterface, DesiredBidiCacheBehaviorSetting desiredBidiCacheBehavior = DesiredBidiCacheBehaviorSetting.LeaveBidiAsIsOnFailure, Action<Nullable< TimeSpan>, bool, List<PrinterCommunicationError>> setBiDiAge = null)
        {
            return new BidiCacheBehaviorHelper(printerInterface, desiredBidiCacheBehavior, setBiDiAge);
        }

        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }

            // False when the interface was absent or Dispose already cleared the fields. In that
            // case neither a restore nor a callback happens.
            bool isValid = _previousDesiredBidiCacheBehavior != null && _bidiCacheBehaviorInterface != null;
            try
            {
                try
                {
                    if (isValid)
                    {
                        _bidiCacheBehaviorInterface.DesiredBidiCacheBehavior = _previousDesiredBidiCacheBehavior.Value;

                        var lastAttempt = _bidiCacheBehaviorInterface.LastRefreshAttemptTimeStamp;
                        var lastRefresh = _bidiCacheBehaviorInterface.LastRefreshTimeStamp;
                        var errors = _bidiCacheBehaviorInterface.PrinterCommunicationErrors;
                        if (lastRefresh != null)
                        {
                            // Age is local now minus the last refresh time stamp; for example, a
                            // refresh at 10:00:00 disposed at 10:00:30 gives 30 seconds.
                            TimeSpan age = DateTime.Now.Subtract((DateTime)lastRefresh);
                            
                            try
                            {
                                if (_setBidiAge != null)
                                {
                                    // The flag is true when the last attempt time stamp is not
                                    // later than the last refresh time stamp; an attempt at
                                    // 10:00:05 after a refresh at 10:00:00 gives false.
                                    _setBidiAge(age, lastAttempt.Value <= lastRefresh.Value, errors);
                                }
                            }
                            catch (Exception e)
                            {
                                ProxyLogger.Instance.Error(e);
                            }
                        }
                        else
                        {
                            try
                            {
                                if (_setBidiAge != null)
                                {
                                    // Without a refresh time stamp the age is unknown, but the
                                    // errors read from the printer are still passed on.
                                    _setBidiAge(null, false, errors);
                                }
                            }
                            catch (Exception e)
                            {
                                ProxyLogger.Instance.Error(e);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    ProxyLogger.Instance.Error(e);
                }
            }
            finally
            {
                // regardless of what happens above, we don't want to try disposing this more than once
                _disposed = true;
                // Dropping the references makes isValid false on any later use, alongside the
                // _disposed flag that turns repeated Dispose calls into no-ops.
                _bidiCacheBehaviorInterface = null;
                _previousDesiredBidiCacheBehavior = null;
                GC.SuppressFinalize(this);
            }
        }
    }
}
