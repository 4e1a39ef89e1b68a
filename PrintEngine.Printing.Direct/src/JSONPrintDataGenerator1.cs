/*
 * Writes a print job as a JSON-based stream: one job header, then one header per page whose layers
 * are LZ4-compressed bitmaps. Each header is a fixed 16-byte marker, a reserved length slot, and
 * the serialized JSON; the slot is filled in once the JSON has been written. PrintJobStart must
 * run first because it creates the job GUID that every page refers to. Between PrintPageStart and
 * PrintPageEnd, SendMonoBitmap adds layers to the page being built. PrintPageEnd then adds
 * post-print and RFID operations chosen from the render options and writes the page.
 */
using LZ4ps;
using PE.Printing.Direct;
using PrintEngine.Common;
using PrintEngine.Logging;
using PrintEngine.PrinterServices;
using PrintEngine.Serialization;
using PrintEngine.UDF;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace PrintEngine.Printing.Direct
{
    public class JSONPrintDataGenerator1 : IPrintDataPrinterLanguageGenerator
    {

        /// <summary>
        /// Job identifier created in PrintJobStart; the job header and every page header carry it.
        /// </summary>
        private string _printJobGuid;
        /// <summary>
        /// Counts the layers added to the current page; PrintPageStart sets it back to zero.
        /// </summary>
        private long _pageBmpLayersAdded;
        /// <summary>
        /// Stream position of the current page header's 4-byte length slot, filled in by
        /// EndJSONPrintPage.
        /// </summary>
        private long _pageHeaderSizePos;
        /// <summary>
        /// Bytes per 1-bit-per-pixel raster line, padded to a multiple of 4, worked out in
        /// PrintPageStart and used by SendGraphicsLine.
        /// </summary>
        private int _bmpPixelLineByteCount;

        /// <summary>
        /// Page being built between StartJSONPrintPage and EndJSONPrintPage; it is set to null once
        /// the page is written to a stream.
        /// </summary>
        internal PE.Printing.Direct.JsonPrintJobPage JsonPrintPage { get; set; }

        /// <summary>
        /// Layers collected for the current page; EndJSONPrintPage attaches them to JsonPrintPage.
        /// </summary>
        protected List<PE.Printing.Direct.JsonLayer> JsonLayers { get; set; }

         protected long PageHeaderSizePos
         {
             get
             {
                 return _pageHeaderSizePos;
             }
             set
             {
                 _pageHeaderSizePos = value;
             }
         }

        protected string PrintJobGuid
        {
            get
            {
                return _printJobGuid;
            }
            set
            {
                _printJobGuid = value;
            }
        }

        /// <summary>
        /// sendSTX is not used. The "N" format gives 32 hex digits without hyphens. The job header
        /// is written at once, so renderData.PrintJobOutputStream must be set and seekable here.
        /// </summary>
        public virtual void PrintJobStart(DirectRenderData renderData, bool sendSTX = true)
        {
            _printJobGuid = Guid.NewGuid().ToString("N");

            GenerateJSONPrintJobHeader(renderData);
        }

        public virtual void PrintPageStart(DirectRenderData renderData)
        {
            // Layer count starts again for each page.
            _pageBmpLayersAdded = 0;

            // Page width times units per inch gives the raster width in pixels, truncated.
            int nPixelLineWidth = (int)(renderData.fPageWidth * renderData.xUPI);
            // Rounds the line up to whole 32-bit words of 1-bit pixels. For example, 600 pixels
            // gives (631 / 32) = 19 words, so 76 bytes.
            _bmpPixelLineByteCount = (((nPixelLineWidth) + 31) / 32) * 4;

            StartJSONPrintPage(renderData);
        }

        /// <summary>
        /// Everything collected since PrintPageStart is written here; see EndJSONPrintPage.
        /// </summary>
        public virtual void PrintPageEnd(DirectRenderData renderData, DirectPrintPageData pageData)
        {
            EndJSONPrintPage(renderData, pageData);
        }

        /// <summary>
        /// The job ends without writing a trailer, since each header already holds its own length.
        /// </summary>
        public virtual void PrintJobEnd(DirectRenderData renderData)
        {
        }

        /// <summary>
        /// This generator writes no run-length or empty-line data; graphics arrive as bitmap layers
        /// or through SendGraphicsLine.
        /// </summary>
        public void SendEmptyLines(Stream destStream, int nEmptyLineCount)
        {
        }

        public void StartRunLengthLine(Stream destStream, int nByteCount)
        {
        }

        /// <summary>
        /// Inverts the caller's buffer in place before writing it, so pData is changed when this
        /// returns. For example, 0x0F becomes 0xF0.
        /// </summary>
        public void SendGraphicsLine(Stream destStream, byte[] pData, short nByteCount)
        {
            for (int i = 0; i < nByteCount; i++)
            {
                pData[i] = (byte)~pData[i];
            }
            destStream.Write(pData, 0, nByteCount);

            // Pads the line to _bmpPixelLineByteCount with 0xFF bytes. Only gaps of 1 to 3 bytes
            // are padded: with 76 bytes per line and nByteCount 75, one 0xFF byte is written.
            int paddingBytes = _bmpPixelLineByteCount - nByteCount;

            if (paddingBytes > 0 && paddingBytes < 4)
            {
                byte[] paddedBytes = { 0xFF, 0xFF, 0xFF, 0xFF };
                destStream.Write(paddedBytes, 0, paddingBytes);
            }
        }

        /// <summary>
        /// Returns false to say line repeats are not supported; SendLineRepeat writes nothing.
        /// </summary>
        public bool SupportsLineRepeat()
        {
            return false;
        }

        public void SendLineRepeat(Stream destStream, int nRepeatCount)
        {
        }

        /// <summary>
        /// Tells callers this generator takes JSON image data.
        /// </summary>
        public PrinterLanguageImageType PrinterLanguageImageTypeSupported()
        {
            return PrinterLanguageImageType.JSON;
        }

        /// <summary>
        /// Ribbon colour is not sent as a command; each layer carries its own colour through
        /// SendMonoBitmap.
        /// </summary>
        public void SetRibbonColor(Stream destStream, bool bOverPrint, int nPromptType, bool bPrintInOrderSent, int nPanelColor)
        {
        }

        /// <summary>
        /// color is a packed 0xRRGGBB value or null; see AddJSONPrintPageLayer.
        /// </summary>
        public void SendMonoBitmap(DirectRenderData renderData, int? color, Stream bitmapImageData)
        {
            AddJSONPrintPageLayer(renderData, color, bitmapImageData);
        }

        /// <summary>
        /// Creates an instance of the runtime type, so derived generators need a parameterless
        /// constructor. The new instance gets the job GUID and page header slot, but
        /// _pageBmpLayersAdded and _bmpPixelLineByteCount keep their defaults. Without
        /// createNewPrintPageAndLayers, both generators share the same page object and layer list,
        /// so layers added through either one are seen by both.
        /// </summary>
        public IPrintDataPrinterLanguageGenerator Clone(bool createNewPrintPageAndLayers = false)
        {
            var newGenerator = Activator.CreateInstance(GetType()) as JSONPrintDataGenerator1;
            if (newGenerator != null)
            {
                newGenerator.PageHeaderSizePos = PageHeaderSizePos;
                newGenerator.PrintJobGuid = PrintJobGuid;

                if (createNewPrintPageAndLayers)
                {
                    if (JsonPrintPage != null)
                    {
                        // Fresh page with the same file name, job, page number and size, but with
                        // the RFID flag set to false and no layers or operations copied.
                        newGenerator.JsonPrintPage = new PE.Printing.Direct.JsonPrintJobPage(JsonPrintPage.PrintFileName, JsonPrintPage.JobID, JsonPrintPage.PageNumber, JsonPrintPage.LabelWidth, JsonPrintPage.LabelHeight, false);
                    }

                    newGenerator.JsonLayers = new List<PE.Printing.Direct.JsonLayer>();
                }
                else
                {
                    newGenerator.JsonPrintPage = JsonPrintPage;
                    newGenerator.JsonLayers = JsonLayers;
                }
            }

            return newGenerator;
        }

        /// <summary>
        /// Writes the fixed 16-byte marker, then moves past 4 bytes to reserve a length slot, and
        /// returns that slot's position. The caller writes its JSON next and then fills the slot,
        /// so the stream must support Position and seeking.
        /// </summary>
        protected long InitializeJsonHeader(Stream destStream)
        {
            // Marker written before both the job header and each page header.
            var id = new byte[] 
            { 0x7F, 0x42, 0xEE, 0x41, 0xA9, 0x1D, 0x40, 0x90, 0x9B, 0xEC, 0xFF, 0x7A, 0x66, 0x14, 0xCC, 0x22 };

            destStream.Write(id, 0, id.Length);
            
            var jsonHeaderSizeBytePos = destStream.Position;
            destStream.Position += 4;

            return jsonHeaderSizeBytePos;
        }

        protected void GenerateJSONPrintJobHeader(DirectRenderData renderData)
        {
            string jobName = renderData.Options.DocumentName;
            string authorName = renderData.Options.AuthorName;
            string printType = renderData.Options.PrintJobType.ToString();
            // Double-sided jobs are marked "ManualDuplex"; every other SideToPrint value is marked
            // "Simplex".
            string sides = renderData.Options.SideToPrint == SideToPrint.DoubleSided ? "ManualDuplex" : "Simplex";

            byte[] jsonData = null;

            // Format string for DateTime.Now, giving 14 digits from year down to seconds.
            string dateAdded = "yyyyMMddHHmmss";

            var jsonHeaderSizeBytePos = InitializeJsonHeader(renderData.PrintJobOutputStream);
            // Double-sided jobs count each side as a page. For example, 3 pages printed
            // double-sided give a pageCount of 6.
            int pageCount = renderData.Options.SideToPrint == SideToPrint.DoubleSided ? renderData.printJobPageCount * 2 : renderData.printJobPageCount;

            int printStyle;
            bool usePrinterSettings;
            // Only the printer models recognised in UseFlashSupplyJobValues get the copy and
            // post-print fields; other printers get the plain header.
            if (UseFlashSupplyJobValues(renderData, out printStyle, out usePrinterSettings))
            {
                int countPerMultipleCopy = pageCount;
                int countCopies = renderData.Options.LabelCopies;

                // Without collation on the printer, the copy count sent is 1. With collation, the
                // total page count is multiplied by the copies: 6 pages and 2 copies give
                // pageCount 12 and countPerMultipleCopy 6.
                if (!renderData.Options.CollateOnPrinter)
                {
                    countCopies = 1;
                }
                else
                {
                    pageCount = pageCount * countCopies;
                }

                // When the printer's own post-print settings are not used, the options' speed and
                // energy values are put into the header, scaled by 1000 and 5.
                if (!usePrinterSettings)
                {
                    JsonPrintJobHeaderFlashWithPostPrintData jsonPrintJobHeader = new JsonPrintJobHeaderFlashWithPostPrintData(_printJobGuid, jobName, authorName,
                    DateTime.Now.ToString(dateAdded), pageCount, renderData.substrateTapePartName, printType, "VELMENIX", sides, renderData.Options.ClientId,
                    renderData.Options.PostPrintSpeedValue * 1000, renderData.Options.PostPrintEnergyValue * 5, printStyle, renderData.Options.PostPrintPrnHeaderUserOption, 
                    countPerMultipleCopy, countCopies, renderData.Options.CollateOnPrinter, renderData.Options.HasRfidOperations);
                    jsonData = jsonPrintJobHeader.Serialize();
                }
                else
                {
                    JsonPrintJobHeaderFlashWithoutPostPrintData jsonPrintJobHeader = new JsonPrintJobHeaderFlashWithoutPostPrintData(_printJobGuid, jobName, authorName,
                    DateTime.Now.ToString(dateAdded), pageCount, renderData.substrateTapePartName, printType, "VELMENIX", sides, renderData.Options.ClientId,
                    renderData.Options.PostPrintPrnHeaderUserOption, countPerMultipleCopy, countCopies, renderData.Options.CollateOnPrinter, renderData.Options.HasRfidOperations);
                    jsonData = jsonPrintJobHeader.Serialize();
                }
            }
            else
            {
                // The plain header gets zero copy counts and false for collation.
                JsonPrintJobHeader jsonPrintJobHeader = new JsonPrintJobHeader(_printJobGuid, jobName, authorName,
                    DateTime.Now.ToString(dateAdded), pageCount, renderData.substrateTapePartName, printType, "VELMENIX", sides, renderData.Options.ClientId,
                    renderData.Options.PostPrintPrnHeaderUserOption, 0, 0, false);
                jsonData = jsonPrintJobHeader.Serialize();
            }

            renderData.PrintJobOutputStream.Write(jsonData, 0, jsonData.Length);
            // Length of the JSON alone: bytes written after the 4-byte slot. It is then stored
            // back into the slot reserved by InitializeJsonHeader.
            long imagePos = renderData.PrintJobOutputStream.Position - jsonHeaderSizeBytePos - 4;
            StreamUtility.WriteLongAtPos(renderData.PrintJobOutputStream, imagePos, jsonHeaderSizeBytePos);
        }

        protected void StartJSONPrintPage(DirectRenderData renderData)
        {
            // For example, page 3 gives "Page3.prn".
            string fileName = "Page" + Convert.ToString(renderData.currentPagePrinting) + ".prn";
            // Page size is multiplied by 1000 and truncated to an int.
            int labelWidth = (int)(renderData.fPageWidth * 1000);
            int labelHeight = (int)(renderData.fPageHeight * 1000);
            // A page is marked as RFID only when both the label and the printer are RFID.
            bool isRfidPage = renderData.Options.IsRfidLabel && renderData.Options.IsRfidPrinter;

            // With no output stream, no header slot is reserved and _pageHeaderSizePos keeps its
            // old value; the page is still built in memory.
            if (renderData.PrintJobOutputStream != null)
            {
                _pageHeaderSizePos = InitializeJsonHeader(renderData.PrintJobOutputStream);
            }
            // Page number passed is currentPagePrinting minus one.
            JsonPrintPage = new PE.Printing.Direct.JsonPrintJobPage(fileName, _printJobGuid, renderData.currentPagePrinting - 1, labelWidth, labelHeight, isRfidPage);
            JsonLayers = new List<PE.Printing.Direct.JsonLayer>();
        }

        protected void AddJSONPrintPageLayer(DirectRenderData renderData, int? color, Stream bitmapImageData)
        {
            PE.Printing.Direct.JsonColor layerColor = null;

            // Takes the packed colour apart byte by byte. For example, 0xFF8000 gives r=255,
            // g=128, b=0. A null color leaves the layer without a colour.
            if (color.HasValue)
            {
                int r = (color.Value >> 0x10) & 0xFF;
                int g = (color.Value >> 0x8) & 0xFF;
                int b = (color.Value >> 0x0) & 0xFF;
                layerColor = new PE.Printing.Direct.JsonColor(r, g, b);
            }

            byte[] rgBitmapImageData;

            // With process colour panels, the stream must be a MemoryStream that already holds a
            // complete BMP; only its image size field is rewritten. Otherwise a 1-bit bitmap is
            // built from the raster line count and pixel width.
            if (renderData.m_cProcessColorPanels != null)
            {
                rgBitmapImageData = ((MemoryStream)bitmapImageData).ToArray();
                UpdateImageSizeBytes(rgBitmapImageData);
            }
            else
            {
                rgBitmapImageData = BitmapUtility.CreateMonoBitmap(bitmapImageData, renderData.nRasterLinePixelCount, renderData.nRasterLineCount, renderData.xUPI);
            }

            // LZ4-compressed, then Base64-encoded, with no length prefix, unlike
            // BuildCompressedBase64.
            var lz4Data = System.Convert.ToBase64String(LZ4Codec.Encode32(rgBitmapImageData, 0, rgBitmapImageData.Length));

            JsonLayers.Add(new PE.Printing.Direct.JsonLayer(layerColor, lz4Data, "lz4"));
            _pageBmpLayersAdded++;
        }

        protected void UpdateImageSizeBytes(byte[] bmpData)
        {
            // Offset 14 of a BMP holds the info header size; 0x28 (40) is the standard
            // BITMAPINFOHEADER. Only that layout is patched, and other layouts are left unchanged.
            if (bmpData[14] == 0x28)
            {
                int calcImageSize = CalculateImageSize(bmpData);
                // Writes the computed size little-endian into the biSizeImage field at offsets 34
                // to 37.
                bmpData[34] = (byte)(calcImageSize & 0xFF);
                bmpData[35] = (byte)((calcImageSize >> 8) & 0xFF);
                bmpData[36] = (byte)((calcImageSize >> 16) & 0xFF);
                bmpData[37] = (byte)((calcImageSize >> 24) & 0xFF);
            }
        }

        /// <summary>
        /// Reads the little-endian width at offsets 18 to 21 and the height at 22 to 25. It does
        /// this by building hex strings from the highest byte down and parsing them.
        /// </summary>
        protected int CalculateImageSize(byte[] bmpData)
        {
            string hexWidth = string.Empty;
            string hexHeight = string.Empty;

            for (int i = 21; i > 17; i--)
            {
                hexWidth += bmpData[i].ToString("X").PadLeft(2, '0');
            }

            for (int i = 25; i > 21; i--)
            {
                hexHeight += bmpData[i].ToString("X").PadLeft(2, '0');
            }

            int intWidth = int.Parse(hexWidth, System.Globalization.NumberStyles.HexNumber);
            int intHeight = int.Parse(hexHeight, System.Globalization.NumberStyles.HexNumber);

            // Rounds the width up to 32 bits and divides by 8 to get bytes per 1-bit row, then
            // multiplies by the height. For example, width 100 gives 128 / 8 = 16 bytes, and
            // height 50 gives 800.
            return (((intWidth + 31) & ~31) / 8) * intHeight;
        }

        private void EndJSONPrintPage(DirectRenderData renderData, DirectPrintPageData pageData)
        {
            // The layer list is attached by reference, so it must not be reused for another page.
            JsonPrintPage.Pages.Layers = JsonLayers;

            // A preview is added only when both the image pipeline and the preview data are
            // present; its format name is upper-cased.
            if (renderData.ImageProcessingPipeline != null && renderData.PagePreview != null)
            {
                JsonPrintPage.Pages.PagePreview = new PE.Printing.Direct.PagePreview(renderData.PagePreview.Format.ToString().ToUpper(),
                    renderData.PagePreview.Compression, renderData.PagePreview.Data);
            }

            if (!string.IsNullOrWhiteSpace(renderData?.Options?.SetQualityMode))
            {
                JsonPrintPage.Pages.PrePrintOperations.Add(new PE.Printing.Direct.JsonPrePrintOperation(
                    renderData.Options.SetQualityMode.ToString()));
            }

            // When the printer's settings are to be used and post-print is not off, a single
            // "SetByPrinter" operation takes the place of the option-driven ones.
            if (renderData.Options.PostPrintUsePrinterSettings &&
                renderData.Options.PostPrintUserSelectedMode != PrintEngine.PrinterServices.PostPrintUserSelectedMode.PostPrintOff)
            {
                JsonPrintPage.Pages.PostPrintOperations.Add(new PE.Printing.Direct.JsonPostPrintOperation(null, null, null, null,
                    null, null, null, null, "SetByPrinter"));
            }
            else
            {
                SetPostPrintOperations(renderData);
            }

            // RFID operations are added after post-print operations, and only when the page has
            // RFID data.
            SetRfidOperations(renderData, pageData);

            // With no output stream, the page and its layers stay in memory on JsonPrintPage and
            // JsonLayers.
            if (renderData.PrintJobOutputStream != null)
            {
                byte[] pageHeader = JsonPrintPage.Serialize();

                renderData.PrintJobOutputStream.Write(pageHeader, 0, pageHeader.Length);
                // Same length backfill as the job header: the JSON byte count after the page's
                // slot.
                long imagePos = renderData.PrintJobOutputStream.Position - _pageHeaderSizePos - 4;
                StreamUtility.WriteLongAtPos(renderData.PrintJobOutputStream, imagePos, _pageHeaderSizePos);

                // Cleared after writing; the next page needs PrintPageStart to create new ones.
                JsonPrintPage = null;
                JsonLayers = null;
            }
        }

        /// <summary>
        /// Adds at most one of shear, perforate or cut marks. Flag and wrap are added if the
        /// generator supports them. Then at most one mode-specific operation is added: tear, peel,
        /// cut marks or standard print.
        /// </summary>
        private void SetPostPrintOperations(DirectRenderData renderData)
        {
            // isSide2 is true for either manual side mode, side 1 or side 2.
            var isSide2 = renderData.Options.PostPrintUserSelectedMode == PostPrintUserSelectedMode.PostPrintManualSide1 ||
                 renderData.Options.PostPrintUserSelectedMode == PostPrintUserSelectedMode.PostPrintManualSide2;

            // The cut group is skipped when a label-taken sensor accessory is installed or when
            // Cut is not in SupportedPostProcessingOptions.
            if (
                renderData.Options.PostPrintAccessoryTypeInstalled != PostPrintAccessoryInstalled.WithLabelTakenSensor &&
                renderData.Options.PostPrintAccessoryTypeInstalled != PostPrintAccessoryInstalled.WithLabelTakenSensorAndFlag &&
                SupportedPostProcessingOptions.HasFlag(PostProcessingOptions.Cut)
                )
            {
                bool isCutByOptions = IsShearByOptions(renderData);
                bool isPerfByOptions = IsPerforateByOptions(renderData);
                bool isMarkCutByOption = IsDrawCutMarkByOptions(renderData);

                // The three checks are tried in order and the first match wins. Shear is never
                // chosen when the option is PerforateAfterRow.
                if (isCutByOptions && renderData.Options.EndOfJobCutOption != EndOfJobCutOption.PerforateAfterRow)
                {
                    JsonPrintPage.Pages.PostPrintOperations.Add(new PE.Printing.Direct.JsonPostPrintOperation("Shear", null, null,
                        null, null, null, null, null, null));
                }
                else if (isPerfByOptions)
                {
                    JsonPrintPage.Pages.PostPrintOperations.Add(new PE.Printing.Direct.JsonPostPrintOperation("Perforated",
                        null, null, null, null, null, null, null, null));
                }
                else if (isMarkCutByOption && !isSide2)
                {
                    JsonPrintPage.Pages.PostPrintOperations.Add(new PE.Printing.Direct.JsonPostPrintOperation(null, null, null,
                        "DrawCutMarks", null, null, null, null, null));
                }
            }

            // The base class supports only Cut, so flag and wrap are added only by derived classes
            // that return those flags.
            if (SupportedPostProcessingOptions.HasFlag(PostProcessingOptions.Flag))
            {
                JsonPrintPage.Pages.PostPrintOperations.Add(new PE.Printing.Direct.JsonPostPrintOperation(null, PostProcessingOptions.Flag.ToString(),
                  null, null, null, null, null, null, null));
            }

            if (SupportedPostProcessingOptions.HasFlag(PostProcessingOptions.Wrap))
            {
                JsonPrintPage.Pages.PostPrintOperations.Add(new PE.Printing.Direct.JsonPostPrintOperation(null, null, PostProcessingOptions.Wrap.ToString(),
                    null, null, null, null, null, null));
            }

            if (renderData.Options.PostPrintUserSelectedMode != PostPrintUserSelectedMode.PostPrintOff)
            {
                // Tear takes priority over the mode-specific branches below; IsTearByOptions is
                // true only for manual side 1 on the last page.
                if (IsTearByOptions(renderData))
                {
                    JsonPrintPage.Pages.PostPrintOperations.Add(new PE.Printing.Direct.JsonPostPrintOperation(null, null, null, null,
                        null, "Tear", null, null, null));
                }
                else if (renderData.Options.PostPrintUserSelectedMode == PostPrintUserSelectedMode.PostPrintPeel)
                {
                    // OfflineManual peel sends "PeelPresentManualNext"; every other peel mode
                    // sends "PeelPresentAutoNext".
                    if (renderData.Options.PostPrintUserSelectedPeelMode == PostPrintUserSelectedPeelMode.OfflineManual)
                    {
                        JsonPrintPage.Pages.PostPrintOperations.Add(new PE.Printing.Direct.JsonPostPrintOperation(null, null, null, null,
                            null, null, JSONPrintDataGenerator1.PostProcessingOptions.PeelPresentManualNext.ToString(), null, null));
                    }
                    else
                    {
                        JsonPrintPage.Pages.PostPrintOperations.Add(new PE.Printing.Direct.JsonPostPrintOperation(null, null, null, null,
                            null, null, JSONPrintDataGenerator1.PostProcessingOptions.PeelPresentAutoNext.ToString(), null, null));
                    }
                }
                else if (renderData.Options.PostPrintUserSelectedMode == PostPrintUserSelectedMode.PostPrintManualSide1)
                {
                    if (IsDrawCutMarkByOptions(renderData))
                    {
                        JsonPrintPage.Pages.PostPrintOperations.Add(new PE.Printing.Direct.JsonPostPrintOperation(null, null, null,
                            "DrawCutMarks", null, null, null, null, null));
                    }
                    else if (renderData.Options.PostPrintAccessoryTypeInstalled == PostPrintAccessoryInstalled.WithLabelTakenSensor ||
                        renderData.Options.PostPrintAccessoryTypeInstalled == PostPrintAccessoryInstalled.WithLabelTakenSensorAndFlag)
                    {
                        JsonPrintPage.Pages.PostPrintOperations.Add(new PE.Printing.Direct.JsonPostPrintOperation(null, null, null, null,
                            null, null, "StandardPrint", null, null));
                    }
                }
                else if (renderData.Options.PostPrintUserSelectedMode == PostPrintUserSelectedMode.PostPrintManualSide2)
                {
                        // Manual side 2 always adds cut marks here. This can repeat the cut-mark
                        // operation already added by the cut group.
                        JsonPrintPage.Pages.PostPrintOperations.Add(new PE.Printing.Direct.JsonPostPrintOperation(null, null, null,
                            "DrawCutMarks", null, null, null, null, null));
                }
            }
        }

        /// <summary>
        /// Builds this order: unlock with the previous password, write the passwords, write EPC and
        /// user memory, then apply locks. Any exception is logged and not rethrown, and operations
        /// added before the failure stay in the list.
        /// </summary>
        private void SetRfidOperations(DirectRenderData renderData, DirectPrintPageData pageData)
        {
            try
            {
                // Returns without change unless RFID operations are enabled, the page has RFID
                // data, and the page has an operation list.
                if (renderData == null || renderData.Options?.HasRfidOperations != true || pageData?.m_rfidData == null || JsonPrintPage?.Pages?.RfidOperations == null)
                {
                    return;
                }

                // --------------------------------------------------
                // 1. Correctly Parse and Format RFID Data (Handles Hex and Text)
                // --------------------------------------------------
                RfidInputDataType epcInputType, userInputType;
                // A type that cannot be parsed leaves the enum at its default value;
                // GetRfidFormattedByteArray treats unlisted types as hexadecimal.
                Enum.TryParse(pageData.m_rfidData.EpcInputDataType, true, out epcInputType);
                Enum.TryParse(pageData.m_rfidData.UserInputDataType, true, out userInputType);

                byte[] epcBytes = GetRfidFormattedByteArray(epcInputType, pageData.m_rfidData.EpcData);
                byte[] userBytes = GetRfidFormattedByteArray(userInputType, pageData.m_rfidData.UserData);

                // Compressed even when empty, but AddMemoryWriteOperation skips banks whose raw
                // data is empty.
                string compressedEpcBase64 = BuildCompressedBase64(epcBytes);
                string compressedUserBase64 = BuildCompressedBase64(userBytes);

                // Parse Passwords and convert to UInt
                uint? accessPassword = ParseRfidPassword(pageData.m_rfidData.AccessPassword);
                uint? killPassword = ParseRfidPassword(pageData.m_rfidData.KillPassword);
                uint? previousPassword = ParseRfidPassword(pageData.m_rfidData.PreviousPassword);


                // --------------------------------------------------
                // 2. Enum-Driven Dictionary Construction
                // --------------------------------------------------
                var rfidOps = JsonPrintPage.Pages.RfidOperations;

                // Case-insensitive keys shared with _locationMap and the lock logic. Each bank
                // starts as None, which _commandMap does not map, so it gets no lock command.
                var memorySecurityTypes = new Dictionary<string, RfidSecurityType>(StringComparer.OrdinalIgnoreCase)
                {
                    ["EPC"] = RfidSecurityType.None,
                    ["UserMemory"] = RfidSecurityType.None,
                    ["ReservedMemory"] = RfidSecurityType.None
                };

                // An unparsable lock type leaves the bank at None.
                if (Enum.TryParse(pageData.m_rfidData.EPCLockType, true, out RfidSecurityType epcLock))
                {
                    memorySecurityTypes["EPC"] = epcLock;
                }

                if (Enum.TryParse(pageData.m_rfidData.UserMemoryLockType, true, out RfidSecurityType userLock))
                {
                    memorySecurityTypes["UserMemory"] = userLock;
                }

                if (Enum.TryParse(pageData.m_rfidData.ReservedMemoryLockType, true, out RfidSecurityType reservedLock))
                {
                    memorySecurityTypes["ReservedMemory"] = reservedLock;
                }


                // --------------------------------------------------
                // 3. Assemble the Operations List
                // --------------------------------------------------

                // Step 1: Pre-Unlock (if previousPassword exists)
                AddPreviousPasswordOperations(rfidOps, previousPassword, renderData.Options.LabelPartInfo);

                // Step 2: Write AP and KP (if provided)
                AddPasswordWriteOperations(rfidOps, accessPassword, killPassword);

                // Step 3: Write Memory (EPC & User)
                AddMemoryWriteOperation(rfidOps, "EPC", RfidLocationTags.ElectronicProductCode,
                    pageData.m_rfidData.EpcData, compressedEpcBase64, 0, accessPassword, "lz4", memorySecurityTypes);

                AddMemoryWriteOperation(rfidOps, "UserMemory", RfidLocationTags.User,
                    pageData.m_rfidData.UserData, compressedUserBase64, 0, accessPassword, "lz4", memorySecurityTypes);

                // Step 4: Apply Security Locks (Unlock first on Reserved if needed, then lock all)
                AddSecurityLockOperations(rfidOps, accessPassword, memorySecurityTypes);
            }
            catch (Exception ex)
            {
                ProxyLogger.Instance.Error("Error setting RFID data on page: " + ex.Message);
            }
        }

        /// <summary>
        /// Puts the uncompressed length first as 4 bytes in the platform's byte order, then the LZ4
        /// block. For example, 12 input bytes give a prefix holding 12, followed by the compressed
        /// bytes.
        /// </summary>
        private static string BuildCompressedBase64(byte[] data)
        {
            byte[] compressed = LZ4Codec.Encode32(data, 0, data.Length);
            byte[] sizeBytes = BitConverter.GetBytes(data.Length);

            byte[] payload = new byte[sizeBytes.Length + compressed.Length];
            Buffer.BlockCopy(sizeBytes, 0, payload, 0, sizeBytes.Length);
            Buffer.BlockCopy(compressed, 0, payload, sizeBytes.Length, compressed.Length);

            return Convert.ToBase64String(payload);
        }

        /// <summary>
        /// Uses the previous password to unlock the access password, kill password and EPC
        /// locations. User memory is unlocked only when the label part reports a user bank longer
        /// than zero.
        /// </summary>
        private static void AddPreviousPasswordOperations(List<JsonRfidOperation> rfidOps, uint? previousPassword, LabelPartsDB.LabelPartInfo partInfo)
        {
            if (!previousPassword.HasValue) return;

            rfidOps.Add(new JsonRfidOperation(RfidCommandTags.Unlock, RfidLocationTags.AccessPassword, null, null, previousPassword.Value));
            rfidOps.Add(new JsonRfidOperation(RfidCommandTags.Unlock, RfidLocationTags.KillPassword, null, null, previousPassword.Value));
            rfidOps.Add(new JsonRfidOperation(RfidCommandTags.Unlock, RfidLocationTags.ElectronicProductCode, null, null, previousPassword.Value));

            if (partInfo != null && partInfo.RfidInfo?.UserBankLength > 0)
            {
                rfidOps.Add(new JsonRfidOperation(RfidCommandTags.Unlock, RfidLocationTags.User, null, null, previousPassword.Value));
            }
        }

        /// <summary>
        /// Nothing is added when the raw string is empty. A bank marked Unlock is unlocked with the
        /// access password before the write.
        /// </summary>
        private static void AddMemoryWriteOperation(List<JsonRfidOperation> rfidOps, string memoryKey, string location, string rawData,
            string base64Data, int offset, uint? accessPassword, string compressionType, Dictionary<string, RfidSecurityType> securityTypes)
        {
            if (string.IsNullOrEmpty(rawData)) return;

            // If this specific bank is to be unlocked, unlock it before writing
            bool isUnlock = securityTypes.TryGetValue(memoryKey, out var lockType) && lockType == RfidSecurityType.Unlock;
            if (accessPassword.HasValue && isUnlock)
            {
                rfidOps.Add(new JsonRfidOperation(RfidCommandTags.Unlock, location, null, null, accessPassword.Value));
                // Removing the entry keeps AddSecurityLockOperations from unlocking the same bank
                // again. Note that this changes the caller's dictionary.
                securityTypes.Remove(memoryKey);
            }

            // Append the Write operation (password always 0)
            rfidOps.Add(new JsonRfidOperation(RfidCommandTags.Write, location, base64Data, compressionType, 0, offset));
        }

        /// <summary>
        /// Each password is written only if it parsed, access before kill.
        /// </summary>
        private static void AddPasswordWriteOperations(List<JsonRfidOperation> rfidOps, uint? accessPassword, uint? killPassword)
        {
            if (accessPassword.HasValue)
            {
                rfidOps.Add(new JsonRfidOperation(RfidCommandTags.Write, RfidLocationTags.AccessPassword,
                    null, null, accessPassword.Value));
            }

            if (killPassword.HasValue)
            {
                rfidOps.Add(new JsonRfidOperation(RfidCommandTags.Write, RfidLocationTags.KillPassword,
                    null, null, killPassword.Value));
            }
         }

        /// <summary>
        /// Adds no lock commands without an access password. When Reserved is Unlock, it is
        /// unlocked first and removed, so it is not handled twice in the loop.
        /// </summary>
        private void AddSecurityLockOperations(List<JsonRfidOperation> rfidOps, uint? accessPassword, Dictionary<string, RfidSecurityType> securityTypes)
        {
            // Unlock Reserved memory FIRST (access and kill password locations)
            bool reservedIsUnlock = securityTypes.TryGetValue("ReservedMemory", out var resLock) && resLock == RfidSecurityType.Unlock;

            if (accessPassword.HasValue && reservedIsUnlock)
            {
                rfidOps.Add(new JsonRfidOperation(RfidCommandTags.Unlock, RfidLocationTags.AccessPassword, null, null, accessPassword.Value));
                rfidOps.Add(new JsonRfidOperation(RfidCommandTags.Unlock, RfidLocationTags.KillPassword, null, null, accessPassword.Value));
                securityTypes.Remove("ReservedMemory");
            }

            // Apply the requested lock commands (EPC, User, and Reserved)
            if (accessPassword.HasValue)
            {
                foreach (var lockEntry in securityTypes)
                {
                    // None, and any type missing from _commandMap, is skipped.
                    if (!_commandMap.TryGetValue(lockEntry.Value, out string commandStr)) continue;

                    // Reserved memory has no entry in _locationMap; it is locked at both the
                    // access and kill password locations.
                    if (lockEntry.Key.Equals("ReservedMemory", StringComparison.OrdinalIgnoreCase))
                    {
                        rfidOps.Add(new JsonRfidOperation(commandStr, RfidLocationTags.AccessPassword, null, null, accessPassword.Value));
                        rfidOps.Add(new JsonRfidOperation(commandStr, RfidLocationTags.KillPassword, null, null, accessPassword.Value));
                    }
                    else
                    {
                        if (_locationMap.TryGetValue(lockEntry.Key, out string locationStr))
                        {
                            rfidOps.Add(new JsonRfidOperation(commandStr, locationStr, null, null, accessPassword.Value));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Maps bank keys to RFID location tags for the lock loop; Reserved is handled separately.
        /// </summary>
        private readonly Dictionary<string, string> _locationMap = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["EPC"] = RfidLocationTags.ElectronicProductCode,
            ["UserMemory"] = RfidLocationTags.User
        };

        /// <summary>
        /// Lock types that produce a command; None has no entry on purpose so it emits nothing.
        /// </summary>
        private readonly Dictionary<RfidSecurityType, string> _commandMap = new Dictionary<RfidSecurityType, string>
        {
            [RfidSecurityType.Lock] = RfidCommandTags.Lock,
            [RfidSecurityType.Unlock] = RfidCommandTags.Unlock,
            [RfidSecurityType.PermaLock] = RfidCommandTags.PermaLock,
            [RfidSecurityType.PermaUnlock] = RfidCommandTags.PermaUnlock
        };

        /// <summary>
        /// Empty or null data gives an empty array. Text is encoded as ASCII, so non-ASCII
        /// characters become '?'. Decimal and hexadecimal strings are turned into raw bytes.
        /// </summary>
        private byte[] GetRfidFormattedByteArray(RfidInputDataType rfidInputDataType, string data)
        {
            if (string.IsNullOrEmpty(data))
            {
                return Array.Empty<byte>();
            }

            switch (rfidInputDataType)
            {
                case RfidInputDataType.Text:
                    return Encoding.ASCII.GetBytes(data);
                // Decimal input is read as a base-10 number and written as big-endian bytes.
                case RfidInputDataType.Decimal:
                    return DecimalStringToByteArray(data);
                case RfidInputDataType.Hexadecimal:
                default:
                    return HexStringToByteArray(data);
            }
        }

        /// <summary>
        /// Builds a big-endian byte list by multiplying by 10 and adding each digit, carrying into
        /// higher bytes. For example, "300" gives [0x01, 0x2C]. Any non-digit throws
        /// FormatException, which SetRfidOperations catches.
        /// </summary>
        private static byte[] DecimalStringToByteArray(string dec)
        {
            var bytes = new List<byte> { 0 };
            foreach (char c in dec)
            {
                if (c < '0' || c > '9')
                {
                    throw new FormatException("Invalid decimal RFID data.");
                }

                int carry = c - '0';
                for (int i = bytes.Count - 1; i >= 0; i--)
                {
                    int v = bytes[i] * 10 + carry;
                    bytes[i] = (byte)(v & 0xFF);
                    carry = v >> 8;
                }

                // When the top byte overflows, new high bytes are added in front.
                while (carry > 0)
                {
                    bytes.Insert(0, (byte)(carry & 0xFF));
                    carry >>= 8;
                }
            }

            return bytes.ToArray();
        }

        /// <summary>
        /// An odd-length string gets a trailing '0', so "ABC" becomes [0xAB, 0xC0]. Non-hex
        /// characters make Convert.ToByte throw.
        /// </summary>
        private byte[] HexStringToByteArray(string hex)
        {
            if (hex.Length % 2 != 0)
            {
                hex = hex.PadRight(hex.Length + 1, '0');
            }

            return Enumerable.Range(0, hex.Length)
                             .Where(x => x % 2 == 0)
                             .Select(x => Convert.ToByte(hex.Substring(x, 2), 16))
                             .ToArray();
        }

        /// <summary>
        /// Parses RFID password string as hexadecimal to uint
        /// </summary>
        /// <param name="passwordString">Password string to parse</param>
        /// <returns>Parsed uint or null if invalid</returns>
        private static uint? ParseRfidPassword(string passwordString)
        {
            if (string.IsNullOrWhiteSpace(passwordString))
                return null;

            // Parse as hexadecimal
            if (uint.TryParse(passwordString, System.Globalization.NumberStyles.HexNumber, null, out uint result))
                return result;

            // Values longer than 8 hex digits or with a "0x" prefix fail to parse and give null,
            // the same as a missing password.
            return null;
        }

        /// <summary>
        /// Because &amp;&amp; binds before ||, cutPerfAfterSet is also true on any last page when
        /// the option is not FlagAndWrap. Wrap, WrapAfterRow on the last page, or cutPerfAfterSet
        /// are then passed to the double-sided check. FlagAndWrap shears only on the last page of a
        /// double-sided job.
        /// </summary>
        private bool IsShearByOptions(DirectRenderData renderData)
        {
            bool isLastPage = renderData.currentPagePrinting == renderData.printJobPageCount;
            bool isSide2 = renderData.Options.SideToPrint == SideToPrint.DoubleSided;
            bool cutJobEnd = renderData.Options.EndOfJobCutOption == EndOfJobCutOption.FlagAndWrap;
            bool cutPageEnd = renderData.Options.EndOfJobCutOption == EndOfJobCutOption.Wrap;
            bool cutAfterPage = renderData.Options.EndOfJobCutOption == EndOfJobCutOption.WrapAfterRow && isLastPage;
            bool cutPerfAfterSet = (renderData.Options.EndOfJobCutOption == EndOfJobCutOption.FlagWrapAndWrapAfterSet ||
                renderData.Options.EndOfJobCutOption == EndOfJobCutOption.FlagWrapAndWrapAfterRow) && IsAfterIndexReady(renderData, true) ||
                (isLastPage && !cutJobEnd);

            if (cutPageEnd || cutAfterPage || cutPerfAfterSet)
            {
                return EvaluateDoubleSidedCutOptions(cutPerfAfterSet, renderData);
            }
            else if (cutJobEnd && isSide2 && isLastPage)
                return true;

            return false;
        }

        /// <summary>
        /// Same structure as IsShearByOptions, using the perforation row count. It matches
        /// PerforateAfterRow on the last page, and Perforate or FlagWrapAndWrapAfterRow at a row
        /// boundary.
        /// </summary>
        private bool IsPerforateByOptions(DirectRenderData renderData)
        {
            bool isLastPage = renderData.currentPagePrinting == renderData.printJobPageCount;
            bool isSide2 = renderData.Options.SideToPrint == SideToPrint.DoubleSided;
            bool cutJobEnd = renderData.Options.EndOfJobCutOption == EndOfJobCutOption.FlagAndWrap;
            bool cutAfterPage = renderData.Options.EndOfJobCutOption == EndOfJobCutOption.PerforateAfterRow && isLastPage;
            bool cutPerfAfterSet = (renderData.Options.EndOfJobCutOption == EndOfJobCutOption.Perforate ||
                renderData.Options.EndOfJobCutOption == EndOfJobCutOption.FlagWrapAndWrapAfterRow) && IsAfterIndexReady(renderData, false) ||
                (isLastPage && !cutJobEnd);

            if (cutAfterPage || cutPerfAfterSet)
            {
                return EvaluateDoubleSidedCutOptions(cutPerfAfterSet, renderData);
            }
            else if (cutJobEnd && isSide2 && isLastPage)
                return true;
            return false;
        }

        /// <summary>
        /// Never draws marks while side 2 of a double-sided job prints. Non-continuous labels get
        /// marks only for manual side 1 before the last page. Continuous labels also get them for
        /// FlagAndWrap, for after-row options before the last page, or for set and row options
        /// before their row boundary.
        /// </summary>
        private bool IsDrawCutMarkByOptions(DirectRenderData renderData)
        {
            bool isLastPage = renderData.currentPagePrinting == renderData.printJobPageCount;
            bool cutJobEnd = renderData.Options.EndOfJobCutOption == EndOfJobCutOption.FlagAndWrap;
            bool cutPageEnd = renderData.Options.EndOfJobCutOption == EndOfJobCutOption.PerforateAfterRow || renderData.Options.EndOfJobCutOption == EndOfJobCutOption.WrapAfterRow;
            bool cutAfterIndex = renderData.Options.EndOfJobCutOption == EndOfJobCutOption.FlagWrapAndWrapAfterSet ||
                renderData.Options.EndOfJobCutOption == EndOfJobCutOption.FlagWrapAndWrapAfterRow;
            bool cutPerfAfterIndex = renderData.Options.EndOfJobCutOption == EndOfJobCutOption.Perforate ||
                renderData.Options.EndOfJobCutOption == EndOfJobCutOption.FlagWrapAndWrapAfterRow;
            bool cutWrapAfterIndexReady = IsAfterIndexReady(renderData, true);
            bool perfWrapAfterIndexReady = IsAfterIndexReady(renderData, false);
            bool isSide2 = renderData.Options.SideToPrint == SideToPrint.DoubleSided;
            bool isSide2Printing = renderData.Options.IsSide2Printing;
            // LabelPartInfo is read without a null check, so it must be set here.
            bool isContinuous = renderData.Options.LabelPartInfo.IsContinuous;
            bool isSide1ManualSelection = renderData.Options.PostPrintUserSelectedMode == PostPrintUserSelectedMode.PostPrintManualSide1;

            if (isSide2 && isSide2Printing)
                return false;

            if (isContinuous)
            {
                if (cutJobEnd || (cutPageEnd && !isLastPage) || (isSide1ManualSelection && !isLastPage))
                {
                    return true;
                }
                else if (cutAfterIndex && !cutWrapAfterIndexReady && !isLastPage) // Set Wrap
                {
                    return true;
                }
                else if (cutPerfAfterIndex && !perfWrapAfterIndexReady && !isLastPage)
                {
                    return true;
                }
            }
            else
            {
                if (isSide1ManualSelection && !isLastPage)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// True only when no label-taken sensor accessory is installed, the mode is manual side 1,
        /// and this is the last page.
        /// </summary>
        private bool IsTearByOptions(DirectRenderData renderData)
        {
            bool isSide1ManualSelection = renderData.Options.PostPrintUserSelectedMode == PostPrintUserSelectedMode.PostPrintManualSide1;
            bool isLastPage = renderData.currentPagePrinting == renderData.printJobPageCount;

            if (renderData.Options.PostPrintAccessoryTypeInstalled != PostPrintAccessoryInstalled.WithLabelTakenSensor &&
                renderData.Options.PostPrintAccessoryTypeInstalled != PostPrintAccessoryInstalled.WithLabelTakenSensorAndFlag
                )
            {
                if (isSide1ManualSelection && isLastPage)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Only the row or set case on double-sided jobs is limited. With 3 pages, page 3 gives
        /// true, page 6 gives false, and other pages give true only while side 2 prints. Every
        /// other case gives true.
        /// </summary>
        private bool EvaluateDoubleSidedCutOptions(bool cutPerfAfterSet, DirectRenderData renderData)
        {
            if (cutPerfAfterSet && renderData.Options.SideToPrint == SideToPrint.DoubleSided)
            {
                if (renderData.currentPagePrinting == renderData.printJobPageCount)
                    return true;
                else if (renderData.currentPagePrinting == renderData.printJobPageCount * 2)
                    return false;
                else
                {
                    if (renderData.Options.IsSide2Printing)
                        return true;
                    else
                        return false;
                }
            }
            else
                return true;
        }

        /// <summary>
        /// True only for the four printer models checked by driver name, and only then are the out
        /// values filled from the options. printStyle is 1 for OfflineManual peel and 0 otherwise.
        /// In every other case, printStyle is 0 and usePrinterSettings is false.
        /// </summary>
        private bool UseFlashSupplyJobValues(DirectRenderData renderData, out int printStyle, out bool usePrinterSettings)
        {
            printStyle = 0;
            usePrinterSettings = false;
            bool isFlashAvailable = false;

            if (Common.IsBradyi7500Printer(renderData.Options.SelectedPrinter.PrinterInfo.DriverName) ||
                Common.IsBradyi4311Printer(renderData.Options.SelectedPrinter.PrinterInfo.DriverName) ||
                Common.IsBradyi5311Printer(renderData.Options.SelectedPrinter.PrinterInfo.DriverName) ||
                Common.IsBradyi3311Printer(renderData.Options.SelectedPrinter.PrinterInfo.DriverName))
            {
                isFlashAvailable = true;
                printStyle = 0;

                if (renderData.Options.PostPrintUserSelectedPeelMode == PostPrintUserSelectedPeelMode.OfflineManual)
                {
                    printStyle = 1;
                }

                usePrinterSettings = renderData.Options.PostPrintUsePrinterSettings;
            }

            return isFlashAvailable;
        }

        /// <summary>
        /// Peel operation values, numbered 0 and 1.
        /// </summary>
        public enum PeelPostPrintOperation
        {
            ManualNext = 0,
            AutoNext = 1,
        }

        /// <summary>
        /// Peel accessory values, numbered 0 and 1.
        /// </summary>
        public enum PeelPostPrintAccessory
        {
            PeelWithoutLabelTakenSensor = 0,
            PeelWithLabelTakenSensor = 1,
        }

        /// <summary>
        /// Powers of two, so the values can be combined. Each member's name, from ToString, is also
        /// the string sent in post-print operations.
        /// </summary>
        [Flags]
        public enum PostProcessingOptions
        {
            Cut = 1,
            Flag = 2,
            Wrap = 4,
            PeelPresentManualNext = 8,
            PeelPresentAutoNext = 16,
            PrintWithRewind = 32,
            StandardPrintNoRewind = 64,
        }

        /// <summary>
        /// Derived generators override this to enable Flag and Wrap; the base class supports only
        /// Cut.
        /// </summary>
        protected virtual PostProcessingOptions SupportedPostProcessingOptions
        {
            get { return PostProcessingOptions.Cut; }
        }

        public bool RequiresSingleLabelPrintJobs()
        {
            // These kind of printers send the whole file to 
            // the printer and renders the printjobs individually
            return false;
        }

        /// <summary>
        /// Returns if the paging setting for PostPrintPerfAfter/PostPrintCutAfter is activated
        /// </summary>
        /// <param name="isCutAfterIndex">isCutAfterIndex</param>
        /// <param name="renderData">renderData</param>
        /// <returns>bool</returns>
        private bool IsAfterIndexReady(DirectRenderData renderData, bool isCutAfterIndex)
        {
            int currentPage = renderData.currentPagePrinting;
            if (renderData.Options.IsSide2Printing)
            {
                currentPage = renderData.currentPagePrinting - renderData.printJobPageCount;
            }

            int cutAfterIndex = renderData.Options.PostPrintCutAfterRowValue;
            if (!isCutAfterIndex)
            {
                cutAfterIndex = renderData.Options.PostPrintPerfAfterRowValue;
            }

            if (cutAfterIndex != 0 && ((currentPage % cutAfterIndex) == 0))
            {
                return true;
            }

            return false;
        }
    }
}
