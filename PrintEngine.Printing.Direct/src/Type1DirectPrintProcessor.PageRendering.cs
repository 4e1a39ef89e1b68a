/*
 * Renders one direct-print page band by band and turns the result into printer data. PrintThePage
 * first sizes the raster from the page dimensions and resolution, sets up banding and loads the
 * color panels. For full-color work it may build and configure a software image processing
 * pipeline from the inkjet print-quality databases. It then calls PrintMonoOrSpotColorPage, which
 * draws every layout page into each band and converts the band into panel data for the current
 * color type; on some paths it also merges the band bitmaps through MergeImages or
 * MergeImagesToRGB into one page image. State moves through renderData (current band, draw
 * context, panels, pipeline, preview) and m_options, so banding and panels must be set up before
 * any band is drawn.
 */
namespace PrintEngine.Printing.Direct
{
    using PrintEngine.Logging;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using PrintEngine.Common;
    using PrintEngine.Common.Framework.Extensions;
    using PrintEngine.LabelPartsDB;
    using PrintEngine.PrinterServices.DirectPrint;
    using PrintEngine.Renderers.Direct2d;
    using FullColorBlackTextDwgMode = PrintEngine.Common.FullColorBlackTextDwgMode;
    using System.IO.Compression;

    /// <summary>
    /// Processes a print job directly by invoking a series of methods.
    /// </summary>
    public partial class Type1DirectPrintProcessor : IPrintProcessor
    {
        #region === METHODS ====================================================

