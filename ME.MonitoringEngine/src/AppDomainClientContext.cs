/*
 * Holds the fixed identity of one client AppDomain: its identifier, app name, connection name and
 * callback. Every setter is private, so these values are set only in the constructor.
 */
using System.Runtime.Serialization;
using ME.MonitoringEngineShared;

namespace ME.MonitoringEngine {
    public class AppDomainClientContext {
       
        public AppDomainClientContext(AppDomainClientIdentifier appDomainClientId, string appName, string connectionName, IMonitoringEngineServiceCallback_1 appDomainCallback) {
            AppDomainClientId = appDomainClientId;
            AppName = appName;
            ConnectionName = connectionName;
            AppDomainCallback = appDomainCallback;
        }

		[DataMember]
        public AppDomainClientIdentifier AppDomainClientId { get; private set; }

		public string AppName { get; private set; }

		public string ConnectionName { get; private set; }

        public string FullName {
            get {
                // For AppName "A" and ConnectionName "B" this yields "[A].[B]"; a null name leaves
                // its brackets empty.
                return $"[{AppName}].[{ConnectionName}]";
            }
        }

        public IMonitoringEngineServiceCallback_1 AppDomainCallback { get; private set; }
	}
}
