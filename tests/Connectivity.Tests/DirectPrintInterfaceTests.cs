using System.Collections.Generic;
using System.Linq;
using PrintEngine.Common.Framework.DiscoveryAndCommunication;
using PrintEngine.DirectPrintInterface;
using PrintersDiscovery;
using Xunit;

namespace Connectivity.Tests
{
    /// <summary>
    /// Interface talks to network printers on the ports it fixes: 9100 for data, 9101 for bidi and lock. Mono refuses the
    /// receive flag that older network chips are read with ((SocketFlags)8), so the printers here read as new wifi chip
    /// printers, with no flags.
    /// </summary>
    public class DirectPrintInterfaceTests
    {
        private const string PrinterName = "Office BBP12 - direct";
        private static readonly byte[] LockCommand = { 0x1B, 0x42, 0x02, 0x00, 0x00, 0x00, 0x17, 0x10 };
        private static readonly byte[] StatusQuery = { 0x1B, 0x49 };
        /// <summary>
        /// Ten-byte lock reply. The refused-lock test differs from it only at index 8, which it
        /// sets to 1.
        /// </summary>
        private static readonly byte[] LockGranted = new byte[10];

        /// <summary>
        /// Registers the printer under PrinterName at the configured address, so every call below
        /// must pass that same name. IsNewWifiChipPrinter keeps reads free of the receive flag, as
        /// the class summary explains.
        /// </summary>
        private static Interface InterfaceKnowing(DirectPrinterData printer)
        {
            printer.PrinterName = PrinterName;
            printer.Enumed_IPAddress = StandInPrinter.Address;
            Interface directPrint = new Interface { IsNewWifiChipPrinter = true };
            directPrint.m_DirectPrinterData.Add(new PrinterNameWithDirectPrintContext(PrinterName, printer));
            return directPrint;
        }

        [Fact]
        public void JobIsWrittenAfterTheLockAndSplitForShortPackets()
        {
            // 128 distinct byte values, so a dropped, repeated or reordered byte fails the
            // equality below.
            byte[] job = Enumerable.Range(0, 128).Select(i => (byte)i).ToArray();
            using (StandInPrinter bidi = new StandInPrinter(9101).Reply(LockCommand, LockGranted))
            using (StandInPrinter data = new StandInPrinter(9100))
            {
                // NeedsShortPacket makes the write go out in pieces. Only the joined bytes are
                // checked here, not the piece sizes.
                Interface directPrint = InterfaceKnowing(new DirectPrinterData(Constants.DIRECT_PRINT_PROVIDER_MANUAL) { NeedsShortPacket = true });

                Assert.Equal(Interface.ErrorMessage.ConnectionOpened, directPrint.OpenUniDiConnection(PrinterName, new List<PrinterCommunicationError>()));
                Assert.Equal(Interface.ErrorMessage.WriteSuccess, directPrint.Write(PrinterName, job, out int written));
                Assert.Equal(Interface.ErrorMessage.ConnectionClosed, directPrint.CloseConnection(PrinterName));

                Assert.Equal(128, written);
                // Bytes can arrive after Write returns, so this waits for the full length before
                // comparing.
                Assert.Equal(job, data.Received(job.Length));
                // The bidi port must see the lock command and nothing else.
                Assert.Equal(LockCommand, bidi.Received());
            }
        }

        [Fact]
        public void RefusedLockLeavesTheDataPortUntouched()
        {
            byte[] busy = new byte[10];
            // A nonzero byte at index 8 is what makes this reply a refusal rather than a grant.
            busy[8] = 1;
            using (StandInPrinter bidi = new StandInPrinter(9101).Reply(LockCommand, busy))
            using (StandInPrinter data = new StandInPrinter(9100))
            {
                Interface directPrint = InterfaceKnowing(new DirectPrinterData(Constants.DIRECT_PRINT_PROVIDER_MANUAL));

                Assert.NotEqual(Interface.ErrorMessage.ConnectionOpened, directPrint.OpenUniDiConnection(PrinterName, new List<PrinterCommunicationError>()));
                // No connection on 9100 shows the data port is only opened after the lock is
                // granted.
                Assert.Equal(0, data.Connections);

                // The refused try keeps no connector: the next try opens once the lock is granted.
                bidi.Reply(LockCommand, LockGranted);
                Assert.Equal(Interface.ErrorMessage.ConnectionOpened, directPrint.OpenUniDiConnection(PrinterName, new List<PrinterCommunicationError>()));
                Assert.Equal(Interface.ErrorMessage.ConnectionClosed, directPrint.CloseConnection(PrinterName));
            }
        }