        /// <summary>
        /// Returns the result of SendThePrintPage, or true on the Internet Printing Protocol path,
        /// where the page data is already sent band by band inside PrintMonoOrSpotColorPage.
        /// </summary>
        private bool PrintThePage(DirectPrintPageData dppd, DirectRenderData renderData)
        {
            bool bPrintSentWithNoErrors = true;

            // The float-to-int cast truncates. For example, a 4.0 page width at an xUPI of 203
            // gives 812 pixels per line, and the next line turns that into 3248 bytes at 4 bytes
            // per pixel.
            renderData.nRasterLinePixelCount = (int)(renderData.fPageWidth * renderData.xUPI);
            renderData.nRasterLineByteCount = renderData.nRasterLinePixelCount * 4;
            renderData.nRasterLineCount = (int)(renderData.fPageHeight * renderData.yUPI);

            // Banding must be set up before LoadColorPanels and before rendering, because the band
            // loop reads nNumberOfBands and the band sizes.
            if (renderData.useDirect2dRendering)
            {
                SetupBandingForDirect2dRenderTarget(renderData);
            }
            else
            {
                SetupBandingForWpfRenderTarget(renderData);
            }

            LoadColorPanels(renderData);

            // Mono passes ToMono as the monochromize mode. Color uses the default None. Every
            // other color type, including FullColor, takes the ribbon-set branch.
            if (m_options.ColorType == ColorType.Mono)
            {
                PrintMonoOrSpotColorPage(dppd, renderData, (PrintEngine.Common.Framework.Renderers.SyranexDrawingContext.MonochromizeMode.ToMono));
            }
            else if (m_options.ColorType == ColorType.Color)
            {
                PrintMonoOrSpotColorPage(dppd, renderData);
            }
            else
            {
                // The ribbon set name is compared exactly, so a null name and any other name both
                // take this branch. When the ribbon set is "SyranexCMYK1", nothing is rendered
                // for this page, but the send step below still runs.
                DirectPrintMethodInformation pmInfo = (DirectPrintMethodInformation)m_options.SelectedPrinter.PrinterInfo.PMInformation;
                if (pmInfo.ColorRibbonSetToUse == null || pmInfo.ColorRibbonSetToUse != "SyranexCMYK1")
                {
                    // If there is no image processing pipeline and software image processing is used, create one before images are processed
                    if (renderData.ImageProcessingPipeline == null && (renderData.ShouldUseSoftwareIPP == true))
                    {
                        // The quality mode selects settings in every database query below, so a
                        // missing mode is replaced with the default before any query runs.
                        if (m_options.SetQualityMode == null)
                            m_options.SetQualityMode = DefaultPrintMode;

                        renderData.ImageProcessingPipeline = new InkjetIpp.ImageProcessingPipeline();
                        string baseDir = System.IO.Path.GetDirectoryName(
                                            System.Reflection.Assembly.GetExecutingAssembly().Location);

                        string searchDir = baseDir;
                        // DefaultIfEmpty plus First returns the first directory named Components
                        // anywhere below the assembly folder, or an empty string when there is
                        // none.
                        string componentsDir = System.Linq.Enumerable.First(System.Linq.Enumerable.DefaultIfEmpty(System.IO.Directory.EnumerateDirectories(baseDir, "Components", System.IO.SearchOption.AllDirectories), string.Empty));
                        if (componentsDir == string.Empty)
                        {
                            // Fallback: the search is repeated two levels above the assembly
                            // folder. searchDir stays at that higher folder for the IppData search
                            // below.
                            searchDir = System.IO.Path.GetFullPath(System.IO.Path.Combine(baseDir, "..\\..\\"));
                            componentsDir = System.Linq.Enumerable.First(System.Linq.Enumerable.DefaultIfEmpty(System.IO.Directory.EnumerateDirectories(searchDir, "Components", System.IO.SearchOption.AllDirectories), string.Empty));
                        }
                        // If neither search finds Components, componentsDir is still empty here
                        // and the combined result is a relative path.
                        componentsDir = System.IO.Path.Combine(componentsDir, "PartsDataBase\\InkJet\\");

                        // Profile data files are resolved relative to this folder in
                        // SetupPrintProfile. It is an empty string when no IppData directory is
                        // found under searchDir.
                        string pathToDataFolders = System.Linq.Enumerable.First(System.Linq.Enumerable.DefaultIfEmpty(System.IO.Directory.EnumerateDirectories(searchDir, "IppData", System.IO.SearchOption.AllDirectories), string.Empty));

                        var printInfo = new InkjetPrintQualityModeDatabases(componentsDir);
                        // Uses the J7300 database unless the selected printer is identified as an
                        // M811J printer.
                        var printQualityDatabase = printInfo.J7300PrintQualityDataBase;

                        if (Common.IsSyranexM811JPrinter(m_options.SelectedPrinter))
                        {
                            printQualityDatabase = printInfo.M811JPrintQualityDataBase;
                        }

                        var printQualityInfos = printQualityDatabase?.InkjetPrintQualityInfos;
                        // Default settings: from the quality infos flagged IsDefault, flatten
                        // their settings (a null settings list counts as empty) and take the first
                        // one whose PrintMode matches the chosen quality mode. The result serves
                        // as the fallback for each file in SetupPrintProfile.
                        var printInfoSetting = printQualityInfos?.Where(printQualityInfo => printQualityInfo.IsDefault).SelectMany(printQualityInfo => printQualityInfo.Settings ?? Enumerable.Empty<PrintSettings>(), (printQualityInfo, settings) => new { printQualityInfo, settings })
                            .Where(d => d.settings.PrintMode == m_options.SetQualityMode)
                            .Select(d => d.settings)
                            .FirstOrDefault();

                        printQualityInfos = printQualityDatabase?.InkjetPrintQualityInfos;
                        // Label-specific settings: infos whose YNumbers contain the label part's
                        // default Y number, narrowed to the same print mode.
                        var profileSetting = printQualityInfos?.Where(printQualityInfo => printQualityInfo.YNumbers.Contains(m_options.LabelPartInfo.DefaultYNumber)).SelectMany(printQualityInfo => printQualityInfo.Settings ?? Enumerable.Empty<PrintSettings>(), (printQualityInfo, settings) => new { printQualityInfo, settings })
                            .Where(d => d.settings.PrintMode == m_options.SetQualityMode)
                            .Select(d => d.settings)
                            .FirstOrDefault();

                        // Order of preference: the Y-number profile, then (only when not using
                        // Internet Printing Protocol) the substrate B-number profile, then the
                        // default settings. If none is found, the pipeline exists but is left
                        // unconfigured.
                        if (profileSetting is not null)
                        {
                            SetupPrintProfile(renderData.ImageProcessingPipeline, pathToDataFolders, profileSetting, printInfoSetting);
                        }
                        else if (renderData.ShouldUseInternetPrintingProtocol != true)
                        {
                            printQualityInfos = printQualityDatabase?.InkjetPrintQualityInfos;
                            // The substrate B number comes from bidirectional printer info. When
                            // m_bidiInfo is null, the query looks for a null B number.
                            var substrateSetting = printQualityInfos?.Where(printQualityInfo => printQualityInfo.BNumbers.Contains(m_bidiInfo?.SubstrateBNumber))
                            .SelectMany(printQualityInfo => printQualityInfo.Settings ?? Enumerable.Empty<PrintSettings>(), (printQualityInfo, settings) => new { printQualityInfo, settings })
                            .Where(d => d.settings.PrintMode == m_options.SetQualityMode)
                            .Select(d => d.settings)
                            .FirstOrDefault();

                            if (substrateSetting is not null)
                            {
                                SetupPrintProfile(renderData.ImageProcessingPipeline, pathToDataFolders, substrateSetting, printInfoSetting);
                            }
                            else if (printInfoSetting is not null)
                            {
                                SetupPrintProfile(renderData.ImageProcessingPipeline, pathToDataFolders, printInfoSetting, printInfoSetting);
                            }
                        }
                    }

                    // Runs whether or not a profile was applied, and whether or not a pipeline
                    // exists.
                    PrintMonoOrSpotColorPage(dppd, renderData);
                }
            }

            // Internet Printing Protocol pages are already sent inside the band loop, so no
            // separate send step runs for them.
            if (renderData.ShouldUseInternetPrintingProtocol == true)
            {
                bPrintSentWithNoErrors = true;
            }
            else
            {
                bPrintSentWithNoErrors = SendThePrintPage(true, renderData);
            }

            return bPrintSentWithNoErrors;

        }   // End PrintThePage

