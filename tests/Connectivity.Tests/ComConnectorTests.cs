using System.Collections.Generic;
using System.Linq;
using Communication;
using PrintEngine.Common.Framework.DiscoveryAndCommunication;
using Xunit;

namespace Connectivity.Tests
{
    public class ComConnectorTests
    {
        /// <summary>
        /// The exact bytes the connector must send on the bidi port to request the lock.
        /// </summary>
        private static readonly byte[] LockCommand = { 0x1B, 0x42, 0x02, 0x00, 0x00, 0x00, 0x17, 0x10 };
        /// <summary>
        /// Ports come from test settings so they can be moved off ports already in use.
        /// </summary>
        private readonly int _dataPort = StandInPrinter.Setting("StandInPrinterDataPort");
        private readonly int _bidiPort = StandInPrinter.Setting("StandInPrinterBidiPort");

        private ComConnector Connector(bool lockUsed)
        {
            ComConnector connector = new ComConnector(ComConnector.PrinterType.NetworkPrinter, StandInPrinter.Address, null);
            connector.SetNetworkControlValues(_dataPort, _bidiPort, lockUsed);
            return connector;
        }

        [Fact]
        public void UniDiWriteWithoutLockReachesThePrinterExactly()
        {
            // (byte)i wraps at 256, so 300 bytes cover every byte value, then 0 to 43 again.
            byte[] job = Enumerable.Range(0, 300).Select(i => (byte)i).ToArray();
            using (StandInPrinter printer = new StandInPrinter(_dataPort))
            {
                ComConnector connector = Connector(false);
                Assert.True(connector.Open(ComConnector.CommandType.UniDi, 5000, out ComConnector.ErrorMessage openResult, new List<PrinterCommunicationError>()));
                Assert.True(connector.WriteDataToPrinter(job, 5000, out int written, out ComConnector.ErrorMessage writeResult, new List<PrinterCommunicationError>()));
                connector.Close(5000);

                Assert.Equal(job.Length, written);
                // The printer must receive every byte, in order and unaltered.
                Assert.Equal(job, printer.Received(job.Length));
            }
        }

        [Fact]
        public void LockedPortRefusesWritesUntilTheLockIsTaken()
        {
            using (StandInPrinter printer = new StandInPrinter(_dataPort))
            {
                ComConnector connector = Connector(true);
                List<PrinterCommunicationError> errors = new List<PrinterCommunicationError>();
                connector.Open(ComConnector.CommandType.UniDi, 5000, out _, errors);

                // With locking on but no lock taken, the write is refused before anything is sent.
                Assert.False(connector.WriteDataToPrinter(new byte[] { 1, 2, 3 }, 5000, out int written, out ComConnector.ErrorMessage result, errors));
                Assert.Equal(ComConnector.ErrorMessage.LockReleased, result);
                Assert.Equal(PrinterCommunicationErrorType.Write, errors.Single().ErrorType);
                connector.Close(5000);
                // Nothing may reach the data port when the lock is missing.
                Assert.Empty(printer.Received());
            }
        }

        [Theory]
        [InlineData(0, true, ComConnector.ErrorMessage.Success)]
        [InlineData(1, false, ComConnector.ErrorMessage.DeviceBusy)]
        public void AcquireLockSendsTheLockCommandAndReadsTheGrant(byte replyByte8, bool granted, ComConnector.ErrorMessage expected)
        {
            // Byte 8 of the ten-byte reply carries the grant: 0 grants the lock, 1 reports the
            // device busy.
            byte[] reply = new byte[10];
            reply[8] = replyByte8;
            using (StandInPrinter bidi = new StandInPrinter(_bidiPort).Reply(LockCommand, reply))
            using (StandInPrinter data = new StandInPrinter(_dataPort))
            {
                ComConnector connector = Connector(true);
                List<PrinterCommunicationError> errors = new List<PrinterCommunicationError>();

                // Mono refuses the receive flag of older network chips ((SocketFlags)8), so the lock reply is read
                // as for a new wifi chip printer, with no flags.
                Assert.Equal(granted, connector.AcquireLock(out ComConnector.ErrorMessage result, errors, true));
                Assert.Equal(expected, result);
                // The lock command must be sent exactly, with nothing else on the bidi port.
                Assert.Equal(LockCommand, bidi.Received(LockCommand.Length));

                // A granted lock opens the ten second window for writes on the data port.
                connector.Open(ComConnector.CommandType.UniDi, 5000, out _, errors);
                // A refused lock leaves writes refused as well.
                Assert.Equal(granted, connector.WriteDataToPrinter(new byte[] { 7 }, 5000, out _, out _, errors));
                connector.Close(5000);
            }
        }

        [Fact]
        public void OpenFailsWhenNothingListens()
        {
            List<PrinterCommunicationError> errors = new List<PrinterCommunicationError>();
            // With no listener, the failure is reported as Timeout, and a Connect error is
            // recorded.
            Assert.False(Connector(false).Open(ComConnector.CommandType.BiDi, 5000, out ComConnector.ErrorMessage result, errors));
            Assert.Equal(ComConnector.ErrorMessage.Timeout, result);
            Assert.Contains(errors, e => e.ErrorType == PrinterCommunicationErrorType.Connect);
        }
    }
}
