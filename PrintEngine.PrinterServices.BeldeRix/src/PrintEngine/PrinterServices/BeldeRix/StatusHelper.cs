/*
 * Reads the printer's raw status record and sends it media-type commands by driving SwFwClient.
 * GetStatus requests a product-configuration document, takes the hex text of its TorlafenStatus
 * element and unpacks it byte for byte into the TorlafenStatus struct. SetMediaType fills a
 * command from a template and the current status, adds a checksum and PUTs it. Response file names
 * start with a GUID fixed for the process, and the static constructor first clears such files that
 * are more than an hour old.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml.Linq;
using PrintEngine.Common;
using PrintEngine.Common.Framework.DiscoveryAndCommunication;
using PrintEngine.Logging;
using PrintEngine.Common.Framework;
using Status2000;

namespace PrintEngine.PrinterServices.BeldeRix
{
    public class StatusHelper
    {
        #region Fields
        private static Guid GuidPrefix = Guid.NewGuid();
        private static readonly byte[] _updatePrintModeCommand = new byte[]
        {
            0X1B, 0X04, 0X0F, 0, 0, 0, 0, 0
        };
        private const string ProductConfigRequestXML = "ProductConfigDyn.xml";
        private const string ProductConfigOutputXML = ".VELMENIX.ProductConfigDyn.xml";
        /// <summary>
        /// Must match the namespace of the TorlafenStatus element in the printer's response, or the
        /// lookup finds nothing and status reads return null.
        /// </summary>
        private static readonly XNamespace dd = "http://www.hp.com/schemas/imaging/con/dictionaries/1.0/";
        #endregion

        static StatusHelper()
        {
            try
            {
                SwFwClient.CleanFiles(ProductConfigOutputXML);
            }
            catch (Exception ex)
            {
                ProxyLogger.Instance.Error(ex);
            }
        }

        public static TorlafenStatus? GetStatus(string printerName)
        {
            string statusFromPrinter;
            // The loop repeats only while the printer answers with an empty string; a null,
            // meaning no document or no element, ends it at once. Starting from 4, at most four
            // requests are made.
            var retryCountDown = 4;

            do
            {
                statusFromPrinter = GetStatusFromPrinter(printerName);
                --retryCountDown;
            } while ((statusFromPrinter != null) && (statusFromPrinter.Length == 0) && (retryCountDown > 0));

            // The text is hex with two characters per byte, so it must be at least twice the
            // marshalled struct size; a 10-byte struct would need 20 characters. Longer text is
            // accepted, and the extra bytes are ignored.
            if (statusFromPrinter == null || statusFromPrinter.Length < Marshal.SizeOf(typeof(TorlafenStatus)) * 2)
                return null;

            return UnpackTorlafenStatus(statusFromPrinter);
        }

        public static bool SetMediaType(string printerName, TorlafenStatus? torlafenStatus, EMediaType mediaType)
        {
            var ret = false;
            if (torlafenStatus != null)
            {
                var command = _updatePrintModeCommand.Clone() as byte[];
                command[2] = 0x0F;
                command[3] = (byte)mediaType;
                command[4] = 0;
                // Bytes 5 and 6 carry the present mode and media type from the current status
                // alongside the new media type in byte 3.
                command[5] = torlafenStatus.Value.PresentMode;
                command[6] = torlafenStatus.Value.MediaType;
                ret = CommandToPrinter(printerName, command);
            }
            return ret;
        }

        private static string GetStatusFromPrinter(string printerName)
        {
            SwFwClient client = new SwFwClient();
            client.PrinterName = printerName;
            XDocument xdoc = null;
            var outputXML = GetCompleteFilenameForResponse(ProductConfigOutputXML);

            client.GetLEDM(ProductConfigRequestXML, outputXML, ref xdoc);

            string statusFromPrinter = null;

            if (xdoc != null)
            {
                var productSettingsNode = xdoc.Root.Descendants(dd + "TorlafenStatus").FirstOrDefault();
                if (productSettingsNode != null)
                     statusFromPrinter = productSettingsNode.Value;
            }
            return statusFromPrinter;
        }

        private static TorlafenStatus UnpackTorlafenStatus(string hexEncodedData)
        {
            // Takes every even index and converts the two characters there from base 16, so "1B0F"
            // becomes the bytes 0x1B and 0x0F.
            var bytes = Enumerable.Range(0, hexEncodedData.Length)
                .Where(x => x % 2 == 0)
                .Select(x => Convert.ToByte(hexEncodedData.Substring(x, 2), 16))
                .ToArray();

            return BytesToStruct<TorlafenStatus>(bytes);
        }

        private static T BytesToStruct<T>(byte[] buffer)
        {
            if (buffer == null || buffer.Length < Marshal.SizeOf(typeof(T)))
                throw new ArgumentException("buffer is too short for the structure");

            var pinnedBytes = GCHandle.Alloc(buffer, GCHandleType.Pinned);
            var ret = (T)Marshal.PtrToStructure(pinnedBytes.AddrOfPinnedObject(), typeof(T));
            pinnedBytes.Free();
            return ret;
        }

        private static bool CommandToPrinter(string printerName, byte[] command)
        {
            var str = "_PCMDD ";
            var checksum = 0;

            // Only command bytes 2 to 6 are sent, each as two uppercase hex digits; bytes 0 and 1
            // of the template are not.
            for (var idx = 0; idx < 5; ++idx)
            {
                str = str + string.Format("{0:X2}", command[idx + 2]);
            }

            var raw = Encoding.ASCII.GetBytes(str);
            for (var indx = 0; indx < raw.Length; ++indx)
            {
                checksum += raw[indx];
            }

            // The checksum is the sum of the ASCII codes of the whole text so far, prefix
            // included, XORed with 0xFF and cut to its low byte. A sum of 0x3A5 gives 0x5A, which
            // is appended as " 0X5A" followed by a carriage return.
            str = str + string.Format(" 0X{0:X2}\r", (((uint)checksum ^ 0xFF) & 0xFF));
            SwFwClient client = new SwFwClient();
            var outputXML = GetCompleteFilenameForResponse(ProductConfigOutputXML);
            client.PrinterName = printerName;

            return client.PutCommand(str, outputXML);
        }

        private static string GetCompleteFilenameForResponse(string filename)
        {
            if (String.IsNullOrEmpty(filename) || filename.Length < 1)
                throw new ArgumentException("invalid arguments");

            // A name that starts with a dot is appended directly; otherwise a dot is inserted, so
            // "a.xml" becomes "<guid>.a.xml".
            return ((filename[0] != '.') ? (GuidPrefix.ToString() + "." + filename) : GuidPrefix.ToString() + filename);
        }
    }
}