        /// <summary>
        /// Configures a pipeline from one settings record. Each of the four data files (ICC
        /// profile, total ink limit, linearization, halftone threshold) is resolved under
        /// pathToDataFolders. The file from setting is used if it is named and exists; otherwise
        /// the file from defaultSettings is tried; if both fail, an error is logged and that stage
        /// is left unset.
        /// </summary>
        private static void SetupPrintProfile(InkjetIpp.ImageProcessingPipeline ipp, 
            string pathToDataFolders,
            PrintSettings setting, PrintSettings defaultSettings)
        {
            // These resize, ink-limiting, linearization and debug-message settings are applied
            // identically for every profile, before any data files are loaded.
            ipp.SetResizeResolution(1200, 600);
            ipp.EnableInkLimiting(true);
            ipp.EnableInkLinearization(true);
            // Debug image saving is turned on only when this flag file exists and its first line
            // parses as a Boolean true. A parse failure leaves saveDebugImages false.
            if (System.IO.File.Exists("c:\\temp\\EnableDebugImageSave.txt") == true)
            {
                bool saveDebugImages;
                System.Boolean.TryParse(System.IO.File.ReadAllLines("c:\\temp\\EnableDebugImageSave.txt")[0],
                                                    out saveDebugImages);
                ipp.EnableDebugImageSave(saveDebugImages);
            }
            else
            {
                ipp.EnableDebugImageSave(false);
            }
            ipp.SetDebugImageSavePathName("C:\\temp\\");
            ipp.EnableDebugMessages(true);

            // A null file name combines to the folder itself. The IsNullOrEmpty check below keeps
            // that folder path from being used as a profile file.
            var iccProfileFile = System.IO.Path.Combine(pathToDataFolders, setting.IccProfileFile ?? string.Empty);
            if (string.IsNullOrEmpty(setting.IccProfileFile) == false && System.IO.File.Exists(iccProfileFile))
            {
                ipp.SetColorTransformLut(iccProfileFile);
            }
            else
            {
                // defaultSettings may be null when no default print mode matched. The
                // null-conditional operators then send this stage to the error log.
                iccProfileFile = System.IO.Path.Combine(pathToDataFolders, defaultSettings?.IccProfileFile ?? string.Empty);
                if (string.IsNullOrEmpty(defaultSettings?.IccProfileFile) == false && System.IO.File.Exists(iccProfileFile))
                {
                    ipp.SetColorTransformLut(iccProfileFile);
                }
                else
                {
                    ProxyLogger.Instance.Error("File not found for IccProfileFile.");
                }
            }

            var totalInkLimitingFile = System.IO.Path.Combine(pathToDataFolders, setting.TotalInkLimitingFile ?? string.Empty);
            if (string.IsNullOrEmpty(setting.TotalInkLimitingFile) == false && System.IO.File.Exists(totalInkLimitingFile))
            {
                ipp.SetInkLimitParameters(totalInkLimitingFile);
            }
            else
            {
                totalInkLimitingFile = System.IO.Path.Combine(pathToDataFolders, defaultSettings?.TotalInkLimitingFile ?? string.Empty);
                if (string.IsNullOrEmpty(defaultSettings?.TotalInkLimitingFile) == false && System.IO.File.Exists(totalInkLimitingFile))
                {
                    ipp.SetInkLimitParameters(totalInkLimitingFile);
                }
                else
                {
                    ProxyLogger.Instance.Error("File not found for TotalInkLimitingFile.");
                }
            }

            var linearizationFile = System.IO.Path.Combine(pathToDataFolders, setting.LinearizationFile ?? string.Empty);
            if (string.IsNullOrEmpty(setting.LinearizationFile) == false && System.IO.File.Exists(linearizationFile))
            {
                ipp.SetInkLinearizationLut(linearizationFile);
            }
            else
            {
                linearizationFile = System.IO.Path.Combine(pathToDataFolders, defaultSettings?.LinearizationFile ?? string.Empty);
                if (string.IsNullOrEmpty(defaultSettings?.LinearizationFile) == false && System.IO.File.Exists(linearizationFile))
                {
                    ipp.SetInkLinearizationLut(linearizationFile);
                }
                else
                {
                    ProxyLogger.Instance.Error("File not found for LinearizationFile.");
                }
            }

            var halftoneThresholdFile = System.IO.Path.Combine(pathToDataFolders, setting.HalftoneThresholdFile ?? string.Empty);
            if (string.IsNullOrEmpty(setting.HalftoneThresholdFile) == false && System.IO.File.Exists(halftoneThresholdFile))
            {
                ipp.SetHalftoneThresholdMatrix(halftoneThresholdFile);
            }
            else
            {
                halftoneThresholdFile = System.IO.Path.Combine(pathToDataFolders, defaultSettings?.HalftoneThresholdFile ?? string.Empty);
                if (string.IsNullOrEmpty(defaultSettings?.HalftoneThresholdFile) == false && System.IO.File.Exists(halftoneThresholdFile))
                {
                    ipp.SetHalftoneThresholdMatrix(halftoneThresholdFile);
                }
                else
                {
                    ProxyLogger.Instance.Error("File not found for HalftoneThresholdFile.");
                }
            }
        }

