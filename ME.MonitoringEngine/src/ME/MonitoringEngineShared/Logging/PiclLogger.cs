using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using PICLSharp;
using PICLSharp.PropertyStructs.Picl;
using ME.MonitoringEngineShared.Logging;
using PrintEngine.Logging;

namespace ME.MonitoringEngineShared.Logging {

    /// <summary>
    /// Provides structured observability and debugging support for device property monitoring.
    ///
    /// NOTES:
    /// - This class intentionally centralizes PICL-specific logging concerns to keep
    ///   monitoring-engine logic focused on device communication and control flow.
    /// - Logging behavior (frequency, verbosity, volume control) is expected to evolve
    ///   over time as operational and debugging requirements change.
    /// - Throttles individual property logging (per connection and property) to prevent massive log spam
    ///   (e.g. FrameCounters, LED states, or TCP/IP signal strength)
    ///   while keeping connection-level summaries.
    /// </summary>
    public static class PiclLogger {
        /// <summary>
        /// Per-key throttle state, keyed by "sourceContext:guid" or by the bare guid when no source
        /// context is given. Each instance is mutated only under its own lock.
        /// </summary>
        private class PropertyState {
            public int ReceivedCount { get; set; }
            public DateTime LastReceivedTime { get; set; } = DateTime.MinValue;
        }

        private static readonly ConcurrentDictionary<string, PropertyState> PropertyStates = new ConcurrentDictionary<string, PropertyState>();

        private class ConnectionSummaryBuffer {
            public DateTime LastFlushTime { get; set; } = DateTime.UtcNow;
            public Dictionary<string, (int Count, DateTime LastTime)> AccumulatedSummaries = new Dictionary<string, (int Count, DateTime LastTime)>();
        }

        private static readonly ConcurrentDictionary<string, ConnectionSummaryBuffer> ConnectionBuffers = new ConcurrentDictionary<string, ConnectionSummaryBuffer>();

        /// <summary>
        /// Returns shouldLogPayload true on the first sighting of a key or once throttleInterval
        /// has passed since the last logged payload. LastReceivedTime advances only when the
        /// payload is logged, so a property updating more often than the interval is dumped once
        /// per interval.
        /// </summary>
        public static void EvaluatePropertyThrottle(string guid, TimeSpan throttleInterval, out bool shouldLogPayload, out int totalUpdates, out DateTime lastReceivedTime) {
            DateTime now = DateTime.UtcNow;

            // Default values in case guid is invalid
            totalUpdates = 1;
            lastReceivedTime = now;
            shouldLogPayload = false;

            // A null or empty key cannot be tracked, so the payload is always logged and no state
            // is created.
            if (string.IsNullOrEmpty(guid)) {
                shouldLogPayload = true;
                return;
            }

            PropertyState state = PropertyStates.GetOrAdd(guid, _ => new PropertyState());
            lock (state) {
                state.ReceivedCount++;

                // Log full payload ONLY if the throttle interval has elapsed since the last logged payload
                bool shouldLog = state.LastReceivedTime == DateTime.MinValue || (now - state.LastReceivedTime) >= throttleInterval;

                if (shouldLog) {
                    shouldLogPayload = true;
                    state.LastReceivedTime = now;
                    // Example: three suppressed updates leave ReceivedCount at 3, and the next
                    // logged update resets it to 0, so later counts cover only updates since the
                    // last dump.
                    state.ReceivedCount = 0; // Reset count ONLY when payload is actually dumped
                } else {
                    totalUpdates = state.ReceivedCount;
                    lastReceivedTime = now;
                }
            }
        }

