/*
 * Records one client's request to connect: who asked, that client's context and the requested
 * connection id. It also carries per-request state: a buffer of device records, connecting and
 * cancelled flags, errors, and whether all properties should be subscribed or fetched.
 */
using System;
using System.Collections.Generic;
using ME.MonitoringEngineShared;
using ME.MonitoringEngineShared.Commands;

namespace ME.MonitoringEngine {
    public class ConnectionRequestContext {
        public ConnectionRequestContext(AppDomainClientIdentifier appDomainClientId, AppDomainClientContext appDomainClientState, ConnectionIdentifier connectionRequestId) {
            ConnectionRequestId = connectionRequestId;
            AppDomainClientId = appDomainClientId;
            AppDomainClientState = appDomainClientState;
            DeviceRecords = new List<DeviceRecord>();
            // A new request starts in the connecting state, with a non-null empty error array and
            // an empty record list.
            IsConnecting = true;
            Errors = new String[0];
        }

        public AppDomainClientIdentifier AppDomainClientId { get; private set; }

        public AppDomainClientContext AppDomainClientState { get; private set; }

        public ConnectionIdentifier ConnectionRequestId { get; private set; }

        public List<DeviceRecord> DeviceRecords { get; private set; }

        public bool IsConnecting { get; internal set; }

        public string[] Errors { get; internal set; }

        public bool IsCancelled { get; set; }

        /// <summary>
        /// Only derived types can set these two flags; the base leaves them false.
        /// </summary>
        public bool SubscribeAllProperties { get; protected set; }

        public bool GetAllProperties { get; protected set; }

        public virtual string ConnectionParametersString => "ConnectionRequestContext";
    }
}
