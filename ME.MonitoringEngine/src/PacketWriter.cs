/*
 * Hands packets from any number of producers to a consumer in FIFO order. WritePacket enqueues
 * under a lock and releases the semaphore once per packet, so the semaphore count tracks queued
 * packets. GetNextPacketToWrite blocks on that count until a packet arrives, or until
 * StopWritingPackets cancels the token, at which point the wait throws OperationCanceledException.
 * OnPacketWritingStopped disposes the token source; because each wait reads its Token, it belongs
 * after the consumer has exited.
 */
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Remoting.Messaging;
using System.Threading;
using ME.MonitoringEngineShared;
using PrintEngine.Logging;

namespace ME.MonitoringEngine
{
    public class PacketWriter
    {
        private readonly SemaphoreSlim _writePacketSemaphore = new SemaphoreSlim(0);
        private readonly CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();
        private readonly Queue<byte[]> _writeQueue = new Queue<byte[]>();

        public PacketWriter()
        {
        }

        public void StopWritingPackets()
        {
            try
            {
                // Cancelling after the source is disposed throws; the error is only logged at
                // debug level.
                _cancellationTokenSource.Cancel();
            }
            catch (System.Exception e)
            {
                ProxyLogger.Instance.Debug(e);
            }
        }

        public void WritePacket(byte[] packet)
        {
            lock (_writeQueue)
            {
                _writeQueue.Enqueue(packet);
                _writePacketSemaphore.Release();
            }
        }

        /// <summary>
        /// Reports whether StopWritingPackets has cancelled the token.
        /// </summary>
        public bool WasPacketWritingCancelled { get { return _cancellationTokenSource.IsCancellationRequested; } }

        public byte[] GetNextPacketToWrite()
        {
            while (true)
            {
                _writePacketSemaphore.Wait(_cancellationTokenSource.Token);
                lock (_writeQueue)
                {
                    // A permit that finds the queue empty simply loops back to wait again.
                    if (_writeQueue.Count > 0)
                    {
                        return _writeQueue.Dequeue();
                    }
                }
            }
        }

        public void OnPacketWritingStopped()
        {
            try
            {
                _cancellationTokenSource.Dispose();
            }
            catch (System.Exception e)
            {
                ProxyLogger.Instance.Debug(e);
            }
        }
    }
}