        /// <summary>
        /// Parses and deserializes a raw JSON PICL response byte array and routes it to the ProxyLogger.
        /// If sourceContext is provided (e.g. "USB:PRN123" or "TCP:192.168.1.50"),
        /// it prepends a tag to the PICL responses coming over the wire (indicating direction).
        ///
        /// Uses a per-property tracker to throttle massive individual property updates (like FrameCounters)
        /// to one full output every 5 seconds, while tracking counts and accumulating compact summaries
        /// that are flushed per connection every 5 seconds.
        /// </summary>
        public static void LogPiclResponse(byte[] piclResponse, string sourceContext = null) {
            // Null and empty frames are dropped silently.
            if (piclResponse == null || piclResponse.Length == 0) return;

            // Only parse JSON messages; binary or short frames can be ignored or logged raw.
            if (!PiclObjectHelper.CompareByteArrays(piclResponse, 0, PiclGuidIdentifier.JSON_Picl_GUID) &&
                !PiclObjectHelper.CompareByteArrays(piclResponse, 0, PiclGuidIdentifier.JSON_PiclFileTransfer_GUID)) {
                return;
            }

            // Use generic PiclObject container to handle all PICL payloads including filter arrays.
            var piclObject = PiclObjectHelper.CopyToPiclObject<PiclObject>(piclResponse, piclResponse.Length);

            // Responses without property values, such as file-transfer or other non-property
            // messages, bypass throttling and are logged in full every time.
            if (piclObject?.PropertyGetResponses == null || piclObject.PropertyGetResponses.Count == 0) {
                if (piclObject != null) {
                    string entryLogPrefixBase = !string.IsNullOrEmpty(sourceContext) ? $"[{sourceContext}] " : string.Empty;
                    ProxyLogger.Instance.Debug(entryLogPrefixBase + PiclObjectHelper.SerializeObjectToJson(piclObject));
                }
                return;
            }

            TimeSpan throttleInterval = TimeSpan.FromSeconds(5);
            DateTime now = DateTime.UtcNow;
            DateTime cleanupTime = now.AddSeconds(-60);

            string logPrefix = !string.IsNullOrEmpty(sourceContext) ? $"[{sourceContext}] " : string.Empty;
            string connectionKey = sourceContext ?? "Global";

            int totalCount = piclObject.PropertyGetResponses.Count;
            // Batches over 50 properties get a one-line count only and touch no throttle state, so
            // they never appear in summaries.
            if (totalCount > 50) {
                ProxyLogger.Instance.Debug($"{logPrefix}Received PICL response containing {totalCount} PropertyGetResponses (payload truncated for logging size).");
                return;
            }

            var connectionBuffer = ConnectionBuffers.GetOrAdd(connectionKey, _ => new ConnectionSummaryBuffer());

            var propertiesToLogFully = new List<PropertyGetResponse>();

            foreach (var propResponse in piclObject.PropertyGetResponses) {
                // The display name prefers NameString while the throttle key prefers GUID, so the
                // summary label and the key can differ for the same property.
                string matchedName = propResponse.NameString ?? propResponse.GUID;
                string guid = propResponse.GUID ?? propResponse.NameString;

                EvaluatePropertyThrottle(!string.IsNullOrEmpty(sourceContext) ? $"{sourceContext}:{guid}" : guid, throttleInterval, out bool shouldLogPayload, out int totalUpdates, out DateTime lastReceivedTime);
                if (shouldLogPayload) {
                    propertiesToLogFully.Add(propResponse);
                } else {
                    lock (connectionBuffer) {
                        // Overwrites rather than adds, because totalUpdates already holds the
                        // running count since the last dump.
                        connectionBuffer.AccumulatedSummaries[matchedName] = (totalUpdates, lastReceivedTime);
                    }
                }
            }

            // 1. Log a compact trimmed payload containing only the properties whose individual timer has elapsed
            if (propertiesToLogFully.Count > 0) {
                var compactResponse = new PiclObject {
                    PropertyGetResponses = propertiesToLogFully
                };
                ProxyLogger.Instance.Debug(logPrefix + PiclObjectHelper.SerializeObjectToJson(compactResponse));
            }

            // 2. Check connection-level aggregate summary flush and individual count reset synchronized under the lock
            List<string> flushedAgentCommitingSummaries = null;
            bool flushedConnection = false;
            // The flush runs at most once per throttleInterval per connection; the time is re-read
            // inside the lock so concurrent callers see a consistent LastFlushTime.
            lock (connectionBuffer) {
                DateTime nowAfterLock = DateTime.UtcNow;
                if (nowAfterLock - connectionBuffer.LastFlushTime >= throttleInterval) {
                    if (connectionBuffer.AccumulatedSummaries.Count > 0) {
                        // Entries with a count of 1 are dropped from the summary, but they are
                        // still cleared below.
                        flushedAgentCommitingSummaries = connectionBuffer.AccumulatedSummaries
                            .Where(kvp => kvp.Value.Count > 1)
                            .Select(kvp => $"[{kvp.Key}: {kvp.Value.Count} updates in last {(int)throttleInterval.TotalSeconds}s, last @ {kvp.Value.LastTime.ToLocalTime():HH:mm:ss.fff}]")
                            .ToList();
                        connectionBuffer.AccumulatedSummaries.Clear();
                    }

                    // Synchronized reset: Reset counters for all properties in this response batch regardless of verbosity
                    foreach (var propResponse in piclObject.PropertyGetResponses) {
                        string guid = propResponse.GUID ?? propResponse.NameString;
                        string propKey = !string.IsNullOrEmpty(sourceContext) ? $"{sourceContext}:{guid}" : guid;
                        if (PropertyStates.TryGetValue(propKey, out var state)) {
                            lock (state) {
                                state.ReceivedCount = 0;
                            }
                        }
                    }

                    connectionBuffer.LastFlushTime = nowAfterLock;
                    flushedConnection = true;
                }
            }

            // Log outside lock to prevent holding lock during disk I/O
            if (flushedAgentCommitingSummaries != null && flushedAgentCommitingSummaries.Count > 0) {
                ProxyLogger.Instance.Debug($"{logPrefix}Throttled Property Summary: {string.Join(", ", flushedAgentCommitingSummaries)}");
            }

            // Periodic cleanup of stale entries
            if (flushedConnection) {
                foreach (var kvp in PropertyStates) {
                    if (kvp.Value.LastReceivedTime < cleanupTime) {
                        PropertyStates.TryRemove(kvp.Key, out _);
                    }
                }

                foreach (var cbKvp in ConnectionBuffers) {
                    if (cbKvp.Value.LastFlushTime < cleanupTime) {
                        ConnectionBuffers.TryRemove(cbKvp.Key, out _);
                    }
                }
            }
        }
    }
}
