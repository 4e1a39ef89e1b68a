// Written for the build: the Windows printer dialogs the print pages open. ShowPrinterPropertiesModal
// shows the driver's own settings sheet for a queue, starting from the queue's user print ticket,
// and on OK puts the chosen settings back into that ticket.
using System;
using System.Printing;
using System.Printing.Interop;
using System.Runtime.InteropServices;

namespace TORVOVO.Common.Components
{
    public class StandardWinDialogsService
    {
        private const int DM_OUT_BUFFER = 2;
        private const int DM_IN_PROMPT = 4;
        private const int DM_IN_BUFFER = 8;
        private const int IDOK = 1;

        private readonly IntPtr _ownerHandle;

        public StandardWinDialogsService(IntPtr ownerHandle)
        {
            _ownerHandle = ownerHandle;
        }

        /// <summary>A service whose dialogs are owned by the application's main window.</summary>
        public static StandardWinDialogsService CreateForApp(IntPtr mainWindowHandle)
        {
            return new StandardWinDialogsService(mainWindowHandle);
        }

        /// <summary>True when the user closed the sheet with OK; the queue's user print ticket then holds the settings.</summary>
        public bool ShowPrinterPropertiesModal(PrintQueue printQueue, string printerName)
        {
            if (printQueue == null)
            {
                throw new ArgumentNullException(nameof(printQueue));
            }

            var name = string.IsNullOrEmpty(printerName) ? printQueue.FullName : printerName;
            // A failed open returns before the try, so ClosePrinter never gets an unopened handle.
            if (!OpenPrinter(name, out var hPrinter, IntPtr.Zero))
            {
                return false;
            }

            IntPtr input = IntPtr.Zero;
            IntPtr output = IntPtr.Zero;
            try
            {
                using (var converter = new PrintTicketConverter(printQueue.FullName, printQueue.ClientPrintSchemaVersion))
                {
                    var devMode = converter.ConvertPrintTicketToDevMode(printQueue.UserPrintTicket ?? printQueue.DefaultPrintTicket, BaseDevModeType.UserDefault);
                    // With mode 0 this call only returns the byte size of the driver's full
                    // DEVMODE, private part included. Zero or less means no size was given.
                    int size = DocumentProperties(_ownerHandle, hPrinter, name, IntPtr.Zero, IntPtr.Zero, 0);
                    if (size <= 0)
                    {
                        return false;
                    }

                    // The ticket's DEVMODE can be larger than the driver's reported size, so the
                    // input block takes the larger of the two and the copy below cannot overrun
                    // it.
                    input = Marshal.AllocHGlobal(Math.Max(size, devMode.Length));
                    output = Marshal.AllocHGlobal(size);
                    Marshal.Copy(devMode, 0, input, devMode.Length);

                    // Merges the ticket's settings, shows the sheet and writes the result to
                    // output. Any result but OK, cancel included, leaves the ticket unchanged.
                    int result = DocumentProperties(_ownerHandle, hPrinter, name, output, input, DM_IN_BUFFER | DM_IN_PROMPT | DM_OUT_BUFFER);
                    if (result != IDOK)
                    {
                        return false;
                    }

                    var chosen = new byte[size];
                    Marshal.Copy(output, chosen, 0, size);
                    printQueue.UserPrintTicket = converter.ConvertDevModeToPrintTicket(chosen);
                    // Without Commit the new user ticket is not stored on the queue.
                    printQueue.Commit();
                    return true;
                }
            }
            finally
            {
                if (input != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(input);
                }

                if (output != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(output);
                }

                // Runs on every return once OpenPrinter has succeeded.
                ClosePrinter(hPrinter);
            }
        }

        [DllImport("winspool.drv", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool OpenPrinter(string printerName, out IntPtr hPrinter, IntPtr defaults);

        [DllImport("winspool.drv", SetLastError = true)]
        private static extern bool ClosePrinter(IntPtr hPrinter);

        [DllImport("winspool.drv", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int DocumentProperties(IntPtr hwnd, IntPtr hPrinter, string deviceName, IntPtr devModeOutput, IntPtr devModeInput, int mode);
    }
}
