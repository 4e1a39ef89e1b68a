using System.IO;

namespace PrintEngine.Printing.Direct
{
	/// <summary>
	/// RLE is pinned to 0; the values after it follow on in declaration order.
	/// </summary>
	public enum PrinterLanguageImageType
	{
        RLE=0,
        JSON,
        GEM
	}

    /// <summary>
    /// Values are implicit, so reordering these members changes their numbers.
    /// </summary>
    public enum LabelHilightOption
    {
        DrawDashedLines,
        Cutout,
        None
    }
    
    /// <summary>
	/// interface for print data printer language generators (PDPL, HPPL, ...)
	/// This is the generic interface.  
	/// Each language supported needs to provide functions with 
	/// these names and functionality
	/// </summary>
	[System.CLSCompliant(false)]
	public interface IPrintDataPrinterLanguageGenerator
	{
		/// <summary>
		/// write job start if any (only once, at the start of the print job)
		/// Typically maps to commands "newjob", "jobstart", etc.
		/// </summary>
        /// <param name="renderData"></param>
        /// <param name="sendSTX"></param>
		void PrintJobStart(DirectRenderData renderData, bool sendSTX = true);

		/// <summary>
		/// write any commands at beginning of label (page)
		/// This is an optional function that can be a no-op for languages that
		/// do not need it.  If more than 1 command is desired at the begining of a label,
		/// do n++ and use RES_ definitions to put SCPL (or other language) statements
		/// into your language pool
		/// </summary>
        /// <param name="renderData"></param>
		void PrintPageStart(DirectRenderData renderData);

		/// <summary>
		/// write any commands at the end of the page (label), for example,
		/// SCPL "OPTION END 2300" commmand to specify label length
		/// </summary>
        /// <param name="renderData"></param>
        /// <param name="pageData"></param>
		void PrintPageEnd(DirectRenderData renderData, DirectPrintPageData pageData);

		/// <summary>
		/// write any commands at end of print job, for example, SCPL "END"
        /// </summary>
        /// <param name="renderData"></param>
		void PrintJobEnd(DirectRenderData renderData);

		/// <summary>
		/// generic function to send empty (blank) lines to the current printer langauge command stream
		/// </summary>
		/// <param name="destStream"></param>
		/// <param name="nEmptyLineCount"></param>
		void SendEmptyLines(Stream destStream, int nEmptyLineCount);
		/// <summary>
		/// PDPL specific - start a new run length line (e.g. \x1BN170\x00) for a 170-byte
		/// run length (170 is max as bit[8] must be set in the last byte of the line)
		/// Generically, this part of the command should be called "Start Line" where the number specifies how
		/// many bytes follow that constitute the line
        /// This function for PDPL has been broken into the start and send functions below because the GCPL
        /// function does not support a end line parameter, but instead needs to send the line directly as binary bits
		/// </summary>
		/// <param name="destStream"></param>
		/// <param name="nByteCount"></param>
		void StartRunLengthLine(Stream destStream, int nByteCount);
		/// <summary>
		/// Send the actual line of binary data
		/// </summary>
		/// <param name="destStream"></param>
		/// <param name="pData"></param>
		/// <param name="nByteCount"></param>
		void SendGraphicsLine(Stream destStream, byte[] pData, short nByteCount);
		/// <summary>
		/// generic function to return if this language supports telling a line to repeat itself a certain number of times
		/// </summary>
		/// <returns></returns>
		bool SupportsLineRepeat();
		/// <summary>
		/// generic function to send a line repeat command to the printer language command stream
		/// </summary>
		/// <param name="destStream"></param>
		/// <param name="nRepeatCount"></param>
		void SendLineRepeat(Stream destStream, int nRepeatCount);
		/// <summary>
		/// returns the language enum that the language supports for sending images to the printer
		/// </summary>
		/// <returns></returns>
		PrinterLanguageImageType PrinterLanguageImageTypeSupported();
		/// <summary>
		/// generic function for a printer language supporting setting the color
		/// ribbon to a certain color for images and barcodes.  It is assumed that
		/// on all printers with multiple ribbon colors that the ability to specify color
		/// and over-minimum-lamination exists.  For example, SCPL i5100 must specify
		/// color normally as it has no APCS automatic color selection
		/// Note that this function is used completey differently between ENDOR and beyond
		/// printers, and is never called in 1x1x300.
		///	For SCPL the string sent for ENDOR printers was:
		/// OPTION UNI_ON", "OPTION UNI_RACE " + currentColor.ToString("d"),
		///	For SCPL the string sent for ENDORy printers was:
		/// ptionPrintOption.color_on), currentColor),GetWiperSequence()
		///	For GCPL the string sent for NON-ENDOR printers was:
		///	"GECIL,C1,0,," where 1 is the input color integer value (black=0, red=1,
		/// blue=2, green=3, png=4, and 2018=5; see GCPLCommands.cs for more definitions
        /// and 'bOverPrint' (a language reserved word) is false unless set otherwise, 
        /// in which case the PrintRibbonColor class will replace the last (and 5th "0") with a "1"
        /// For GCPL the string sent for ENDOR printers was:
		/// lDisp.m_PrintInfo.LineOption),GetConnectionConfig(config),GetSMSColorSequence(config, color)
        /// where each of these are function calls that return a string to the driver for command printer output
		/// </summary>
		/// <param name="destStream"></param>
		/// <param name="bOverPrint"></param>
		/// <param name="nPromptType"></param>
		/// <param name="bPrintInOrderSent"></param>
		/// <param name="nPanelColor"></param>
		void SetRibbonColor(Stream destStream, bool bOverPrint,
							int nPromptType, bool bPrintInOrderSent,
                            int nPanelColor);
        /// <summary>
        /// Sends the monochrome bitmap of a print page to the printer language command stream.
        /// PDPL and GCPL build varying increment bitmaps with the image pages rather than with the
        /// individual layer, so this gets called for print pages, not print layers, and converts
        /// all print pages with image layers to 1 bitmap
        /// </summary>
        /// <param name="renderData"></param>
        /// <param name="color"></param>
        /// <param name="bitmapImageData"></param>
        void SendMonoBitmap(DirectRenderData renderData, int? color, Stream bitmapImageData);

        /// <summary>
        /// When this returns true, the streaming block records the output stream position after
        /// each PrintJobEnd in PrintJobMarkers, so the stream can be split into single-label jobs.
        /// </summary>
        bool RequiresSingleLabelPrintJobs();
        /// <summary>
        /// Creates a new object that is a copy of the current instance.
        /// </summary>
        /// <param name="createNewPrintPageAndLayers">Create a new list of print pages and layers if true. Default value is false.</param>
        /// <returns></returns>
        IPrintDataPrinterLanguageGenerator Clone(bool createNewPrintPageAndLayers = false);
    }
}
