/*
 * Enumerates USB-attached printers from two sources and turns each into a string dictionary with
 * the same key set: WinUSB devices found by a class GUID string, and USB print class devices found
 * through USBPrintPrinters. WinUSB entries come first, then print class entries. Both get an empty
 * host name and IP address, and both get the flag asking that the printer be dropped when its
 * driver is unknown. Only print class entries carry a port name and, when one is reported, a
 * serial number.
 */
namespace PrintersDiscovery
{
   using System;
   using System.Collections.Generic;
   using WinUSBNet;

   class DiscoverUSBPrinters
   {
      private readonly Guid _usbPrintClassGuid;
      /// <summary>
      /// Created once and never cleared, so each call to DetectAllAvailablePrinters appends to the
      /// entries of earlier calls and returns this same list instance.
      /// </summary>
      private readonly List<Dictionary<string, string>> _availableUSBPrinters;
      private Dictionary<string, string> _availableUSBPrintersData;
      private readonly USBPrintPrinters _usbPrintPrinters;
      private readonly string _winUSBClassGuid = Constants.ClassGUID;


      public DiscoverUSBPrinters()
      {
         _availableUSBPrinters = new List<Dictionary<string, string>>();
         _usbPrintPrinters = new USBPrintPrinters();
         _usbPrintClassGuid = new Guid(0x28d78fad, 0x5a12, 0x11d1, 0xae, 0x5b, 0x00, 0x00, 0xf8, 0x03, 0xa8, 0xc2);
      }

      /// <summary>
      /// Detects all available WinUSB and USB print class printers.
      /// </summary>
      /// <returns>Device Information List.</returns>
      public List<Dictionary<string, string>> DetectAllAvailablePrinters()
      {
         var winUSBDevices = USBDevice.GetDevices(_winUSBClassGuid);
         foreach (USBDeviceInfo item in winUSBDevices)
         {
            _availableUSBPrintersData = new Dictionary<string, string>()
                 {
                    { Constants.PrinterName, item.DeviceDescription },
                    { Constants.DevicePath, item.DevicePath },
                    { Constants.PrinterType, Constants.WinUSBPrinter },
                    { Constants.HostName, string.Empty },
                    { Constants.IPAddress, string.Empty },
                    { Constants.PortName, string.Empty },
                    { Constants.DoNotKeepIfDriverUnknownKeyName, Constants.DoNotKeepIfDriverUnknownKeyValueTrue},
                 };

            _availableUSBPrinters.Add(_availableUSBPrintersData);
         }

         List<List<string>> usbPrinters = _usbPrintPrinters.DiscoverUSBPrintPrinters(_usbPrintClassGuid);

         // Each inner list is read by position: name at index 0, device path at 1, port at 2, with
         // an optional serial number at 3. A list with fewer than three items throws on the index.
         foreach (List<string> item in usbPrinters)
         {
            _availableUSBPrintersData = new Dictionary<string, string>()
                 {
                    { Constants.PrinterName, item[0] },
                    { Constants.DevicePath, item[1] },
                    { Constants.PrinterType, Constants.USBPrintPrinter },
                    { Constants.HostName, string.Empty },
                    { Constants.IPAddress, string.Empty },
                    { Constants.PortName, item[2] },
                    { Constants.DoNotKeepIfDriverUnknownKeyName, Constants.DoNotKeepIfDriverUnknownKeyValueTrue },
                 };
            // A serial number that is missing, empty or whitespace leaves the SerialNumber key
            // absent rather than set to an empty value.
            if (item.Count > 3 && !string.IsNullOrWhiteSpace(item[3]))
            {
               _availableUSBPrintersData[Constants.SerialNumber] = item[3];
            }
            _availableUSBPrinters.Add(_availableUSBPrintersData);
         }

         return _availableUSBPrinters;
      }
   }
}
