/*
 * Turns a rendered label into ribbon color panels and spools each page's panels to the printer.
 * Images go through the image processing pipeline and are split into K, CMY or CMYK process panel
 * streams. Drawn colors are matched to spot panels by nearest RGB distance, with a special case
 * for one green. For each page, CutThePage renders the content, then SendThePrintPage checks for
 * colors whose ribbons are not installed, spools the process panels and then the spot panels. The
 * spot panels follow an order that, for Colour4Plus0, is aligned with the installed ribbons.
 * m_bidiInfo_RibbonPanelIndex is state shared between AlignColorPanelsWithInstalledRibbons, which
 * reads it as the starting ribbon, and SetRibbonPanelIndex, which moves it on for the next page,
 * so GetColorPanelOrder calls them in that order.
 */
using Syranex.Printing.Core;
using Microsoft.Win32;
using PrintEngine.Common;
using PrintEngine.LabelPartsDB;
using PrintEngine.PrinterServices;
using PrintEngine.PrinterServices.DirectPrint;
using PrintEngine.UDF;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Security;
using System.Security.AccessControl;
using System.Security.Policy;
using System.Security.Principal;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace PrintEngine.Printing.Direct
{
    public partial class Type1DirectPrintProcessor : IPrintProcessor
    {
        #region Member Functions
        #region Color Processing Images
        /// <summary>
        /// Fills the process panels' streams from one source image. The panel slot chosen depends
        /// only on how many images the pipeline returns, so a pipeline that changes its output
        /// count changes which panels receive data.
        /// </summary>
        private void ProcessColorToSplitColorPanels(DirectRenderData renderData, BitmapFrame imageIn)
        {
            // Convert the source image to a format that the color processor will accept
            if (imageIn.Format == PixelFormats.Bgr24
                || imageIn.Format == PixelFormats.Bgr32
                || imageIn.Format == PixelFormats.Bgra32
                || imageIn.Format == PixelFormats.Pbgra32)
            {
                // Only these four BGR-family formats are converted to Rgb24; any other format
                // reaches the pipeline unchanged.
                imageIn = BitmapFrame.Create(new FormatConvertedBitmap(imageIn, PixelFormats.Rgb24, null, 0));
            }

            // Filter the source through the multi-spectral pipeline
            var outBitmapSources = renderData.ImageProcessingPipeline.Process(imageIn);

            // Set the images to the appropriate process color panel per the 
            // potentially updated mapping conventions
            switch (outBitmapSources.Count)
            {
                // A single output goes to slot 3, leaving slots 0 to 2 with whatever streams they
                // already held.
                case 1:
                    // Assuming K, Put it in where we have traditionally put K
                    renderData.m_cProcessColorPanels[3].ColorPanelStream = ImageSourceToStream(new BmpBitmapEncoder(), outBitmapSources[0]);
                    break;

                // Three outputs fill slots 0 to 2 in pipeline order; slot 3 is not touched.
                case 3:
                    // Assuming CMY
                    renderData.m_cProcessColorPanels[0].ColorPanelStream = ImageSourceToStream(new BmpBitmapEncoder(), outBitmapSources[0]);
                    renderData.m_cProcessColorPanels[1].ColorPanelStream = ImageSourceToStream(new BmpBitmapEncoder(), outBitmapSources[1]);
                    renderData.m_cProcessColorPanels[2].ColorPanelStream = ImageSourceToStream(new BmpBitmapEncoder(), outBitmapSources[2]);
                    break;

                case 4:
                    // Assuming CMYK
                    renderData.m_cProcessColorPanels[0].ColorPanelStream = ImageSourceToStream(new BmpBitmapEncoder(), outBitmapSources[0]);
                    renderData.m_cProcessColorPanels[1].ColorPanelStream = ImageSourceToStream(new BmpBitmapEncoder(), outBitmapSources[1]);
                    renderData.m_cProcessColorPanels[2].ColorPanelStream = ImageSourceToStream(new BmpBitmapEncoder(), outBitmapSources[2]);
                    renderData.m_cProcessColorPanels[3].ColorPanelStream = ImageSourceToStream(new BmpBitmapEncoder(), outBitmapSources[3]);
                    break;

                // Counts other than 1, 3 or 4, including an empty result, abort the page with this
                // exception.
                default:
                    throw new InvalidOperationException("Invalid number of color panels");
            }
        }

        /// <summary>
        /// Encodes one image as a single frame into a new MemoryStream. Each caller passes a fresh
        /// encoder because frames accumulate in encoder.Frames, and a reused encoder would write
        /// earlier frames too. Returns null when imageSource is not a BitmapSource. The stream is
        /// not rewound here.
        /// </summary>
        private Stream ImageSourceToStream(BitmapEncoder encoder, ImageSource imageSource)
        {
            Stream memoryStream = null;
            BitmapSource img = imageSource as BitmapSource;
            if (img != null)
            {
                encoder.Frames.Add(BitmapFrame.Create(img));
                memoryStream = new MemoryStream();
                encoder.Save(memoryStream);
            }
            return memoryStream;
        }
        #endregion

        /// <summary>
        /// Picks the color panel that a drawing color prints on, returning null with index -1 when
        /// the color equals the background as a full int (alpha bits included). Otherwise the
        /// result is the panel whose drawing colors lie nearest in RGB space. The result is cleared
        /// to null if that panel also lists the background color.
        /// </summary>
        ColorPanel GetColorPanelForDrawingColor(DirectRenderData renderData, int nColor, int backclr, out int nColorPanelIndex)
        {
            ColorPanel cp = null;
            nColorPanelIndex = -1;
            // The background comparison happens before masking, so two colors that differ only in
            // the top byte are not treated as the background here.
            if (nColor != backclr)
            {
                // we always want to go after the RGB
                nColor &= 0xFFFFFF;

                int nRED = (nColor >> 16) & 0xFF;
                int nGRN = (nColor >> 8) & 0xFF; ;
                int nBLU = (nColor >> 0) & 0xFF;


                int nVectorRED;
                int nVectorGRN;
                int nVectorBLU;
                // The starting threshold is above the largest possible squared distance, 3 × 255²
                // = 195075, so the first drawing color examined always becomes the current best.
                int nVectorLen = 250000;
                int nVectorLenNew = 1;
                int cpLocation = 0;

                // Colors within 5 per channel of (0,123,94) bypass the distance search and the
                // background check below, and go to the first panel that lists either green
                // constant.
                if (IsNewRegulatoryGreen(nRED, nGRN, nBLU))
                {
                    const int smart1Green = 0x008000;
                    const int globalMarkGreen = 0x3C8244;

                    // If no panel lists either green, filteredCp is null and the normal
                    // nearest-color search runs instead.
                    ColorPanel filteredCp = renderData.m_cColorPanels.Where(p => p.m_nDrawingColors.Contains(smart1Green) || p.m_nDrawingColors.Contains(globalMarkGreen)).FirstOrDefault();

                    if (filteredCp != null)
                    {
                        nColorPanelIndex = Array.IndexOf(renderData.m_cColorPanels, filteredCp);
                        return filteredCp;
                    }
                }

                // Iterate through the color panels
                while (cpLocation < renderData.m_cColorPanels.Length && nVectorLenNew != 0)
                {
                    // nVectorLenNew starts at 1 so both loops run, and they stop as soon as an
                    // exact match gives 0. Otherwise every drawing color of every panel is
                    // examined.
                    ColorPanel currCp = renderData.m_cColorPanels[cpLocation];

                    // Iterate through the color panel's drawing colors
                    for (int j = 0; j < currCp.m_nDrawingColors.Count && nVectorLenNew != 0; j++)
                    {
                        // we always want to go after the RGB
                        int nColorVectorTemp = currCp.m_nDrawingColors[j];

                        nVectorRED = (nColorVectorTemp >> 16) & 0xFF;
                        nVectorGRN = (nColorVectorTemp >> 8) & 0xFF;
                        int nVectorBLUTemp = (nColorVectorTemp >> 0) & 0xFF;

                        nVectorRED -= nRED;
                        nVectorGRN -= nGRN;
                        nVectorBLUTemp -= nBLU;

                        // Squared Euclidean distance over the RGB bytes, with any top byte of the
                        // stored color ignored. Example: target (10,20,30) against stored
                        // (12,18,30) gives 4 + 4 + 0 = 8.
                        nVectorLenNew = (nVectorRED * nVectorRED) + (nVectorGRN * nVectorGRN) + (nVectorBLUTemp * nVectorBLUTemp);

                        // An exact match takes the panel and ends the search. Among non-zero
                        // distances, the strict less-than keeps the earlier panel on a tie.
                        if (nVectorLenNew == 0)
                        {
                            cp = currCp;
                            nColorPanelIndex = cpLocation;
                        }
                        else if (nVectorLenNew < nVectorLen)
                        {
                            // The best distance is remembered so that only a strictly closer color
                            // can replace this panel.
                            nVectorLen = nVectorLenNew;
                            cp = currCp;
                            nColorPanelIndex = cpLocation;
                        }
                    }

                    // Move to the next color panel
                    cpLocation++;
                }

                // we do not need to print the background color or something too close to it
                for (int i = 0; cp != null && i < cp.m_nDrawingColors.Count; i++)
                {
                    // Only an exact match of the background's RGB in the chosen panel's list
                    // clears the result. nColorPanelIndex keeps the index that was found.
                    if ((backclr & 0xFFFFFF) == cp.m_nDrawingColors[i])
                    {
                        cp = null;
                    }
                }
            }
            // With an empty m_cColorPanels array the loop never runs, and the result is null with
            // index -1.
            return cp;
        }

        /// <summary>
        /// Checks if the color is close to any of the new M511 ribbon's color panel color.
        /// </summary>
        /// <param name="red"></param>
        /// <param name="green"></param>
        /// <param name="blue"></param>
        /// <returns></returns>
        private bool IsNewRegulatoryGreen(int red, int green, int blue)
        {
            // Error margin of 5 used on each channel
            var maxError = 5;
            // Target is (0,123,94). Example: (3,120,98) has differences 3, 3 and 4 and is
            // accepted. (0,130,94) has a green difference of 7 and is rejected.
            var desiredRed = 0;
            var desiredGreen = 123;
            var desiredBlue = 94;

            var redDifference = Math.Abs(red - desiredRed);
            var greenDifference = Math.Abs(green - desiredGreen);
            var blueDifference = Math.Abs(blue - desiredBlue);

            // Each bound is inclusive, so a difference of exactly 5 still counts as close.
            var isClose = redDifference <= maxError && greenDifference <= maxError && blueDifference <= maxError;

            return isClose;
        }

        /// <summary>
        /// Nearest-panel search like GetColorPanelForDrawingColor, but it compares each panel's
        /// single m_nPrinterColor and reads the panels from m_renderData rather than a parameter.
        /// It returns null with index -1 only when there are no panels, and it never excludes a
        /// background color.
        /// </summary>
        ColorPanel GetColorPanelForPrinterColor(int nColor, out int nColorPanelIndex)
        {
            ColorPanel cp = null;
            nColorPanelIndex = -1;

            // we always want to go after the RGB
            nColor &= 0xFFFFFF;

            int nRED = (nColor >> 16) & 0xFF;
            int nGRN = (nColor >> 8) & 0xFF; ;
            int nBLU = (nColor >> 0) & 0xFF;


            int nVectorRED;
            int nVectorGRN;
            int nVectorBLU;
            // 250000 exceeds the maximum squared RGB distance, so the first panel always becomes
            // the candidate.
            int nVectorLen = 250000;
            int nVectorLenNew = 1;

            // Iterate through the color panels while we have not found an exact match
            for (int i = 0; i < m_renderData.m_cColorPanels.Length && nVectorLenNew != 0; i++)
            {
                ColorPanel cpTmp = m_renderData.m_cColorPanels[i];

                // we always want to go after the RGB
                int nColorTemp = cpTmp.m_nPrinterColor;

                nVectorRED = (nColorTemp >> 16) & 0xFF;
                nVectorGRN = (nColorTemp >> 8) & 0xFF;
                int nVectorBLUTemp = (nColorTemp >> 0) & 0xFF;

                nVectorRED -= nRED;
                nVectorGRN -= nGRN;
                nVectorBLUTemp -= nBLU;

                // Example: target (0,0,255) against a printer color of (0,0,250) gives a distance
                // of 25.
                nVectorLenNew = (nVectorRED * nVectorRED) + (nVectorGRN * nVectorGRN) + (nVectorBLUTemp * nVectorBLUTemp);

                // An exact match sets the result, and the loop condition ends the search at once.
                if (nVectorLenNew == 0)
                {
                    cp = cpTmp;
                    nColorPanelIndex = i;
                }
                else if (nVectorLenNew < nVectorLen)
                {
                    nVectorLen = nVectorLenNew;
                    cp = cpTmp;
                    nColorPanelIndex = i;
                }
            }
            return cp;
        }

        /// <summary>
        /// Renders every page content of every stack at its scaled position, then adds supply-saver
        /// and tiling cutouts when those options are on.
        /// </summary>
        void CutThePage(DirectPrintPageData dppd, DirectRenderData renderData)
        {
            // The context may have changed between the layout routine. Better to reset it here as the
            // layout will allocate a new one if this is null
            renderData.DrawContext = null;
            // Only the very first content across all stacks is rendered with bFirstPage true.
            bool bFirstPage = true;

            for (int i = 0; i < dppd.m_DirectPrintPageStackDataList.Count; i++)
            {
                DirectPrintPageStackData ddpsd = dppd.m_DirectPrintPageStackDataList[i];
                for (int j = 0; j < ddpsd.m_DirectPageContextList.Count; j++)
                {
                    DirectPageContent dpc = ddpsd.m_DirectPageContextList[j];

                    // PointF is a struct, so scaling this local copy by xUPI and yUPI leaves the
                    // stored location unchanged.
                    PointF location = ddpsd.m_PageLocation[j];
                    location.X *= renderData.xUPI;
                    location.Y *= renderData.yUPI;

                    PointF printerOffset = ddpsd.m_labelOriginOffset[j];
                    printerOffset.X *= renderData.xUPI;
                    printerOffset.Y *= renderData.yUPI;

                    // The printer offset is scaled the same way as the location before both are
                    // passed to Render.
                    dpc.Render(renderData, bFirstPage, location, printerOffset, false);

                    bFirstPage = false;
                }
            }

            // Both cutout passes may run on the same page, supply saver first and then tiling.
            if (renderData.bSupplySaver)
            {
                CutoutTheLabels(dppd, renderData);
            }

            if (renderData.bTiling)
            {
                CutoutTheLabelsForTiling(dppd, renderData);
            }
        }

        /// <summary>
        /// Returns true only when bPrintEmptyPages is set and none of the checked panels has been
        /// written. An empty page is then still sent with its layer definition.
        /// </summary>
        bool ShouldEmptyColorPanelBeSent(DirectRenderData renderData)
        {
            bool bSendLayerDefinition = renderData.bPrintEmptyPages;

            if (bSendLayerDefinition)
            {
                if (renderData.m_cProcessColorPanels != null)
                {

                    // Process panels 0 to 2 are the ones consulted here. A null process array
                    // skips this step.
                    if (renderData.m_cProcessColorPanels[0].WasPanelWrittenIn())
                    {
                        bSendLayerDefinition = false;
                    }
                    else if (renderData.m_cProcessColorPanels[1].WasPanelWrittenIn())
                    {
                        bSendLayerDefinition = false;
                    }
                    else if (renderData.m_cProcessColorPanels[2].WasPanelWrittenIn())
                    {
                        bSendLayerDefinition = false;
                    }


                }

                int i = 0;

                // Stops at the first written spot panel. A null array leaves the decision to the
                // process panels alone.
                if (renderData.m_cColorPanels != null)
                {
                    while (bSendLayerDefinition && i < renderData.m_cColorPanels.Length)
                    {
                        if (renderData.m_cColorPanels[i].WasPanelWrittenIn())
                        {
                            bSendLayerDefinition = false;
                        }
                        i++;
                    }
                }

            }

            return bSendLayerDefinition;
        }

        /// <summary>
        /// Spools one page. When process panels exist, panels 0..2 must each succeed in turn before
        /// anything more is sent. With 4 process panels, the method returns K's result without
        /// spooling the spot colour panels.
        /// </summary>
        bool SendThePrintPage(bool bLastPage, DirectRenderData renderData)
        {
            bool bRetVal = true;

            int nPagesToPrint = 1;
            bool bDoColor = false;
            bool bSwap = true;
            bool bOverPrint = false;


            // The ribbon check runs only while ShouldUseSoftwareIPP has no value. Its false result
            // skips all spooling and becomes the method's result.
            if (!renderData.ShouldUseSoftwareIPP.HasValue)
            {
                bRetVal = CheckPrintJobForNonInstalledRibbons(renderData);
            }
            if (bRetVal)
            {
                bool bHasM511SplColors = false;

                // Computed once, so every panel of this page receives the same empty-layer
                // decision.
                bool bSendLayerDefinition = ShouldEmptyColorPanelBeSent(renderData);
                if (renderData.m_cProcessColorPanels != null)
                {
                    bRetVal = false;
                    // The && short-circuits, so a failing panel stops the later ones.
                    // bHasM511SplColors is passed by ref through every SpoolPanel call, so state
                    // set by one panel is seen by the next.
                    if (renderData.m_cProcessColorPanels[0].SpoolPanel(renderData, false, nPagesToPrint, true, bSwap, bOverPrint, bSendLayerDefinition, ref bHasM511SplColors)
                        && renderData.m_cProcessColorPanels[1].SpoolPanel(renderData, false, nPagesToPrint, true, bSwap, bOverPrint, bSendLayerDefinition, ref bHasM511SplColors)
                        && renderData.m_cProcessColorPanels[2].SpoolPanel(renderData, false, nPagesToPrint, true, bSwap, bOverPrint, bSendLayerDefinition, ref bHasM511SplColors))
                    {
                        // Check for 4-color process
                        if (renderData.m_cProcessColorPanels.Count() == 4)
                        {
                            // With four process panels the K result is returned directly, and the
                            // spot panel loops below never run.
                            bRetVal = renderData.m_cProcessColorPanels[3].SpoolPanel(renderData, false, nPagesToPrint, true, bSwap, bOverPrint, bSendLayerDefinition, ref bHasM511SplColors);

                            // We are done here
                            return bRetVal;
                        }
                        else
                        {
                            bRetVal = true;
                        }
                    }
                }

                // Reached with bRetVal true when there are no process panels, or when three
                // process panels all succeeded.
                if (bRetVal && renderData.m_cColorPanels != null)
                {
                    bool bOutlines = false;


                    // Monochrome output spools spot panels with outlines on. Spot panels also get
                    // bDoColor false, where process panels got true.
                    if (m_options.ColorType == ColorType.Monochrome)
                    {
                        bOutlines = true;
                    }

                    int nNumColors = renderData.m_cColorPanels.Length;

                    int i;

                    int[] nColorPanelOrder = null;

                    // GetColorPanelOrder as shown always returns true, so the else branch is
                    // reached only if that changes.
                    if (GetColorPanelOrder(ref nColorPanelOrder, renderData) == true)
                    {
                        for (i = 0; i < nNumColors; i++)
                        {
                            int nColorPanel = nColorPanelOrder[i];

                            // Spool the regular drawing colors first
                            if (!renderData.m_cColorPanels[nColorPanel].IsOverPrint())
                            {
                                // A failed spool is ignored when the generator's image type is
                                // JSON. Any other type stops this pass and marks the page as
                                // failed.
                                if (!renderData.m_cColorPanels[nColorPanel].SpoolPanel(renderData, bOutlines, nPagesToPrint, bDoColor, bSwap, bOverPrint, bSendLayerDefinition, ref bHasM511SplColors) && m_renderData.PdplGenerator.PrinterLanguageImageTypeSupported() != PrinterLanguageImageType.JSON)
                                {
                                    // kick out and return false
                                    bRetVal = false;
                                    break;
                                }
                            }
                        }

                        // The second pass sends overprint panels after all regular ones. It runs
                        // even after the first pass broke out, and bRetVal is never set back to
                        // true there.
                        for (i = 0; i < nNumColors; i++)
                        {
                            int nColorPanel = nColorPanelOrder[i];

                            // Then spool the overprint colors
                            if (renderData.m_cColorPanels[nColorPanel].IsOverPrint())
                            {
                                // We need to sync up on the layer
                                bOverPrint = false; // Well we do this for finish
                                // bOverPrint is passed as false here as well, so every SpoolPanel
                                // call in this method receives false for it.
                                if (!renderData.m_cColorPanels[nColorPanel].SpoolPanel(renderData, bOutlines, nPagesToPrint, bDoColor, bSwap, bOverPrint, bSendLayerDefinition, ref bHasM511SplColors) && m_renderData.PdplGenerator.PrinterLanguageImageTypeSupported() != PrinterLanguageImageType.JSON)
                                {
                                    // kick out and return false
                                    bRetVal = false;
                                    break;
                                }
                            }

                        }
                    }
                    else
                    {
                        bRetVal = false;
                    }
                }
            }

            return bRetVal;
        }

        /// <summary>
        /// Fills nColorPanelOrder with the identity order 0..n-1. Only for Colour4Plus0 does it
        /// rearrange the order to follow the installed ribbons and then move the shared ribbon
        /// index on. The method always returns true.
        /// </summary>
        public bool GetColorPanelOrder(ref int[] nColorPanelOrder, DirectRenderData renderData)
        {
            bool bReturnValue = true;

            byte byPanel;
            int nNumColors = renderData.m_cColorPanels.Length;

            // The array is replaced on every call, so the ref argument always comes back sized to
            // the current panel count.
            nColorPanelOrder = new int[nNumColors];

            // Initialize the color panel print order
            for (byPanel = 0; byPanel < nNumColors; byPanel++)
            {
                nColorPanelOrder[byPanel] = byPanel;
            }

            if (m_options.ColorType != ColorType.Monochrome)
            {
                // Any color type other than Monochrome and Colour4Plus0 keeps the identity order.
                if (m_options.ColorType == ColorType.Colour4Plus0)
                {
                    // Bi-Di printing code

                    AlignColorPanelsWithInstalledRibbons(ref nColorPanelOrder);

                    SetRibbonPanelIndex(nColorPanelOrder, renderData);
                }
            }

            return bReturnValue;
        }

        /// <summary>
        /// For each installed ribbon slot j, takes ribbons in turn starting at
        /// m_bidiInfo_RibbonPanelIndex, finds the panel nearest that ribbon's color, and swaps that
        /// panel into order position j. Example: ribbons [A,B,C] with the index at 1 put the panel
        /// nearest B at slot 0, nearest C at slot 1 and nearest A at slot 2.
        /// </summary>
        public void AlignColorPanelsWithInstalledRibbons(ref int[] nColorPanelOrder)
        {
            // Align the order of the color panels in our label with
            // the positions of the installed ribbons (if it is an M510 printer).
            int nInstalledColorCount = 0;

            if (m_bidiInfo_RibbonColors != null)
            {
                nInstalledColorCount = m_bidiInfo_RibbonColors.Count;
            }

            if (nInstalledColorCount > 0)
            {
                for (byte j = 0; j < nInstalledColorCount; j++)
                {
                    // ToArgb includes alpha, which GetColorPanelForPrinterColor masks off before
                    // comparing.
                    System.Drawing.Color color = m_bidiInfo_RibbonColors[m_bidiInfo_RibbonPanelIndex].ToGdiColor();
                    int colorValue = color.ToArgb();

                    // The index advances once per installed ribbon with wraparound. After the full
                    // loop it is back at its starting value, leaving the real update to
                    // SetRibbonPanelIndex.
                    ++m_bidiInfo_RibbonPanelIndex;

                    if (m_bidiInfo_RibbonPanelIndex >= nInstalledColorCount)
                    {
                        m_bidiInfo_RibbonPanelIndex = 0;
                    }

                    int nColorPanelIndex;
                    // With no color panels the index comes back as -1. No position matches it, so
                    // nothing is swapped.
                    GetColorPanelForPrinterColor(colorValue, out nColorPanelIndex);

                    for (byte i = 0; i < nColorPanelOrder.Length; i++)
                    {
                        // Swaps rather than overwrites, so the order stays a permutation of all
                        // panel indexes. Setting i to Length ends the search after the first hit.
                        if (nColorPanelOrder[i] == nColorPanelIndex)
                        {
                            nColorPanelOrder[i] = nColorPanelOrder[j];
                            nColorPanelOrder[j] = nColorPanelIndex;
                            i = (byte)nColorPanelOrder.Length;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns true when a written panel's printer color is not an installed ribbon color. A
        /// null array gives false. A non-null array with no ribbon information gives true, even if
        /// the array is empty.
        /// </summary>
        public bool DoesPrintJobContainNonInstalledRibbonColors(ColorPanel[] colorPanelArray)
        {
            bool bRetVal = false;

            if (colorPanelArray != null)
            {
                int nInstalledColorCount = 0;
                if (m_bidiInfo_RibbonColors != null)
                {
                    nInstalledColorCount = m_bidiInfo_RibbonColors.Count;
                }

                if (nInstalledColorCount > 0)
                {
                    for (int colorPanelIndex = 0; colorPanelIndex < colorPanelArray.Length && !bRetVal; colorPanelIndex++)
                    {
                        ColorPanel currentColorPanel = colorPanelArray[colorPanelIndex];

                        if (currentColorPanel.WasPanelWrittenIn())
                        {
                            int nIndex = 0;
                            bool bMatchFound = false;

                            while (nIndex < nInstalledColorCount && !bMatchFound)
                            {
                                System.Windows.Media.Color mediaColor = m_bidiInfo_RibbonColors[nIndex];
                                System.Drawing.Color gdiColor = mediaColor.ToGdiColor();

                                // The comparison is exact on RGB after masking the alpha, unlike
                                // the nearest-color match used for ordering. m_nPrinterColor must
                                // therefore equal the ribbon color exactly, with a zero top byte.
                                int colorValue = gdiColor.ToArgb() & 0xFFFFFF;

                                if (currentColorPanel.m_nPrinterColor == colorValue)
                                {
                                    bMatchFound = true;
                                }

                                nIndex++;
                            }

                            // The first written panel without a match ends the outer loop through
                            // its !bRetVal condition.
                            if (!bMatchFound)
                            {
                                bRetVal = true;
                            }
                        }
                    }
                }
                else
                {
                    // With no installed ribbons reported, every job counts as containing a
                    // non-installed color.
                    bRetVal = true;
                }
            }

            return bRetVal;
        }

        /// <summary>
        /// Moves m_bidiInfo_RibbonPanelIndex to the ribbon that follows the last written panel
        /// among the first N order slots, where N is the installed ribbon count. It mirrors the
        /// walk in AlignColorPanelsWithInstalledRibbons on a local copy. If no panel in those slots
        /// was written, the index stays as it is.
        /// </summary>
        public void SetRibbonPanelIndex(int[] nColorPanelOrder, DirectRenderData renderData)
        {
            int nInstalledColorCount = 0;

            if (m_bidiInfo_RibbonColors != null)
            {
                nInstalledColorCount = m_bidiInfo_RibbonColors.Count;
            }

            if (nInstalledColorCount > 0)
            {
                int nLastNonOverPrintPanelIndex = -1;
                int nLastOverPrintPanelIndex = -1;

                byte j;

                // A local copy is advanced so that the shared index still points at this page's
                // starting ribbon while the loop runs.
                byte cachedRibbonPanelIndex = m_bidiInfo_RibbonPanelIndex;

                for (j = 0; j < nInstalledColorCount; j++)
                {
                    byte i = (byte)nColorPanelOrder[j];

                    ColorPanel colorPanel = renderData.m_cColorPanels[i];

                    // Incrementing before use pairs slot j with ribbon start + j + 1, which is the
                    // ribbon after the one used for that slot. Example: N = 4 and start 2 pair
                    // slots 0 to 3 with 3, 0, 1, 2.
                    ++cachedRibbonPanelIndex;

                    if (cachedRibbonPanelIndex >= nInstalledColorCount)
                    {
                        cachedRibbonPanelIndex = 0;
                    }

                    // Panels with nothing written do not move the index, so unused ribbons at the
                    // end of the order are passed over.
                    if (colorPanel.WasPanelWrittenIn())
                    {
                        if (colorPanel.IsOverPrint())
                        {
                            nLastOverPrintPanelIndex = cachedRibbonPanelIndex;
                        }
                        else
                        {
                            nLastNonOverPrintPanelIndex = cachedRibbonPanelIndex;
                        }
                    }
                }

                // We cannot set the ribbonPanelIndex inside the loop above or things will not align
                // correctly, so we will do it afterward
                if (nLastNonOverPrintPanelIndex != -1)
                {
                    m_bidiInfo_RibbonPanelIndex = (byte)nLastNonOverPrintPanelIndex;
                }

                // we want to remember the last overprint panel id
                if (nLastOverPrintPanelIndex != -1)
                {
                    // Assigned after the non-overprint value, so an overprint panel's position
                    // wins when both kinds were written.
                    m_bidiInfo_RibbonPanelIndex = (byte)nLastOverPrintPanelIndex;
                }
            }
        }

        /// <summary>
        /// Returns false only when a non-installed ribbon color is found and a RibbonNotInstalled
        /// handler answers false. Monochrome jobs and printers matched by Common's selected-printer
        /// check always pass.
        /// </summary>
        public bool CheckPrintJobForNonInstalledRibbons(DirectRenderData renderData)
        {
            bool bReturnValue = true;

            // After the first notification, bUserNotifiedAboutNonInstalledRibbonColors makes later
            // calls skip the check and return true.
            if (m_options.ColorType == ColorType.Monochrome || Common.IsSyranexS3700Printer(renderData.Options.SelectedPrinter))
            {
                bReturnValue = true;
            }
            else if (!bUserNotifiedAboutNonInstalledRibbonColors)
            {
                bool bNonInstalledRibbonColorFound = DoesPrintJobContainNonInstalledRibbonColors(renderData.m_cColorPanels);

                if (!bNonInstalledRibbonColorFound)
                {
                    bNonInstalledRibbonColorFound = DoesPrintJobContainNonInstalledRibbonColors(renderData.m_cProcessColorPanels);
                }

                if (bNonInstalledRibbonColorFound)
                {
                    // The flag is set before the event is raised, so the user is asked at most
                    // once, whatever the handler answers.
                    bUserNotifiedAboutNonInstalledRibbonColors = true;

                    if (RibbonNotInstalled != null)
                    {
                        // A null answer, a true answer or having no handler at all lets the job
                        // continue.
                        bool? returnValue = RibbonNotInstalled(this, EventArgs.Empty);

                        if (returnValue != null)
                        {
                            if (returnValue == false)
                            {
                                bReturnValue = false;
                            }
                        }
                    }
                }
            }

            return bReturnValue;
        }

        public void CancelAsync()
        {
        }

        #endregion

        private Object m_lockObj = new Object();
        private readonly byte[] VELMENIXFileHeaderGUID = new byte[] { 0xB2, 0x9E, 0xBE, 0x41, 0x85,
            0x17, 0x5D, 0x46, 0x84, 0x53, 0xB5, 0x1B, 0xCD, 0x9C, 0x4B, 0x20 }; // B29EBE41-8517-5D46-8453-B51BCD9C4B20
        /// <summary>
        /// Describes a span of indexes from Index0 to Index1 with a color byte at each end. Index1
        /// and Color1 can be changed after construction to extend the span, while the start stays
        /// fixed.
        /// </summary>
        public struct SpotColorRegion
        {
            public SpotColorRegion(byte color0, int index0, byte color1, int index1, bool isColumnIndex, bool isOverprintPanel)
            {
                Index0 = index0;
                Index1 = index1;
                IsOverprintPanel = isOverprintPanel;
                Color0 = color0;
                Color1 = color1;
                IsColumnIndex = isColumnIndex;
            }

            public int Index0 { get; }
            public int Index1 { get; set; }
            public byte Color0 { get; }
            public byte Color1 { get; set; }
            public bool IsOverprintPanel { get; }
            public bool IsColumnIndex { get; }
            /// <summary>
            /// Inclusive count: Index0 = 3 and Index1 = 7 give 5.
            /// </summary>
            public int Count { get { return Index1 - Index0 + 1; } }
        }

        /// <summary>
        /// Bundles the option list, regions, render data, page data and print flag of one job into
        /// a single object; the constructor only stores them.
        /// </summary>
        public class PrintJobThreadParms
        {
            public List<PrintOptions> printOptionsList;
            public System.Collections.Generic.List<PrintEngine.UDF.Region> regionList;
            public DirectRenderData directRenderData;
            public List<DirectPrintPageData> directPrintPageData;
            public bool print;

            public PrintJobThreadParms(List<PrintOptions> printOptionsList, System.Collections.Generic.List<PrintEngine.UDF.Region> regionList, DirectRenderData directRenderData, List<DirectPrintPageData> directPrintPageData, bool print)
            {
                this.printOptionsList = printOptionsList;
                this.regionList = regionList;

                this.directRenderData = directRenderData;

                this.directPrintPageData = directPrintPageData;
                this.print = print;
            }
        }

        public delegate bool? JobPrintCompleteStatusEventHandler(object sender, EventArgs e);
        /// <summary>
        /// M511 batch print with heat specific notification event.
        /// </summary>
        public delegate void M511BatchPrintCompleteEventHandler(object sender, EventArgs e);
        /// <summary>
        /// Its bool? result is read by CheckPrintJobForNonInstalledRibbons, where only false
        /// cancels the job.
        /// </summary>
        public delegate bool? RibbonNotInstalledEventHandler(object sender, EventArgs e);

        private Guid m_typeId = new Guid("c7d5bb52-83c7-4937-aa26-584d75a1ff7a");

        public double fDashLineSpacingBetweenLabels = 0.03125;   // 2 Pixels @ 600
        public double fDashLineOffsetWhenTiling = 0.014;  // 0.67 mm Line Cut Calculation        
        public double fCutterSpacingBetweenLabels = 0.03125;     // In Inches 2 Pixels with 0.014 units/inch
    }
}