        [Fact]
        public void VglStatusQueryReturnsTheStatusBytes()
        {
            byte[] status = { 0x00, 0x0A, 1, 2, 3, 4, 5, 6, 7, 8, 9 };
            // The lock and the status query share the bidi port, so one listener answers both
            // commands.
            using (StandInPrinter bidi = new StandInPrinter(9101).Reply(LockCommand, LockGranted).Reply(StatusQuery, status))
            {
                Interface directPrint = InterfaceKnowing(new DirectPrinterData(Constants.DIRECT_PRINT_PROVIDER_MANUAL));

                directPrint.QueryPrinter(PrinterName, out byte[] buffer, 0, new List<PrinterCommunicationError>(), "J7300");

                Assert.Equal(status, buffer);
                // The lock goes out before the status query, in this order, on one connection
                // stream.
                Assert.Equal(LockCommand.Concat(StatusQuery), bidi.Received());
            }
        }

        [Fact]
        public void CabQueryCollectsTheFourReplies()
        {
            // Index 8 is 'N' here. The next test sets it to 'Y' and the query stops after this
            // reply.
            byte[] status = { 0, 0, 0, 0, 0, 0, 0, 0, (byte)'N' };
            byte[] cells = Enumerable.Repeat((byte)'c', 118).ToArray();
            byte[] cutter = { (byte)'C', (byte)'U', 0x0D };
            byte[] firmware = { (byte)'5', (byte)'.', (byte)'1', 0x0D };
            // CAB queries only use port 9100, and no bidi listener is started. Each reply is sent
            // when the bytes received so far end with its command.
            using (StandInPrinter printer = new StandInPrinter(9100)
                .Reply(new byte[] { 0x1B, 0x73 }, status)
                .Reply(new byte[] { 0x71, 0x79, 0x0D }, cells)
                .Reply(new byte[] { 0x71, 0x70, 0x0D }, cutter)
                .Reply(new byte[] { 0x76, 0x0D }, firmware))
            {
                Interface directPrint = InterfaceKnowing(new DirectPrinterData(Constants.DIRECT_PRINT_PROVIDER_MANUAL) { BidiQueryProtocol = BidiQueryProtocol.CAB });

                // The reply comes back as an object, so its type is asserted before the fields are
                // read.
                directPrint.QueryPrinterBasedOnPrinterType(PrinterName, out object reply, null);

                CabBidiData cab = Assert.IsType<CabBidiData>(reply);
                Assert.Equal(status, cab.PrinterStatus);
                Assert.Equal(cells, cab.CellData);
                Assert.Equal(cutter, cab.CutterPeripheral);
                Assert.Equal(firmware, cab.FirmwareVersion);
            }
        }

        [Fact]
        public void CabQueryStopsWhileThePrinterPrints()
        {
            // 'Y' at index 8 stops the CAB query after the status reply.
            byte[] printing = { 0, 0, 0, 0, 0, 0, 0, 0, (byte)'Y' };
            using (StandInPrinter printer = new StandInPrinter(9100).Reply(new byte[] { 0x1B, 0x73 }, printing))
            {
                Interface directPrint = InterfaceKnowing(new DirectPrinterData(Constants.DIRECT_PRINT_PROVIDER_MANUAL) { BidiQueryProtocol = BidiQueryProtocol.CAB });

                directPrint.QueryPrinterBasedOnPrinterType(PrinterName, out object reply, null);

                Assert.Null(reply);
                // Only the status command was sent; none of the three later queries followed.
                Assert.Equal(new byte[] { 0x1B, 0x73 }, printer.Received());
            }
        }
    }
}