        /// <summary>
        /// Renders all bands of one page and converts each into panel data for the current color
        /// type. For pipeline or RGB output, it also assembles a page bitmap and, after the loop,
        /// produces the preview and panel streams.
        /// </summary>
        private void PrintMonoOrSpotColorPage(DirectPrintPageData dppd, DirectRenderData renderData, PrintEngine.Common.Framework.Renderers.SyranexDrawingContext.MonochromizeMode monochromizeMode = PrintEngine.Common.Framework.Renderers.SyranexDrawingContext.MonochromizeMode.None)
        {
            // Arrays for full color printing
            byte[] cyanByteArray = null;
            // These arrays and the index are declared outside the band loop. The Color path passes
            // them by ref, so they keep their values from one band to the next.
            byte[] yellowByteArray = null;
            int byteArray2DArrayIndex = 0;
            int nCurrentBandIncrement;

            // On the Internet Printing Protocol full-color path, the generator chooses
            // nPageProcessingStartLoc, which drives the band direction below.
            if (renderData.ShouldUseInternetPrintingProtocol == true && renderData.PdplGenerator is FullColorPrintDataGenerator fullColorGenerator)
            {
                fullColorGenerator.SetPageProcessingStartLocation(renderData);
            }

            // Start locations 0 and 1 walk bands upward from band 1. Location 2 and any other
            // value walk downward from the last band. Orientation only affects the meaning noted
            // in each branch.
            if (renderData.bLandscape)
            {
                if (renderData.nPageProcessingStartLoc == 0)
                {
                    // Start at top left and go to the right
                    renderData.nCurrentBand = 1;
                    nCurrentBandIncrement = 1;
                }
                else if (renderData.nPageProcessingStartLoc == 1)
                {
                    // Start at bottom left and go to the right
                    renderData.nCurrentBand = 1;
                    nCurrentBandIncrement = 1;
                }
                else if (renderData.nPageProcessingStartLoc == 2)
                {
                    // Start at top right and go to the left
                    renderData.nCurrentBand = renderData.nNumberOfBands;
                    nCurrentBandIncrement = -1;
                }
                else
                {
                    // Start at bottom right and go to the left
                    renderData.nCurrentBand = renderData.nNumberOfBands;
                    nCurrentBandIncrement = -1;
                }
            }
            else
            {
                if (renderData.nPageProcessingStartLoc == 0)
                {
                    // Start at top left and go down
                    renderData.nCurrentBand = 1;
                    nCurrentBandIncrement = 1;
                }
                else if (renderData.nPageProcessingStartLoc == 1)
                {
                    // Start at bottom left and go up
                    renderData.nCurrentBand = 1;
                    nCurrentBandIncrement = 1;
                }
                else if (renderData.nPageProcessingStartLoc == 2)
                {
                    // Start at top right and go down
                    renderData.nCurrentBand = renderData.nNumberOfBands;
                    nCurrentBandIncrement = -1;
                }
                else
                {
                    // Start at bottom right and go up
                    renderData.nCurrentBand = renderData.nNumberOfBands;
                    nCurrentBandIncrement = -1;
                }
            }

            // These hold the page image assembled across bands: one 24bpp bitmap for the pipeline
            // path, or one bitmap per color panel for the RGB path.
            System.Drawing.Bitmap? combinedBitmaps = null;
            List<System.Drawing.Bitmap>? combinedRGBBitmaps = null;

            // This counter only limits the loop to nNumberOfBands passes. renderData.nCurrentBand
            // is the band actually drawn, and it moves by nCurrentBandIncrement at the end of each
            // pass.
            for (int bandBeingProcessed = 0; bandBeingProcessed < renderData.nNumberOfBands; bandBeingProcessed++)
            {
                // A WPF visual is created only when Direct2D is not in use. With Direct2D, the
                // context draws straight into the Direct2D render target.
                var syranexDrawingVisual = renderData.IsDirect2dBeingUsed ? null : new PrintEngine.Common.Framework.SyranexDrawingVisual();
                if (m_options.ColorType == ColorType.Color)
                {
                    syranexDrawingVisual?.SetVisualBitmapScalingMode(System.Windows.Media.BitmapScalingMode.NearestNeighbor);
                }

                // With ClosesVisual, disposing this context closes the visual. That is why the
                // visual is rendered to rtb_PrintBand in the finally block, after the using block
                // has disposed the context.
                PrintEngine.Common.Framework.Renderers.SyranexDrawingContext syranexDrawingContext =
                    renderData.IsDirect2dBeingUsed
                    ? new DirectPrintSyranexDrawingContext(renderData.direct2dRenderContext)
                    : PrintEngine.Common.Framework.Renderers.SyranexDrawingContext.Create(
                                syranexDrawingVisual.RenderOpen(),
                                PrintEngine.Common.Framework.Renderers.SyranexDrawingContext.AutoClose.ClosesVisual,
                                PrintEngine.Common.Framework.Renderers.SyranexDrawingContext.MonochromizeMode.None,
                                renderData.xUPI,
                                renderData.yUPI,
                                softwarePipelineIsBeingUsed: true);

                try
                {
                    using (syranexDrawingContext)
                    {
                        // Page content renders through renderData.DrawContext, so it must point at
                        // this band's context before any Render call.
                        renderData.DrawContext = syranexDrawingContext;

                        // True only for the very first page rendered across all layouts in this
                        // band.
                        bool firstTime = true;

                        for (int nLayout = 0; nLayout < dppd.m_DirectPrintPageStackDataList.Count; nLayout++)
                        {
                            DirectPrintPageStackData localDirectPrintPageStackData = dppd.m_DirectPrintPageStackDataList[nLayout];

                            for (int nPageNum = 0; nPageNum < localDirectPrintPageStackData.m_DirectPageContextList.Count; nPageNum++)
                            {
                                DirectPageContent directPageContext = localDirectPrintPageStackData.m_DirectPageContextList[nPageNum];

                                // Locations are scaled into device pixels. In landscape the axes
                                // are swapped: with xUPI 300 and yUPI 600, a location of (2, 1)
                                // becomes (1200, 300). The label offset below is always scaled
                                // without a swap.
                                System.Drawing.PointF pageLocation = localDirectPrintPageStackData.m_PageLocation[nPageNum];

                                if (renderData.bLandscape)
                                {
                                    pageLocation.X = pageLocation.X * renderData.yUPI;
                                    pageLocation.Y = pageLocation.Y * renderData.xUPI;
                                }
                                else
                                {
                                    pageLocation.X *= renderData.xUPI;
                                    pageLocation.Y *= renderData.yUPI;
                                }

                                // Adjust the object by the amount of the offset in pts.
                                System.Drawing.PointF labelOffset = localDirectPrintPageStackData.m_labelOriginOffset[nPageNum];

                                // Adjust the location by pixels
                                labelOffset.X *= renderData.xUPI;
                                labelOffset.Y *= renderData.yUPI;

                                directPageContext.Render(renderData, firstTime, pageLocation, labelOffset, renderData.Options.IsSide2Printing);

                                firstTime = false;
                            }
                        }

                        // The outlines are drawn after the page content while the context is still
                        // open, so they sit on top of it in this band.
                        if (renderData.bSupplySaver == true)
                        {
                            DrawTheDashedOutlines(dppd, renderData);
                        }

                        if (renderData.bTiling == true)
                        {
                            DrawTheDashedOutlinesForTiling(dppd, renderData);
                        }

                    }
                }
                finally
                {
                    // Runs even when rendering throws, so the band target always receives the
                    // visual on the WPF path.
                    if (!renderData.IsDirect2dBeingUsed)
                    {
                        renderData.rtb_PrintBand.Render(syranexDrawingVisual);
                    }
                }

                // The single-bitmap merge runs only when a pipeline exists and Direct2D is in use.
                // Otherwise, RGB per-panel bitmaps are merged only when software image processing
                // is off.
                if (renderData.ImageProcessingPipeline != null
                    && renderData.IsDirect2dBeingUsed)
                {
                    combinedBitmaps = MergeImages(renderData, combinedBitmaps);
                }
                else
                {
                    if (renderData.ShouldUseSoftwareIPP == false /* we're not processing images */)
                    {
                        combinedRGBBitmaps = MergeImagesToRGB(renderData, combinedRGBBitmaps);
                    }
                }

                int nNumberOfSamples;

                // Uses nCurrentBand rather than the loop counter. When walking downward from the
                // last band, the shorter last-band size applies to the first band processed.
                if (renderData.nCurrentBand == renderData.nNumberOfBands)
                {
                    // Last band is processed when NumberOfBands - 1 has been processed.
                    nNumberOfSamples = (int)(renderData.fLastBandSize * renderData.yUPI);
                }
                else
                {
                    // For example, an fBandSize of 0.5 at a yUPI of 600 gives 300 samples for this
                    // band.
                    nNumberOfSamples = (int)(renderData.fBandSize * renderData.yUPI);
                }

                PrintProcessControlVars pcv = new PrintProcessControlVars();

                SetPrintProcessControlVars(pcv, nNumberOfSamples, renderData);

                if (m_options.ColorType == ColorType.Mono)
                {
                    ProcessColorBandToMonoPanel(pcv, nNumberOfSamples, renderData);
                }
                else if (m_options.ColorType == ColorType.Color)
                {
                    // The ref arrays and index carry partial multi-panel output from earlier bands
                    // into this one.
                    ProcessColorBandToMultiPanels(pcv,
                                                  nNumberOfSamples,
                                                  ref cyanByteArray,
                                                  ref yellowByteArray,
                                                  ref byteArray2DArrayIndex,
                                                  renderData);
                }
                else if (m_options.ColorType == ColorType.FullColor)
                {
                    // For full color, band panel data is produced only when black text is printed
                    // as black. All other color data reaches the panels after the loop through the
                    // pipeline or RGB path.
                    if (renderData.fullColorBlackTextDwgMode == FullColorBlackTextDwgMode.PrintsAsBlackOnFullColorPrinters)
                    {
                        ProcessColorBandToMonoPanel_ExtractOnlyBlack(pcv, nNumberOfSamples, renderData);
                    }
                }
                if (renderData.ShouldUseInternetPrintingProtocol == true)
                {
                    if (renderData.PdplGenerator is FullColorPrintDataGenerator fullColorPrintDataGenerator)
                    {
                        // The region's background color is passed along with the band's raw render
                        // data as an int array, and the generator processes and sends this band
                        // immediately.
                        System.Drawing.Color gdiColor = m_region.BackColor.ToGdiColor();
                        fullColorPrintDataGenerator.ProcessAndSendFullColorPage(renderData, pcv, nNumberOfSamples, gdiColor, renderData.GetRenderDataAsIntArray());
                    }
                }

                renderData.nCurrentBand += nCurrentBandIncrement;
            }

            // On the Internet Printing Protocol path, every band has already been sent, so no
            // preview or panel streams are built.
            if (renderData.ShouldUseInternetPrintingProtocol == true)
            {
                return;
            }

            // If image was processed with ipp, encode it and extract color
            if (renderData.ImageProcessingPipeline != null
                && combinedBitmaps != null)
            {
                // Mirror and 180° rotation are applied before the preview is taken, so the preview
                // shows the page with these adjustments.
                if (renderData.bMirrorPrint)
                {
                    combinedBitmaps.RotateFlip(System.Drawing.RotateFlipType.RotateNoneFlipX);
                }
                if (renderData.bRotate180)
                {
                    combinedBitmaps.RotateFlip(System.Drawing.RotateFlipType.Rotate180FlipNone);
                }

                CreatePrintPreviewImage(renderData, combinedBitmaps);

                // Portrait pages are turned a quarter turn so later steps get a label-width by
                // label-length image. The turn is 270° instead of 90° when the label part is
                // rotated 180°.
                if (!renderData.bLandscape)
                {
                    // From here going forward, all devices care about landscape which means a label width by label length
                    if (renderData.Options.LabelPartInfo.Rotation == 180)
                    {
                        combinedBitmaps.RotateFlip(System.Drawing.RotateFlipType.Rotate270FlipNone);
                    }
                    else
                    {
                        combinedBitmaps.RotateFlip(System.Drawing.RotateFlipType.Rotate90FlipNone);
                    }
                    // After a quarter turn the axes swap, so the horizontal and vertical
                    // resolutions are swapped to match.
                    combinedBitmaps.SetResolution(combinedBitmaps.VerticalResolution, combinedBitmaps.HorizontalResolution);
                }
                else if (renderData.Options.LabelPartInfo.Rotation == 180)
                {
                    combinedBitmaps.RotateFlip(System.Drawing.RotateFlipType.Rotate180FlipNone);
                }

                // The resolution is carried into the frame before the bitmap is disposed. The
                // frame then feeds the split into color panels.
                System.Windows.Media.Imaging.BitmapFrame bitmapFrame = ConvertToBitmapFrame(combinedBitmaps, combinedBitmaps.HorizontalResolution, combinedBitmaps.VerticalResolution);
                combinedBitmaps.Dispose();

                ProcessColorToSplitColorPanels(renderData, bitmapFrame);
            }
            // If image is in RGB format, extract color manually and encode to emulate what the printer expects
            else if (renderData.ShouldUseSoftwareIPP == false
                && combinedRGBBitmaps != null)
            {
                // Zip pairs panels and bitmaps in order and stops at the shorter of the two
                // sequences.
                foreach ((ColorPanel cp, System.Drawing.Bitmap bmp) in renderData.m_cProcessColorPanels.Zip(combinedRGBBitmaps, (p, bmp) => (p, bmp)))
                {
                    System.Windows.Media.Imaging.BitmapSource bitmapSource = bmp.ToBitmapSource();
                    System.Windows.Media.Imaging.FormatConvertedBitmap bitmapFormat = new System.Windows.Media.Imaging.FormatConvertedBitmap();
                    bitmapFormat.BeginInit();
                    bitmapFormat.Source = bitmapSource;
                    // Each panel bitmap is reduced to 8-bit gray and BMP-encoded into that panel's
                    // stream.
                    bitmapFormat.DestinationFormat = System.Windows.Media.PixelFormats.Gray8;
                    bitmapFormat.EndInit();

                    cp.ColorPanelStream = ImageSourceToStream(new System.Windows.Media.Imaging.BmpBitmapEncoder(), bitmapFormat);
                }
            }
        }   // End PrintMonoOrSpotColorPage

