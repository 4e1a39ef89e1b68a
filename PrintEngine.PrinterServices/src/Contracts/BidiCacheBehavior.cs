// Written for the build: how a printer that caches its bidi data should treat that cache
// (BidiCacheBehaviorHelper sets it for a block of work).
using System;
using System.Collections.Generic;
using PrintEngine.Common.Framework.DiscoveryAndCommunication;

namespace PrintEngine.PrinterServices
{
    public enum DesiredBidiCacheBehaviorSetting
    {
        LeaveBidiAsIsOnFailure,
        UseCacheOnly,
        RefreshCacheIfOlderThan500ms,
        ForceRefreshCachefromEngine
    }

    /// <summary>A printer whose bidi data is cached, with the times of its last refresh and attempt.</summary>
    public interface IBidiCacheBehavior
    {
        DesiredBidiCacheBehaviorSetting DesiredBidiCacheBehavior { get; set; }

        DateTime? LastRefreshAttemptTimeStamp { get; }

        DateTime? LastRefreshTimeStamp { get; }

        List<PrinterCommunicationError> PrinterCommunicationErrors { get; }
    }
}
