using System;
using ME.MonitoringEngineShared;

namespace ME.MonitoringEngine {
    public class DefaultConnectionContext : ConnectionContext {
        /// <summary>
        /// Passes a null CallbackLock, so a lock statement on it would throw ArgumentNullException.
        /// AddConnectionRequest never replays device records onto this exact type.
        /// </summary>
        public DefaultConnectionContext(ConnectionIdentifier connectionId) 
            : base(connectionId, null) {
        }

        public override bool IsConnected() => false;

        public override void Disconnect() { throw new NotImplementedException(); }

        public override void StopPacketProcessingTasks() { throw new NotImplementedException(); }

        public override void Connect() { throw new NotImplementedException(); }

        public override byte[] ReadPiclResponse(bool generateEvents, int? timeout) { throw new NotImplementedException(); }

        public override void SendPiclRequest(byte[] piclRequest) { throw new NotImplementedException(); }

        public override void StartProcessingPackets(Action<ConnectionContext, byte[]> processPiclPacket, Action<ConnectionContext, bool> processIsSlowConnection, Action<ConnectionContext, Exception> processException) { throw new NotImplementedException(); }

        public override string DebugDiagnosticsText => "DefaultConnectionContext";
    }
}