        /// <summary>
        /// Works on a clone, so the rotations here do not change the bitmap that is later encoded
        /// for printing.
        /// </summary>
        private static void CreatePrintPreviewImage(DirectRenderData renderData, System.Drawing.Bitmap combinedBitmaps)
        {
            System.Drawing.Bitmap previewBitmap = (System.Drawing.Bitmap)combinedBitmaps.Clone();
            // Landscape previews are turned 270°. Portrait non-continuous labels with a 180°
            // rotation are turned 180°. All other cases are stored as rendered.
            if (renderData.bLandscape)
            {
                previewBitmap.RotateFlip(System.Drawing.RotateFlipType.Rotate270FlipNone);
                previewBitmap.SetResolution(previewBitmap.HorizontalResolution, previewBitmap.VerticalResolution);
            }
            else if (!renderData.Options.LabelPartInfo.IsContinuous && renderData.Options.LabelPartInfo.Rotation == 180)
            {
                previewBitmap.RotateFlip(System.Drawing.RotateFlipType.Rotate180FlipNone);
            }

            // The preview is stored as PNG with an "lz4" tag and the landscape flag, replacing any
            // earlier preview on renderData.
            renderData.PagePreview = new PagePreviewImage(previewBitmap, System.Drawing.Imaging.ImageFormat.Png, "lz4", renderData.bLandscape);
        }

