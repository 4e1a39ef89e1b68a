using PrintEngine.PrinterServices;
using PrintEngine.PrinterServices.Caltenor;
using CartridgeType = PrintEngine.PrinterServices.Caltenor.CartridgeType;
using PrintEngine.Renderers;
using System;

namespace TORVOVO.Common.Components
{
	/// <summary>
	/// This class provides logic to aid with translation of BiDi from a printer into cartridges
	/// that can support the required material.
	/// </summary>
	public class CartridgeColorSetHelper
	{

		/// <summary>
		/// The J2000 driver name is read once when the type is first used and then compared on
		/// every call.
		/// </summary>
		static CartridgeColorSetHelper()
		{
			_J2000PrinterDriverName = new CaltenorName().DriverName;
		}
		private static string _J2000PrinterDriverName;
		/// <summary>
		/// Determines what cartridges must be used to print the indicated color set and
		/// printer driver name.
		/// </summary>
		/// <param name="printerDriverName"></param>
		/// <param name="colorSetId"></param>
		/// <returns></returns>
		public static CartridgeType ExpectedCartridgeTypeForColorSet(string printerDriverName, System.Guid colorSetId)
		{
			// Equals is called on the argument, so a null driver name throws instead of giving
			// Unsupported.
			if (printerDriverName.Equals(_J2000PrinterDriverName))
			{
				// Only the full-color and RYK sets map to a cartridge; any other set, or any other
				// driver, gives Unsupported.
				if (System.Guid.Equals(colorSetId, AlternateColorHelper.FULLCOLOR_ID))
				{
					return CartridgeType.CMYK;
				}
				else if (System.Guid.Equals(colorSetId, AlternateColorHelper.SKITTLESRYK_ID))
				{
					return CartridgeType.Skittles;
				}

			}
			return CartridgeType.Unsupported;
		}

		/// <summary>
		/// get the current cartridge color set. 
		/// </summary>
		/// <param name="wrapper"></param>
		/// <param name="printerDriverName"></param>
		/// <param name="tryBiDi"></param>
		/// <returns>May return Guid.Empty if no cartridge information is available</returns>
		public static Guid GetColorSetIdFromCartridgeBiDiInfo(PrinterServicesWrapper wrapper, string printerDriverName, bool tryBiDi)
		{
			// Unlike GetCartridgeTypeFromPrinterBidi, this passes false as the third argument to
			// the supply query.
			var supplyInfo = wrapper.GetSupplyInfoFromPrinter(printerDriverName, tryBiDi, false);
			// Supply info that is null or not J2000 bidirectional data gives Guid.Empty rather
			// than a default set.
			var bidi = supplyInfo?.NativeBiDi as ICaltenorBidirectionalInfo;
			if (bidi != null)
			{
				CartridgeType cartridge = bidi.GetCartridgeType();
				return GetColorSetIdForCartridgeType(printerDriverName, cartridge);
			}
			return Guid.Empty;
		}

		/// <summary>
		/// get the current cartridge color set from supplyinfo. 
		/// </summary>
		/// <param name="supplyInfo"></param>
		/// <param name="printerDriverName"></param>
		/// <returns>May return Guid.Empty if no cartridge information is available</returns>
		public static Guid GetColorSetIdFromSupplyInfo(SupplyInfo supplyInfo, string printerDriverName)
		{
			var bidi = supplyInfo?.NativeBiDi as ICaltenorBidirectionalInfo;
			if (bidi != null)
			{
				CartridgeType cartridge = bidi.GetCartridgeType();
				return GetColorSetIdForCartridgeType(printerDriverName, cartridge);
			}
			return Guid.Empty;
		}

		private static Guid GetColorSetIdForCartridgeType(string printerDriverName, CartridgeType cartridge)
		{
			// Printers other than the J2000 always get the full-color set.
			if (printerDriverName.Equals(_J2000PrinterDriverName))
			{
				switch (cartridge)
				{
					case CartridgeType.CMYK:
						return AlternateColorHelper.FULLCOLOR_ID;
					case CartridgeType.Skittles:
						return AlternateColorHelper.SKITTLESRYK_ID;
					case CartridgeType.Unsupported:
						// An unsupported cartridge still maps to full color, so a J2000 with
						// readable bidi data never yields Guid.Empty here.
						return AlternateColorHelper.FULLCOLOR_ID;
					default:
						// Adding a CartridgeType value without a case here makes the lookup throw
						// at run time.
						throw new NotImplementedException("A new CartridgeType " + cartridge.ToString() + " enum was not correctly mapped for the J2000.");
				}
			}
			return AlternateColorHelper.FULLCOLOR_ID;
		}


		/// <summary>
		/// Method returns cartridge enum directly for PrintJob creation.
		/// </summary>
		/// <param name="wrapper"></param>
		/// <param name="printerDriverName"></param>
		/// <param name="tryBiDi"></param>
		/// <returns></returns>
		public static CartridgeType GetCartridgeTypeFromPrinterBidi(PrinterServicesWrapper wrapper, string printerDriverName, bool tryBiDi = true)
		{
			// Passes true as the third argument where the color-set lookup passes false; no supply
			// data gives Unsupported.
			var supplyInfo = wrapper.GetSupplyInfoFromPrinter(printerDriverName, tryBiDi, true);
			var bidi = supplyInfo?.NativeBiDi as ICaltenorBidirectionalInfo;
			if (bidi != null)
			{
				return bidi.GetCartridgeType();
			}
			return CartridgeType.Unsupported;
		}

		public static CartridgeType GetCartridgeTypeFromSupplyInfo(SupplyInfo supplyInfo)
		{
			var bidi = supplyInfo?.NativeBiDi as ICaltenorBidirectionalInfo;
			if (bidi != null)
			{
				return bidi.GetCartridgeType();
			}
			return CartridgeType.Unsupported;
		}
	}
}
