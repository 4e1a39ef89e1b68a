/*
 * Presents a USB printer's DirectPrinterData through IUSBPrinterDiscoveryInfo and
 * IDiscoveredPrinterProperties. Every interface member except one reads a field of
 * DirectPrintContext; the bidirectional flag is fixed. The Properties getter turns the same values
 * into six labelled entries.
 */
namespace PrintersDiscovery
{
   using System.Collections.Generic;
   using PrintEngine.Common.Framework.DiscoveryAndCommunication;
   using PrintEngine.Common.Framework.Properties;

   public class PrinterNameWithUSBContext : PrinterNameWithDirectPrintContext, IUSBPrinterDiscoveryInfo, IDiscoveredPrinterProperties
   {
      #region IUSBPrinterDiscoveryInfo Members
      /// <summary>
      /// Each member below reads the matching DirectPrintContext field at call time, so later
      /// changes to that object show through the interface.
      /// </summary>
      string IUSBPrinterDiscoveryInfo.VID
      {
         get
         {
            return this.DirectPrintContext.USBVID;
         }
      }

      string IUSBPrinterDiscoveryInfo.PID
      {
         get
         {
            return this.DirectPrintContext.USBPID;
         }
      }

      string IUSBPrinterDiscoveryInfo.USBPort
      {
         get
         {
            return this.DirectPrintContext.USBPort;
         }
      }

      string IUSBPrinterDiscoveryInfo.SerialNumber
      {
         get
         {
            return this.DirectPrintContext.SerialNumber;
         }
      }

      PiclSupportType IUSBPrinterDiscoveryInfo.PiclSupportType
      {
         get
         {
            return this.DirectPrintContext.PiclSupportType;
         }
      }

      bool IUSBPrinterDiscoveryInfo.IsPiclLitePrinter
      {
         get
         {
            return this.DirectPrintContext.IsPiclLitePrinter;
         }
      }

      bool IUSBPrinterDiscoveryInfo.IsBcsUsbPrinter
      {
         get
         {
            return this.DirectPrintContext.IsBcsUsbPrinter;
         }
      }

      /// <summary>
      /// Always true, independent of the GetBidirectionalData value copied onto DirectPrintContext
      /// during matching.
      /// </summary>
      bool IUSBPrinterDiscoveryInfo.GetBidiectionalData => true;
      #endregion

      /// <summary>
      /// The constructor is internal, so this public type cannot be created with new from code that
      /// lacks access to this assembly's internals.
      /// </summary>
      internal PrinterNameWithUSBContext(string printerName, object context) : base(printerName, context) { }

      #region IUSBPrinterDiscoveryInfo Members
      string IUSBPrinterDiscoveryInfo.DevicePath
      {
         get { return this.DirectPrintContext.Enumed_DevicePath; }
      }

      string IUSBPrinterDiscoveryInfo.DriverName
      {
         get { return this.DirectPrintContext.DriverName; }
      }

      /// <summary>
      /// IsWinUSBPrinter and IsUSBPrintPrinter are separate fields, and nothing here keeps them
      /// mutually exclusive.
      /// </summary>
      bool IUSBPrinterDiscoveryInfo.IsWinUSBPrinter
      {
         get
         {
            return this.DirectPrintContext.IsWinUSBPrinter;
         }
      }

      bool IUSBPrinterDiscoveryInfo.IsUSBPrintPrinter
      {
         get
         {
            return this.DirectPrintContext.IsUSBPrintPrinter;
         }
      }

      string IUSBPrinterDiscoveryInfo.UserDefinedPrinterName
      {
         get
         {
            return this.DirectPrintContext.UserDefinedPrinterName;
         }
      }
      #endregion

      #region IDiscoveredPrinterProperties Members
      /// <summary>
      /// Builds a new list on each read with provider, driver, device path, VID, PID and USB type.
      /// Port and serial number are not included.
      /// </summary>
      List<DiscoveredPrinterProperty> IDiscoveredPrinterProperties.Properties
      {
         get
         {
            string providerName;

            IUSBPrinterDiscoveryInfo value = this;

            // The provider label is the same Windows USB value for WinUSB and USB print class
            // printers alike.
            providerName = Resources.PrinterPropertyLabelValueProviderNameWindowsUsb;

            string driver = value.DriverName;

            string usbType;

            // Only IsUSBPrintPrinter is checked, so any printer without that flag is labelled
            // WinUSB, whatever IsWinUSBPrinter holds.
            if (value.IsUSBPrintPrinter)
            {
               usbType = Resources.PrinterPropertyLabelValueUsbTypeUsbPrinter;
            }
            else
            {
               usbType = Resources.PrinterPropertyLabelValueUsbTypeWinUSB;
            }

            List<DiscoveredPrinterProperty> x = new List<DiscoveredPrinterProperty>()
                {
                    new DiscoveredPrinterProperty(Resources.PrinterPropertyLabelProviderName, providerName),
                    new DiscoveredPrinterProperty(Resources.PrinterPropertyLabelDriverName, driver),
                    new DiscoveredPrinterProperty(Resources.PrinterPropertyLabelUsbDevicePath, value.DevicePath),
                    new DiscoveredPrinterProperty(Resources.PrinterPropertyLabelUsbVid, value.VID),
                    new DiscoveredPrinterProperty(Resources.PrinterPropertyLabelUsbPid, value.PID),
                    new DiscoveredPrinterProperty(Resources.PrinterPropertyLabelUsbType, usbType),
                };

            return x;
         }
      }
      #endregion
   }
}