        /// <summary>
        /// Appends the current band to the accumulated page bitmap. The first band simply becomes
        /// the accumulated bitmap. In landscape, each later band is placed to the right of it.
        /// Otherwise, the later band is disposed and the accumulated bitmap is returned unchanged.
        /// Inputs that are not returned are disposed, so the caller must keep only the returned
        /// bitmap.
        /// </summary>
        private System.Drawing.Bitmap? MergeImages(DirectRenderData renderData, System.Drawing.Bitmap? combinedBitmaps)
        {
            System.Drawing.Bitmap currentBandBitmap = BitmapUtility.ConvertRenderDataToBitmap(renderData);
            if (combinedBitmaps == null)
            {
                return currentBandBitmap;
            }

            if (renderData.bLandscape)
            {
                // The new bitmap is as wide as both parts and as tall as the accumulated image.
                // For example, 1200 + 300 pixels gives 1500. Its resolution uses yUPI horizontally
                // and xUPI vertically, because landscape swaps the axes.
                System.Drawing.Bitmap newCombined = new System.Drawing.Bitmap(combinedBitmaps.Width + currentBandBitmap.Width, combinedBitmaps.Height, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
                newCombined.SetResolution((float)renderData.yUPI, (float)renderData.xUPI);
                using (System.Drawing.Graphics graphics = System.Drawing.Graphics.FromImage(newCombined))
                {
                    graphics.DrawImage(combinedBitmaps, 0, 0);
                    graphics.DrawImage(currentBandBitmap, combinedBitmaps.Width, 0);
                }
                combinedBitmaps.Dispose();
                currentBandBitmap.Dispose();
                return newCombined;
            }

            currentBandBitmap.Dispose();
            return combinedBitmaps;
        }

        /// <summary>
        /// Same as MergeImages, but for one bitmap per color panel. Bands are paired with the
        /// accumulated panels by position, and the result holds at most the smaller of the two
        /// counts.
        /// </summary>
        private List<System.Drawing.Bitmap>? MergeImagesToRGB(DirectRenderData renderData, List<System.Drawing.Bitmap>? combinedBitmaps)
        {
            List<System.Drawing.Bitmap> currentBandBitmaps = BitmapUtility.ConvertRenderDataToRGBBitmaps(renderData);
            if (combinedBitmaps == null)
            {
                return currentBandBitmaps;
            }

            if (renderData.bLandscape)
            {
                List<System.Drawing.Bitmap> newCombined = new List<System.Drawing.Bitmap>();
                foreach ((System.Drawing.Bitmap renderDataBand, System.Drawing.Bitmap combinedBand) in currentBandBitmaps.Zip(combinedBitmaps, (rdb, cb) => (rdb, cb)))
                {
                    // The two-argument Bitmap constructor produces a 32bpp ARGB bitmap, unlike the
                    // 24bpp bitmap used in MergeImages.
                    System.Drawing.Bitmap combined = new System.Drawing.Bitmap(combinedBand.Width + renderDataBand.Width, combinedBand.Height);
                    combined.SetResolution((float)renderData.yUPI, (float)renderData.xUPI);
                    using (System.Drawing.Graphics graphics = System.Drawing.Graphics.FromImage(combined))
                    {
                        graphics.DrawImage(combinedBand, 0, 0);
                        graphics.DrawImage(renderDataBand, combinedBand.Width, 0);
                    }
                    newCombined.Add(combined);
                    // Both inputs are disposed once drawn, so the old list must not be used after
                    // this call.
                    renderDataBand.Dispose();
                    combinedBand.Dispose();
                }
                return newCombined;
            }

            // When not landscape, this band's bitmaps are discarded and the accumulated list is
            // kept.
            currentBandBitmaps.ForEach(bitmap => bitmap.Dispose());
            return combinedBitmaps;
        }
        #endregion
    }   // class Type1DirectPrintProcessor
}   // namespace PrintEngine.Printing.Direct
