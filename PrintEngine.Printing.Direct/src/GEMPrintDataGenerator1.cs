using PrintEngine.PrinterSpecificInfo;
using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace PrintEngine.Printing.Direct
{
	public class GEMPrintDataGenerator1 : IPrintDataPrinterLanguageGenerator
	{
		#region Private Member Data

		// Encoded Bitmap Output Stream Data
		private byte[] _previousLineData = null;		// Line Most Recently Output to stream
		private int _duplicateRowCount = 0;				// Number of current prior row duplicates (Repeat Mediacount if > 1)				
		private MemoryStream _encodedBitmapStream = null;	 // Encoded Bitmap Output Stream
		private BinaryWriter _encodedBitmapStreamBinaryWriter = null;	// Write Integers to the Memory

		// Set when Encoding Output Data
		private MemoryStream _encodedRowStream = null;	// Encoded Row Stream (used to create encodedRow)
		private byte[] _encodedPixelPatterns;			// Encoded Pixel Row Patterns for "sent" raster line
		private int _encodedPixelPatternsLength = 0;	// Length of Encoded Pixel Row Patterns, zero pad range at end
		private byte[] _encodedPixelPatternsPrevious = null;	// Encoded Pixel Row Patterns for "previous" raster line
		private int _encodedPixelPatternsLengthPrevious = 0;	// Length of Encoded Pixel Row Patterns of previous line

	    #endregion

		#region RLE encoding Common Sub Functions (only used for debugging)

		[System.Diagnostics.Conditional("DEBUG")]
		public static void WriteOutDebugRle(byte[] data, int dataLength, int duplicateRowCount)
		{
		}

		#endregion

		#region Encoding Common

		/// <summary>
		/// Returns the index of the first position at or after offset where three equal bytes
		/// start, or null if there is none.
		/// </summary>
		public static int? FindNextBigPixelPatternRun(byte[] pixelPatterns, int offset, int pixelPatternsLength)
		{
			// A run only counts when three equal bytes start at index. Stopping at length-2 keeps
			// index+2 inside the data. With fewer than three bytes no run is found.
			int lastRunStart = pixelPatternsLength - 2;
			for (int index = offset; index < lastRunStart; index++)
			{
				byte b = pixelPatterns[index];
				if (b == pixelPatterns[index + 1] && b == pixelPatterns[index + 2])
				{
					return new int?(index);
				}
			}
			return null;
		}

		// Return length of next run of patterns, if runlength is not null RunLengths need to get encoded
		public static int FindNextPixelPatternLength(byte[] pixelPatterns, int offset, int pixelPatternsLength, out bool isRleRun)
		{
			// Find next Big Pixel Pattern (at end of data this will fail)
			int? nextBigPixelPatternRun = FindNextBigPixelPatternRun(pixelPatterns, offset, pixelPatternsLength);
			// With no run of three left, everything from offset to the end goes out as one
			// literal.
			if (nextBigPixelPatternRun == null)
			{
				int rleLength = (pixelPatternsLength - offset);	// All Patterns, last block of pixel patterns are previous (have to be since FindNextBigPattern couldn't find anything)
				isRleRun = false;
				return rleLength;
			}
			else if (nextBigPixelPatternRun.Value != offset)
			{
				int nextBigLength = (nextBigPixelPatternRun.Value - offset);	// Before next Big Pixel Pattern
				isRleRun = false;
				return nextBigLength;
			}

			// This must be the start of a big pixel pattern end previous known as big pixel patterns
			isRleRun = true;
			byte currentBigPixelData = pixelPatterns[offset];
			int runLength = 1;
			// The offset sits on a run of at least three equal bytes. This loop extends it as far
			// as the bytes match, up to the end of the data.
			for (int dataIndex = offset + 1; dataIndex < pixelPatternsLength; dataIndex++)
			{
				if (currentBigPixelData != pixelPatterns[dataIndex])
				{
					return runLength;
				}
				runLength++;
			}
			return runLength;

		}

		public static void WriteOutRasterLines(Stream output, byte[] encodedPixelPatternsPrevious, int encodedPixelPatternsLengthPrevious, int duplicateRowCount)
		{
			// Special Case if duplicate row count is one, we don't want use to use a rle for just one additional row (it's worse compression)
			if (duplicateRowCount == 1)
			{
				output.Write(encodedPixelPatternsPrevious, 0, encodedPixelPatternsLengthPrevious);
				return;
			}

			while (duplicateRowCount > 0)
			{
				byte rowCount = (duplicateRowCount > 255) ? (byte)255 : (byte)duplicateRowCount;

				// Repeat record: two zero bytes, 255, then a row count of 1..255, followed by the
				// encoded row once. For 600 identical rows this writes three records with counts
				// 255, 255 and 90.
				output.WriteByte(0);
				output.WriteByte(0);
				output.WriteByte(255);
				output.WriteByte(rowCount);
				output.Write(encodedPixelPatternsPrevious, 0, encodedPixelPatternsLengthPrevious);

				// Each record carries up to 255 rows, so the remaining count drops by 255 per
				// pass. When 255 or fewer remain, the count goes to zero or below and the loop
				// stops.
				duplicateRowCount -= 255;	// Don't include first row, previous includes that already
			}
		}

		// Process Raster Line is common to all RLE economic printing technologies (ACE based)
		public static void ProcessRasterLine(Stream output,
		                                     byte[] encodedPixelPatterns, int encodedPixelPatternsLength,
		                                     ref byte[] encodedPixelPatternsPrevious, ref int encodedPixelPatternsLengthPrevious,
		                                     ref int duplicateRowCount)
		{
			// If we have previous data, and we run into new data, output our previously recorded duplicate raster lines
			if (duplicateRowCount > 0)
			{
				WriteOutRasterLines(output, encodedPixelPatternsPrevious, encodedPixelPatternsLengthPrevious, duplicateRowCount);
			}

			// Since new data output we need to save it off
			if (encodedPixelPatternsPrevious == null || encodedPixelPatternsPrevious.Length < encodedPixelPatternsLength)
			{
				// Buffer isn't big enougbh, we need to reallocate it and set length
				encodedPixelPatternsPrevious = (byte[])encodedPixelPatterns.Clone();
				encodedPixelPatternsLengthPrevious = encodedPixelPatternsLength;
			}
			else
			{
				// We have a buffer big enough already try to reuse it
				Array.Copy(encodedPixelPatterns, encodedPixelPatternsPrevious, encodedPixelPatternsLength);
				encodedPixelPatternsLengthPrevious = encodedPixelPatternsLength;
			}

			// A count of one means the row just stored is waiting to be written, with no repeats
			// yet. Later identical lines raise this count.
			duplicateRowCount = 1;
		}

		// RLE encode data money 0 is 0, 128,X is non RLE, 0-127,X and 255-128,X are RLE values
		public static void RunLengthEncodeToStream(MemoryStream s, byte[] pixelPatterns, int offset, int length, bool isRleRun)
		{
			if (false == isRleRun)
			{
				while (length > 0)
				{
					int subRunLength = (length > 255) ? 255 : length;

					// A literal block is 128, then a length of 1..255, then that many raw bytes.
					// Longer literals are split, so 300 bytes become blocks of 255 and 45.
					s.WriteByte(128);
					s.WriteByte((byte)subRunLength);
					s.Write(pixelPatterns, offset, subRunLength);

					offset += subRunLength;
					length -= subRunLength;
				}
			}
			else
			{
				byte patternValue = pixelPatterns[offset];
				if (patternValue == 0)
				{
					// Encode	0 - 127
					while (length > 0)
					{
						// Zero runs are one byte each, 1..127. A run of 300 zero bytes becomes
						// 127, 127, 46.
						byte runLength = (length > 127) ? (byte)127 : (byte)length;
						s.WriteByte(runLength);
						length -= 127;
					}
				}
				else if (patternValue == 255)
				{
					while (length > 0)
					{
						// Runs of 255 bytes set bit 7 on the length byte. A full chunk of 127
						// becomes 255 (128|127), and a remainder of 5 becomes 133.
						byte runLength = (length > 127) ? (byte)255 : (byte)(128 | (byte)length);
						s.WriteByte(runLength);
						length -= 127;
					}
				}
				else
				{
					// Encode 0, RunLength, PatternByte
					while (length > 0)
					{
						s.WriteByte(0);
						byte runLength = (length > 255) ? (byte)255 : (byte)length;
						s.WriteByte(runLength);
						s.WriteByte(patternValue);
						length -= 255;
					}
				}
			}
		}
		#endregion

		#region IPrintDataPrinterLanguageGenerator

		public PrinterLanguageImageType PrinterLanguageImageTypeSupported()
		{
			return PrinterLanguageImageType.GEM;
		}

		public void PrintJobStart(DirectRenderData renderData, bool sendSTX = true)
		{
		}

		public void PrintJobEnd(DirectRenderData renderData)
		{
		}

		public void PrintPageStart(DirectRenderData renderData)
		{
			// Scale and Resolution Values//
			int dpix = renderData.xUPI;
			int dpiy = renderData.yUPI;

			// End Variables that should not be changed (called by protected members as well) //
			int w = (int)(renderData.fPageWidth * dpix);
			int h = (int)(renderData.fPageHeight * dpiy);

			// Drops all encoder state from the last page, so a line on this page can never count
			// as a repeat of one from the previous page.
			InitPrintPageMemberState();

			// Resets the new stream so each page holds only its own commands and image data.
			_encodedBitmapStreamBinaryWriter.Seek(0, SeekOrigin.Begin);
			_encodedBitmapStream.SetLength(0);

			AddCabStartOfLabelOptions(_encodedBitmapStreamBinaryWriter, w, h, dpix, dpiy);
			// This binary header comes straight after the start-image bytes, so these two calls
			// must stay in this order.
			WritePageHeader(_encodedBitmapStreamBinaryWriter, (ushort)w, (ushort)h);
		}

		public void PrintPageEnd(DirectRenderData renderData, DirectPrintPageData pageData)
		{
			// Output Final Duplicate Row as needed
			WriteOutRasterLines(_encodedBitmapStream, _encodedPixelPatternsPrevious, _encodedPixelPatternsLengthPrevious, _duplicateRowCount);

			AddCabEndOfLabelOptions(_encodedBitmapStreamBinaryWriter, /* cut */ true);

			// The page goes out to the job stream only after it is fully built, because the whole
			// image must lie between the start-image and end-of-data markers.
			renderData.PrintJobOutputStream.Write(_encodedBitmapStream.ToArray(), 0, (int)_encodedBitmapStream.Position);
		}

		public void SendEmptyLines(Stream destStream, int nEmptyLineCount)
		{

		}

		public void SendGraphicsLine(Stream destStream, byte[] lineData, short nByteCount)
		{
			int offset = 0;

			bool willDuplicate = true;

			// Lines are compared on their raw bytes before encoding. An identical line only raises
			// _duplicateRowCount and is not encoded again.
			if (_previousLineData == null)
			{
				// We have no buffered data, so we must be the first line

				_previousLineData = (byte[])lineData.Clone();
				willDuplicate = false;
			}
			else
			{
				// See if we're the same as the last line

				if (lineData.Length != _previousLineData.Length)
				{
					willDuplicate = false;
				}
				else
				{
					for (int x = 0; x < lineData.Length; x++)
					{
						if (lineData[x] != _previousLineData[x])
						{
							willDuplicate = false;
							break;
						}
					}
				}

				if (willDuplicate == false)
				{
					// Differs from candidate last duplicate data,
					// so remember this line instead
					_previousLineData = (byte[])lineData.Clone();
				}
			}

			if (willDuplicate == true)
			{
				// The data is the same as existing buffered data,
				// so increment that row
				_duplicateRowCount++;
				return;
			}

			byte[] data = lineData;

			//
			// RLE Encode Data
			//

			_encodedRowStream.SetLength(0);

			// Only the first nByteCount bytes are encoded, but the duplicate test above compares
			// the whole lineData array.
			while (offset < nByteCount)
			{
				bool isRleRun = false;
				int encodedPatternLength = FindNextPixelPatternLength(data, offset, nByteCount, out isRleRun);

				GEMPrintDataGenerator1.RunLengthEncodeToStream(_encodedRowStream, data, offset, encodedPatternLength, isRleRun);
				offset += encodedPatternLength;
			}

			_encodedPixelPatternsLength = (int)_encodedRowStream.Position;
			// Rewinding lets the Read below copy the row that was just encoded into the existing
			// buffer.
			_encodedRowStream.Position = 0;

			//
			// Save off this line as the previousline to prevent duplicates
			// and record information about number of duplicates we actually did see
			//

			if (_encodedPixelPatterns == null || _encodedPixelPatterns.Length < _encodedPixelPatternsLength)
			{
				// We're getting bigger let use the MemoryStream buffer directly avoid some copying
				_encodedPixelPatterns = _encodedRowStream.ToArray();
			}
			else
			{
				// We're Getting smaller, just copy what we already encoded, and don't waste more memory and slow down data handling
				_encodedRowStream.Read(_encodedPixelPatterns, 0, _encodedPixelPatternsLength);
			}

			ProcessRasterLine(_encodedBitmapStream,
							  _encodedPixelPatterns, _encodedPixelPatternsLength,
							  ref _encodedPixelPatternsPrevious, ref _encodedPixelPatternsLengthPrevious,
							  ref _duplicateRowCount);
		}

		public bool SupportsLineRepeat()
		{
			return false;
		}

		public IPrintDataPrinterLanguageGenerator Clone(bool createNewPrintPageAndLayers = false)
		{
			throw new NotSupportedException();
		}

		public void SendLineRepeat(Stream destStream, int nRepeatCount)
		{

		}

		public void SendMonoBitmap(DirectRenderData renderData, int? color, Stream bitmapImageData)
		{

		}

		public void SetRibbonColor(Stream destStream, bool bOverPrint, int nPromptType, bool bPrintInOrderSent, int nPanelColor)
		{

		}

		public void StartRunLengthLine(Stream destStream, int nByteCount)
		{

		}

		#endregion

		#region Helpers

		// Note this happens at the start of every print page
		private void InitPrintPageMemberState()
		{
			// Closing the writer also closes the old page stream. Both are created again just
			// below.
			if (_encodedBitmapStream != null)
			{
				// We can dispose the binary writer, because we're releasing the stream here anyway
				_encodedBitmapStreamBinaryWriter.Close();
			}
			_encodedBitmapStream = new MemoryStream();
			_encodedBitmapStreamBinaryWriter = new BinaryWriter(_encodedBitmapStream);

			_previousLineData = null;
			_duplicateRowCount = 0;

			if (_encodedRowStream != null)
			{
				_encodedRowStream.Close();
			}
			_encodedRowStream = new MemoryStream();

			_encodedPixelPatterns = null;
			_encodedPixelPatternsLength = 0;

			_encodedPixelPatternsLengthPrevious = 0;
			_encodedPixelPatternsPrevious = null;
		}

		#endregion

		#region CAB GEM Printer Header

		// Printer Commands //
		static byte[] CabRetLineFeed = new byte[] { 0x0D, 0x0A };                          // <Carriage Return><Line Feed>

		static byte[] CabStartImage = new byte[] { 0x1B, 0x3A };                          // <Start-Of-Image>:
		static byte[] CabEndOfImage = new byte[] { 0x1b, 0x65, 0x6e, 0x64, 0x2d, 0x6f, 0x66, 0x2d, 0x64, 0x61, 0x74, 0x61 };  // <End-Of-Data>

		// Modifiers within Printer Commands //
		static byte[] CabC1 = new byte[] { 0x43, 0x31 };                                    // "C1"
		static byte[] CabI = new byte[] { 0x49 };                                           // "I"
		static byte[] CabFloatZero = new byte[] { 0x30 };                                   // "0"
		static byte[] CabZero = new byte[] { 0x30 };                                        // "0"
		static byte[] CabSemiColin = new byte[] { 0x3b };                                   // ";"
		static byte[] CabComma = new byte[] { 0x2c };                                       // ","
		static byte[] CabImageName = new byte[] { 0x30 };                                   // "0"
		static byte[] CabA1 = new byte[] { 0x41, 0x31 };                                    // "A1"
		static byte[] CabEraseImage = new byte[] { 0x65, 0x49, 0x4D, 0x47, 0x3B, 0x2A };    // "eIMG;*"

		// Label Properties Commands //
		static byte[] CabMeasurementUnitsAreInInches = new byte[] { 0x6D, 0x69 };           // "mi" Used to tell the GEM to interpret measurements in Inches
		static byte[] CabZerosAreNotSlashed = new byte[] { 0x7A, 0x4F };                    // "zO" Used to tell the GEM to use a std zero rather that a 'slashed zero'
		static byte[] CabStartJob = new byte[] { 0x4A };                                    // "J" Start Job
		static byte[] CabSetPeelOffMode = new byte[] { 0x50 };                              // "P" Enable/Disable Peel Off Mode (also requires Peel Off Height)
		static byte[] CabSetLabelSize = new byte[] { 0x53 };                                // "S" Specify Label Size
		static byte[] CabDefineImage = new byte[] { 0x64, 0x49, 0x4d, 0x47 };               // "dIMG" 
		#endregion

		#region Page level commands
		private static void AddCabStartOfLabelOptions(BinaryWriter bw, int w, int h, int dpix, int dpiy)
		{
			bw.Write(CabMeasurementUnitsAreInInches);
			bw.Write(CabRetLineFeed);
			bw.Write(CabZerosAreNotSlashed);
			bw.Write(CabRetLineFeed);
			bw.Write(CabStartJob);
			bw.Write(CabRetLineFeed);

			const int NotPeelingOffLabel = 1;
			const int EnablePeelOff = 2;

			int nPeelingOffLabel = NotPeelingOffLabel;

			if (nPeelingOffLabel == EnablePeelOff)
			{
				double dPeelingOffHeight = 0.0d;
				bw.Write(CabSetPeelOffMode);
				bw.Write(DoubleAsCabString(dPeelingOffHeight));
				bw.Write(CabRetLineFeed);
			}

			// The gap is zero, so pitch and height come out equal.
			const double dPaperHeight = 0.0d;    // Also known as the "Gap" or "Notch"
			const double dPrintStart = 0.0d;

			// Sizes are given in inches, as the "mi" command set above. For example, 812 px at 203
			// dpi gives 4.0000.
			double dLabelPitch = (double)h / (double)dpiy;            // The total length of the print media (space needed to print the media in its entirety)
			double dLabelHeight = (double)(h + dPaperHeight) / dpiy;  // +Gap

			double dLabelWidth = (double)w / dpix;

			// set label size
			bw.Write(CabSetLabelSize);
			bw.Write(CabFloatZero);
			bw.Write(CabComma);
			bw.Write(DoubleAsCabString(dPrintStart));
			bw.Write(CabComma);
			bw.Write(DoubleAsCabString(dLabelPitch));
			bw.Write(CabComma);
			bw.Write(DoubleAsCabString(dLabelHeight));
			bw.Write(CabComma);
			bw.Write(DoubleAsCabString(dLabelWidth));
			bw.Write(CabRetLineFeed);

			// Erase Image
			bw.Write(CabEraseImage);
			bw.Write(CabRetLineFeed);

			bw.Write(CabDefineImage);
			bw.Write(CabSemiColin);
			bw.Write(CabImageName);
			bw.Write(CabRetLineFeed);
			bw.Write(CabStartImage);
		}

		/// <summary>
		/// Closes the image with end-of-data, then sends the commands that follow the image: "I",
		/// "A1", and a final erase.
		/// </summary>
		private static void AddCabEndOfLabelOptions(BinaryWriter bw, bool cut)
		{
			// Define Image Definition
			// <Image-Size-C1><Prefix-Character-I><Check-Sum>,<Reprint-Duplicate-Count>;<Image-Name>
			// <ObjectDefinition>
			// <Start-Of-Image>
			bw.Write(CabEndOfImage);
			bw.Write(CabRetLineFeed);
			bw.Write(CabI);
			bw.Write(CabFloatZero);
			bw.Write(CabComma);
			bw.Write(CabFloatZero);
			bw.Write(CabComma);
			bw.Write(CabZero);
			bw.Write(CabSemiColin);
			bw.Write(CabImageName);
			bw.Write(CabRetLineFeed);
			bw.Write(CabA1);
			bw.Write(CabRetLineFeed);
			bw.Write(CabEraseImage);
			bw.Write(CabRetLineFeed);
		}
		#endregion

		#region GEM Printer Header
		/// <summary>
		/// Writes eight 16-bit big-endian words. Only the last two change, holding the page width
		/// and height in pixels.
		/// </summary>
		private static void WritePageHeader(BinaryWriter bw, ushort w, ushort h)
		{
			WriteWord(bw, 1);
			WriteWord(bw, 8);
			WriteWord(bw, 1);
			WriteWord(bw, 1);
			WriteWord(bw, 0x55);
			WriteWord(bw, 0x55);
			// Sizes above 65535 pixels are cut short by the ushort casts in PrintPageStart.
			WriteWord(bw, w);
			WriteWord(bw, h);
		}
		#endregion

		#region bit7 commands

		/// <summary>
		/// High byte first, so 0x0155 is written as 01 55. This ignores BinaryWriter's
		/// little-endian order.
		/// </summary>
		private static void WriteWord(BinaryWriter bw, UInt16 value)
		{
			byte hi = (byte)((value >> 8) & 0xff);
			byte lo = (byte)(value & 0xff);
			bw.Write(hi);
			bw.Write(lo);
		}
		#endregion

		#region Helper Functions
		static byte[] DoubleAsCabString(double value)
		{
			// InvariantCulture keeps the decimal point a '.' whatever the machine's locale. F4
			// always gives four decimal places.
			String asString = value.ToString("F4", CultureInfo.InvariantCulture);
			return Encoding.ASCII.GetBytes(asString);
		}
		#endregion

		public bool RequiresSingleLabelPrintJobs()
		{
			return false;
		}
	}
}
