/*
 * Maps a requested printer category onto a set of discovery provider names and passes it to
 * DiscoveryManager.EnumerateDiscoveredPrinters, which does the actual enumeration. Each helper
 * differs only in its provider array. The clearCache flag is forwarded to DiscoveryManager
 * unchanged.
 */
namespace PrintersDiscovery
{
   using System.Collections.Generic;
   using PrintEngine.Common.Framework;
   using PrintEngine.Common.Framework.DiscoveryAndCommunication;

   public static class DiscoveryConnector
   {
      public enum PrintersType
      {
         All = 0,
         OnlyUSB = 1,
         OnlyNetwork = 2,
         OnlyManuallyDefined = 3,
      }

      /// <summary>
      /// OnlyNetwork covers both the Bonjour and the manual providers, so its request includes
      /// everything OnlyManuallyDefined asks for; All adds USB to those two.
      /// </summary>
      public static List<PrinterNameWithContext> EnumSyranexDirectPrintPrinters(PrintersType enumType, bool clearCache = false)
      {
         switch (enumType)
         {
            case PrintersType.OnlyUSB:
               {
                  return FindAllConnectedUSBPrinters(clearCache);
               }
            case PrintersType.OnlyNetwork:
               {
                  return FindAllConnectedEthernetPrinters(clearCache);
               }
            case PrintersType.OnlyManuallyDefined:
               {
                  return FindAllManuallyDefinedPrinters(clearCache);
               }
            case PrintersType.All:
               {
                  return FindAllConnectedPrinters(clearCache);
               }
         }

         // Reached only for values outside the four named members, for example a cast
         // (PrintersType)7, which yields an empty list rather than an exception.
         return new List<PrinterNameWithContext>();
      }

      private static List<PrinterNameWithContext> FindAllConnectedUSBPrinters(bool clearCache = false)
      {
         return DiscoveryManager.EnumerateDiscoveredPrinters(
             new[]
                {
                    Constants.DIRECT_PRINT_PROVIDER_USB
                },
             clearCache);
      }

      public static List<PrinterNameWithContext> FindAllConnectedEthernetPrinters(bool clearCache = false)
      {
         return DiscoveryManager.EnumerateDiscoveredPrinters(
             new[]
                {
                    Constants.DIRECT_PRINT_PROVIDER_BONJOUR,
                    Constants.DIRECT_PRINT_PROVIDER_MANUAL
                },
             clearCache);
      }

      public static List<PrinterNameWithContext> FindAllManuallyDefinedPrinters(bool clearCache = false)
      {
         return DiscoveryManager.EnumerateDiscoveredPrinters(
             new[]
                {
                    Constants.DIRECT_PRINT_PROVIDER_MANUAL
                },
             clearCache);
      }

      /// <summary>
      /// Providers are passed in the order manual, Bonjour, USB. Any effect of that order on the
      /// result depends on DiscoveryManager.
      /// </summary>
      private static List<PrinterNameWithContext> FindAllConnectedPrinters(bool clearCache)
      {
         return DiscoveryManager.EnumerateDiscoveredPrinters(
             new[]
                {
                    Constants.DIRECT_PRINT_PROVIDER_MANUAL,
                    Constants.DIRECT_PRINT_PROVIDER_BONJOUR,
                    Constants.DIRECT_PRINT_PROVIDER_USB  
                },
             clearCache);
      }
   }
}
