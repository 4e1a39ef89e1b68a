/*
 * Packs one-label pages onto shared tape pages, works out the usable panel length, pads continuous
 * jobs, passes job, page and cut boundaries on to the print and cut generators, sizes render
 * bands, and builds the colour panels for the chosen colour mode. DoSupplySaver fills each output
 * page row by row. For each slot it asks GetPageElementToFillArea for a label that fits the width
 * and length still free, and the length limit comes from GetMaximumPrintPageHeight.
 * DoFinalPrintPagesTweak then changes the finished pages' heights and the position of each page's
 * first label. Both banding setups shrink the band until a bitmap or Direct2D context of that size
 * can be created, then store the band count and last band size in the shared DirectRenderData.
 * Values from m_bidiInfo are read only after GetBidiInfo has been called and the field has been
 * checked for null.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Net.Sockets;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media.Imaging;
using PrintEngine.Common;
using PrintEngine.Logging;
using PrintEngine.PrinterServices;
using PrintEngine.PrinterServices.DirectPrint;
using PrintEngine.Renderers.Direct2d;
using FullColorBlackTextDwgMode = PrintEngine.Common.FullColorBlackTextDwgMode;
using PrintEngine.Serialization;
using PrintEngine.UDF;

namespace PrintEngine.Printing.Direct
{
    public partial class Type1DirectPrintProcessor : IPrintProcessor
    {
        /// <summary>
        /// Returns new pages that place labels side by side across the tape width and stack rows
        /// down the panel length. Each label is removed from the caller's source list as it is
        /// placed, so that list shrinks. When no bidirectional printer info is available, the
        /// method returns an empty list and leaves the source list untouched.
        /// </summary>
        private List<DirectPrintPageData> DoSupplySaver(List<DirectPrintPageData> SrcDirectPrintPageDataList)
        {
            //SrcDirectPrintPageDataList has 1 page produced for each label

            List<DirectPrintPageData> DestDirectPrintPageDataList = new List<DirectPrintPageData>();

            //get info and default pixels per inch
            GetBidiInfo();
            // Packing needs the tape width reported by the printer, so without bidirectional info
            // no pages are produced.
            if (m_bidiInfo is null)
            {
                //cannot enable
                return DestDirectPrintPageDataList;
            }

            //determine if we can do xy cutting
            bool bXYCuttingSupported = DetermineXYCuttingSupport();

            //get tape width
            double fTapeWidth = GetTapePrintWidthFromBidiData();
            // Every fit test below compares against this rounded width; for example, a reported
            // 1.9962 becomes 2.0.
            fTapeWidth = Math.Round(fTapeWidth, 2, MidpointRounding.AwayFromZero);

            //get default panel length      //start at top
            double fPanelLengthRemaining = GetMaximumPrintPageHeight();

            bool DontMergePages = false;            //setting this to true will force a 1 to 1 render of 1 page width wide

            // Mono jobs with no end-of-job cut get one row per output page. The row loop stops
            // after its first row, so labels still share a row across the tape, but rows are never
            // stacked.
            if (m_options.ColorType == ColorType.MonoBlack && m_renderData.Options.EndOfJobCutOption == EndOfJobCutOption.None)
            {
                DontMergePages = true;
            }

            // These hold the values copied from the first entry of the chosen label's own page
            // before they are appended to the row being built.
            PointF ptPageLocation = new PointF();
            PointF ptLabelOriginOffset = new System.Drawing.PointF(0, 0);
            DirectPageContent DirectPageContext;
            // Each pass builds one output page. The loop ends when every label is placed or when a
            // fresh page can take none of the labels that remain.
            while (SrcDirectPrintPageDataList.Count > 0)
            {
                //create a page
                DirectPrintPageData DirectPageData = new DirectPrintPageData();
                DirectPageData.m_DirectPrintPageStackDataList = new List<DirectPrintPageStackData>();
                DirectPageData.m_OverallPageWidth = 0;
                DirectPageData.m_OverallPageHeight = 0;
                DirectPageData.m_bSupplySaverAddedCutVectors = false;
                // The page takes the orientation of the label at the head of the queue, even when
                // the fit search later picks a different label to fill it.
                DirectPageData.m_PageOrientation = SrcDirectPrintPageDataList[0].m_PageOrientation;

                // Running cursor on the page: X is where the next label in the current row starts,
                // and Y is the top of the current row, both in the same units as the label sizes.
                PointF PageLocationHorizontalStack = new PointF(0.0f, 0.0f);

                // Length still free below the current row. It starts at the full panel length and
                // is recomputed after each row.
                double fPanelLengthRemainingAdjustedPageStack = fPanelLengthRemaining;
                // -1 marks the first row. Later it holds the unprintable top of the tallest label
                // in the previous row, which both the fit search and the vertical offset below
                // use.
                double NextPageUnprintableTop = -1;
                bool EndSupplySaverPageFormation = false;

                // Each pass forms one row. The page closes when a row comes back empty, when the
                // panel length is used up, or when rows are not merged.
                while (SrcDirectPrintPageDataList.Count > 0 && EndSupplySaverPageFormation == false)
                {
                    // Row height is the tallest padded label height seen in this row. The second
                    // value keeps that label's unprintable top so the next row can be offset by
                    // it.
                    double fRowHeight = 0;
                    double fRowHeightWOPadTop = 0;
                    double fTapeWidthRemaining = fTapeWidth;

                    //create a row entity with labels on same row
                    DirectPrintPageStackData DirectPageStackData = new DirectPrintPageStackData();
                    DirectPageStackData.m_DirectPageContextList = new List<DirectPageContent>();
                    DirectPageStackData.m_PageLocation = new List<PointF>();
                    DirectPageStackData.m_labelOriginOffset = new List<PointF>();
                    DirectPageStackData.m_PageWidth = new List<double>();
                    DirectPageStackData.m_PageHeight = new List<double>();
                    DirectPageStackData.m_UnprintableLeft = new List<double>();
                    DirectPageStackData.m_UnprintableTop = new List<double>();
                    DirectPageStackData.m_labelHilightOption = new List<LabelHilightOption>();

                    bool FormAPageRow = false;
                    // Adds labels left to right until nothing fits in the space left or the row
                    // width is used up.
                    while (SrcDirectPrintPageDataList.Count > 0 && FormAPageRow == false)
                    {
                        //retrive current page in queue
                        DirectPrintPageData SrcPageData = null;

                        //Checks whether any page content can fit into the available area in the tape.
                        //If it cannot fit, new tape page will be formed with new available tape printable width and height
                        //This has to happen until all page contents/labels are added
                        PrintEngine.Common.SupplySaverPageFillSearchType PageFillSearchType = m_renderData.Options.SupplySaverPageFillSearchType;

                        //Get the source page index that could be best fit
                        int NextPageToFill = GetPageElementToFillArea(SrcDirectPrintPageDataList, PageFillSearchType, fTapeWidthRemaining, fPanelLengthRemainingAdjustedPageStack, NextPageUnprintableTop);

                        // -1 means no remaining label fits in the width and length left, which
                        // ends the row.
                        if (NextPageToFill != -1)
                        {
                            // Extra vertical offset for this label; it changes only when a cutout
                            // is allowed at the top of the page or in the first row.
                            float fPageHeightInPoints = 0;

                            SrcPageData = SrcDirectPrintPageDataList[NextPageToFill];
                            // The label is removed here, so it is never offered to the fit search
                            // again.
                            SrcDirectPrintPageDataList.RemoveAt(NextPageToFill);

                            // Only the first row and first label of the source page are read; any
                            // further entries on a source page are not carried over.
                            DirectPrintPageStackData SrcPageStackData = SrcPageData.m_DirectPrintPageStackDataList[0];

                            DirectPageContext = SrcPageStackData.m_DirectPageContextList[0];
                            ptPageLocation = SrcPageStackData.m_PageLocation[0];
                            ptLabelOriginOffset = SrcPageStackData.m_labelOriginOffset[0];

                            double fPageWidthToAddToTape = SrcPageStackData.m_PageWidth[0];
                            double fPageHeightToAddToTape = SrcPageStackData.m_PageHeight[0];
                            double fUnprintableLeft = 0;
                            double fUnprintableTop = 0;

                            LabelHilightOption labelHilightOption = LabelHilightOption.DrawDashedLines;

                            // With XY cutting, a label is marked for cutout only when the cutter
                            // has strict room. The first label on the page needs both width and
                            // length strictly below what is left. The first label of a later row
                            // needs only the width, and later labels of the first row need only
                            // the length. All other labels are always cut out. Without XY cutting,
                            // every label keeps dashed separator lines.
                            if (bXYCuttingSupported == true)
                            {
                                //check if we can still cut x?
                                if (PageLocationHorizontalStack.X == 0 && PageLocationHorizontalStack.Y == 0)
                                {
                                    // Example: with 2.0 of width left, a label 2.0 wide passes the
                                    // fit search, which uses <=, but fails this strict test, so it
                                    // is drawn with dashed lines instead of a cutout.
                                    if (fPageWidthToAddToTape + fUnprintableLeft < fTapeWidthRemaining &&
                                        fPageHeightToAddToTape + fUnprintableTop < fPanelLengthRemainingAdjustedPageStack)
                                    {

                                        PageLocationHorizontalStack.X += (float)fUnprintableLeft;
                                        fPageHeightInPoints = (float)fUnprintableTop;

                                        labelHilightOption = LabelHilightOption.Cutout;
                                    }
                                }
                                else if (PageLocationHorizontalStack.X == 0)
                                {
                                    if (fPageWidthToAddToTape + fUnprintableLeft < fTapeWidthRemaining)
                                    {
                                        PageLocationHorizontalStack.X += (float)fUnprintableLeft;

                                        labelHilightOption = LabelHilightOption.Cutout;
                                    }
                                }
                                else if (PageLocationHorizontalStack.Y == 0)
                                {
                                    if (fPageHeightToAddToTape + fUnprintableTop < fPanelLengthRemainingAdjustedPageStack)
                                    {
                                        fPageHeightInPoints = (float)fUnprintableTop;
                                        labelHilightOption = LabelHilightOption.Cutout;
                                    }
                                }
                                else
                                {
                                    labelHilightOption = LabelHilightOption.Cutout;
                                }
                            }

                            //For subsequent rows, adjust the page location by the unprintable top difference from the previous row
                            double fPageHeightDifferenceToAdjustPageLoc = 0;
                            // Not applied to the first row, where NextPageUnprintableTop is still
                            // -1. On later rows, the label is shifted by the difference between
                            // its unprintable top and the one the row's Y position was based on.
                            if (NextPageUnprintableTop >= 0)
                                fPageHeightDifferenceToAdjustPageLoc = (fUnprintableTop - NextPageUnprintableTop);

                            DirectPageStackData.m_DirectPageContextList.Add(DirectPageContext);

                            // PointF is a struct, so this is a copy, and the Y changes below do
                            // not move the row cursor.
                            PointF PageLocation = PageLocationHorizontalStack;
                            PageLocation.Y += fPageHeightInPoints;
                            PageLocation.Y += (float)fPageHeightDifferenceToAdjustPageLoc;
                            DirectPageStackData.m_PageLocation.Add(PageLocation);

                            DirectPageStackData.m_labelOriginOffset.Add(ptLabelOriginOffset);

                            DirectPageStackData.m_PageWidth.Add(fPageWidthToAddToTape);
                            DirectPageStackData.m_PageHeight.Add(fPageHeightToAddToTape);
                            DirectPageStackData.m_UnprintableLeft.Add(fUnprintableLeft);
                            DirectPageStackData.m_UnprintableTop.Add(fUnprintableTop);
                            DirectPageStackData.m_labelHilightOption.Add(labelHilightOption);

                            //store page type in the page data, add all types
                            DirectPageData.m_nPrintPageType |= SrcPageData.m_nPrintPageType;

                            // A single cutout label is enough to flag the whole output page as
                            // carrying added cut vectors.
                            if (labelHilightOption == LabelHilightOption.Cutout)
                            {
                                DirectPageData.m_bSupplySaverAddedCutVectors = true;
                            }

                            //add left width after first page
                            PageLocationHorizontalStack.X += (float)fPageWidthToAddToTape;

                            //add in space to next line, account for dashes bw label
                            PageLocationHorizontalStack.X += (float)(fUnprintableLeft);

                            //add space between labels
                            if (labelHilightOption == LabelHilightOption.DrawDashedLines)
                            {
                                // The gap after a label depends on how it is separated: dashed
                                // lines use the dash spacing and cutouts use the cutter spacing.
                                // The gap is added even after the last label that fits in a row.
                                PageLocationHorizontalStack.X += (float)fDashLineSpacingBetweenLabels;
                            }
                            else
                            {
                                PageLocationHorizontalStack.X += (float)fCutterSpacingBetweenLabels;
                            }

                            //subtract the remaining width, check if done
                            fTapeWidthRemaining = (fTapeWidth - PageLocationHorizontalStack.X);

                            //get height value that's padded so cutter skips don't overlap
                            double dPageContentHeight = fPageHeightToAddToTape + fPageHeightInPoints + fPageHeightDifferenceToAdjustPageLoc + fUnprintableTop;

                            //row height is the highest page unprintable amount, min-height is last page length
                            if (dPageContentHeight > fRowHeight)
                            {
                                // The tallest padded label sets the row height, and that label's
                                // unprintable top is the one kept for the next row, not the
                                // largest unprintable top in the row.
                                fRowHeight = dPageContentHeight;
                                fRowHeightWOPadTop = fUnprintableTop;
                            }
                        }   //NextPageToFill != -1

                        // Example: tape 2.0, labels 0.9 wide and a spacing of 0.1. The first label
                        // leaves X at 1.0 with 1.0 remaining. The second fits with <= and leaves X
                        // at 2.0, so the remaining width is 0 and the row closes after two labels.
                        if (NextPageToFill == -1 || fTapeWidthRemaining <= 0)
                        {
                            FormAPageRow = true;
                        }
                    }       //while (SrcDirectPrintPageDataList.Count > 0 && FormAPageRow == false)

                    //added at least one entry?
                    if (fRowHeight != 0)
                    {
                        // A row is kept only when its height is non-zero.
                        DirectPageData.m_DirectPrintPageStackDataList.Add(DirectPageStackData);

                        //add rows to the Overall dimensions so cutting / translations can compute cut point correctly
                        DirectPageData.m_OverallPageWidth = fTapeWidth;
                        // The overall height is the current row's top plus its height, then the
                        // trailing dash spacing. Example: row top 0, row height 1.2 and dash
                        // spacing 0.1 give 1.3.
                        DirectPageData.m_OverallPageHeight = PageLocationHorizontalStack.Y + fRowHeight;

                        //add trailer dash value
                        DirectPageData.m_OverallPageHeight += fDashLineSpacingBetweenLabels;

                        //start a new row - reset x position, update y
                        PageLocationHorizontalStack.X = 0;
                        // The next row starts below that trailer, moved further down by the
                        // unprintable top of the previous row's tallest label.
                        PageLocationHorizontalStack.Y = (float)DirectPageData.m_OverallPageHeight;

                        //add of previous row unprintable that wasn't below dash
                        PageLocationHorizontalStack.Y += (float)fRowHeightWOPadTop;

                        NextPageUnprintableTop = fRowHeightWOPadTop;

                        // Length for the next row is measured from the panel top. Example: panel
                        // 10 and next row Y 1.3 leave 8.7 for the fit search.
                        fPanelLengthRemainingAdjustedPageStack = fPanelLengthRemaining - PageLocationHorizontalStack.Y;
                    }

                    // A zero-height row means nothing more fits on this page. A used-up length, or
                    // the unmerged mono mode, also closes the page so the next labels start a new
                    // one.
                    if (fRowHeight == 0 || fPanelLengthRemainingAdjustedPageStack <= 0 || DontMergePages == true)
                    {
                        EndSupplySaverPageFormation = true;
                    }
                }         //while (SrcDirectPrintPageDataList.Count > 0 && EndSupplySaverPageFormation == false)

                // A page with no rows means even an empty page can take none of the remaining
                // labels, for example a label wider than the tape. Packing stops, and those labels
                // stay in the source list and are left out of the result.
                if (DirectPageData.m_DirectPrintPageStackDataList.Count == 0)
                {
                    break;
                }

                DestDirectPrintPageDataList.Add(DirectPageData);
            }

            return DestDirectPrintPageDataList;
        }

        /// <summary>
        /// Returns the index of the next label to place, or -1 if none fits in the given width and
        /// height. When fPaddedUnprintableTop is not negative, each label's height is first
        /// adjusted by how far its unprintable top differs from that value. This matches the
        /// vertical offset that DoSupplySaver applies.
        /// </summary>
        private int GetPageElementToFillArea(List<DirectPrintPageData> SrcDirectPrintPageDataList, PrintEngine.Common.SupplySaverPageFillSearchType searchType, double fPageWidthToFill, double fPageHeightToFill, double fPaddedUnprintableTop)
        {
            int nPageToFillEntity = -1;

            //typically pass in printable page width and height and check for validity
            if (searchType == PrintEngine.Common.SupplySaverPageFillSearchType.UseInOrder)
            {
                // In-order mode looks only at the head of the queue, so a head label that does not
                // fit ends the row even if a later label would fit. The caller only calls this
                // while the list is not empty.
                DirectPrintPageStackData SrcPageStackData = SrcDirectPrintPageDataList[0].m_DirectPrintPageStackDataList[0];
                double PaddedPageHeight = SrcPageStackData.m_PageHeight[0];
                if (fPaddedUnprintableTop >= 0)
                    PaddedPageHeight += (SrcPageStackData.m_UnprintableTop[0] - fPaddedUnprintableTop);
                double PageWidth = SrcPageStackData.m_PageWidth[0];

                //Get the stack content that is of the same size or smaller depending on the remaining tape width and panel length
                //If it goes more than remaining tape width and panel length, then it won't be printed as it does not fit
                if (PageWidth <= fPageWidthToFill && PaddedPageHeight <= fPageHeightToFill)
                {
                    nPageToFillEntity = 0;
                }
            }
            else
            {
                //we want to find min and max page and use that
                int nPageIndex = 0;
                // Best-fit mode takes the widest label that fits and, among equally wide ones, the
                // tallest. Because the tests are strict, a full tie keeps the earlier index.
                // Example: with 2.0 by 5.0 free and labels of 1.0x1.0, 1.5x0.5 and 1.5x2.0, index
                // 2 is chosen. A label with zero width and zero height is never picked, since both
                // bests start at zero.
                double fBestAccumRm2_WidthFit = 0;
                double fBestAccumRm2_HeightFit = 0;

                for (nPageIndex = 0; nPageIndex < SrcDirectPrintPageDataList.Count; nPageIndex++)
                {
                    DirectPrintPageStackData SrcPageStackData = SrcDirectPrintPageDataList[nPageIndex].m_DirectPrintPageStackDataList[0];
                    double PaddedPageHeight = SrcPageStackData.m_PageHeight[0];
                    if (fPaddedUnprintableTop >= 0)
                        PaddedPageHeight += (SrcPageStackData.m_UnprintableTop[0] - fPaddedUnprintableTop);
                    double PageWidth = SrcPageStackData.m_PageWidth[0];

                    if (PageWidth <= fPageWidthToFill && PaddedPageHeight <= fPageHeightToFill)
                    {
                        if (PageWidth > fBestAccumRm2_WidthFit ||
                           (PageWidth == fBestAccumRm2_WidthFit && PaddedPageHeight > fBestAccumRm2_HeightFit))
                        {
                            nPageToFillEntity = nPageIndex;
                            fBestAccumRm2_WidthFit = PageWidth;
                            fBestAccumRm2_HeightFit = PaddedPageHeight;
                        }
                    }
                }
            }

            return nPageToFillEntity;
        }


        /// <summary>
        /// Returns the longest page the job may use. Mono jobs start from the mono limit, and other
        /// jobs start from the colour limit unless it is zero. The installed colour ribbon's panel
        /// length then replaces that value when the printer reports one, and the result is capped
        /// by the cutter limit when that limit is set.
        /// </summary>
        private double GetMaximumPrintPageHeight()
        {
            double fMaximumPrintPageHeight = 0;

            DirectPrintMethodInformation printerInfo = (DirectPrintMethodInformation)m_options.SelectedPrinter.PrinterInfo.PMInformation;

            var pageExtents = printerInfo.PageSizeExtents;

            double fMonoExtent = pageExtents.MaxMonoPageLength;
            double fColorExtent = pageExtents.MaxColorPageLength;
            double fCutterExtent = pageExtents.MaxCutPageLength;

            if (m_options.ColorType == ColorType.MonoBlack)
            {
                fMaximumPrintPageHeight = fMonoExtent;
            }
            else
            {
                if (fColorExtent == 0)
                {
                    fMaximumPrintPageHeight = fMonoExtent;
                }
                else
                {
                    fMaximumPrintPageHeight = fColorExtent;
                }
            }

            // fetch the value from the printer if possible.
            if (fColorExtent != 0)
            {
                // This override is tried whenever the printer has a colour limit, including for
                // mono jobs. Example: mono 40, colour 12 and cutter 30 with a reported panel
                // length of 10 give 10. With no report, a colour job gets 12 and a mono job gets
                // 30 after the cap.
                GetBidiInfo();
                if (m_bidiInfo is not null)
                {
                    double fInstalledColorTapeHeight = m_bidiInfo.GetMultiColorRibbonPanelLength();
                    if (fInstalledColorTapeHeight > 0)
                    {
                        fMaximumPrintPageHeight = fInstalledColorTapeHeight;
                    }
                }
            }

            // max print page height should not be greater than max cutter page length.
            if (fCutterExtent > 0 && fMaximumPrintPageHeight > fCutterExtent)
            {
                fMaximumPrintPageHeight = fCutterExtent;
            }

            return fMaximumPrintPageHeight;
        }

        // perform any final tweaks to the print pages that require the complete page information.
        // for example, while creating the pages, an initial calculation may be done for supply saver.
        // Based on the following tweak, the print page dimensions may need to be increased or decreased.
        private void DoFinalPrintPagesTweak(ref List<DirectPrintPageData> DirectPrintPageDataList)
        {
            IPrinter printer = m_options.SelectedPrinter;
            string sPrinterName = printer.PrinterInfo.DriverName;

            // The trailer pad comes from the printer's print-time settings. A zero pad, or label
            // stock that is not continuous, leaves every page unchanged.
            double fTrailerPad = ((DirectPrintMethodInformation)printer.PrinterInfo.PMInformation).PrintTimeSettings.PrintPageTrailerPad;

            if (fTrailerPad != 0)
            {
                //add padding at end of job so last set of cutter teeth aren't warped
                if (m_options.LabelPartInfo.IsContinuous)
                {
                    int nCount = DirectPrintPageDataList.Count;
                    for (int i = 0; i < nCount; i++)
                    {
                        DirectPrintPageData DirectPrintPageData = DirectPrintPageDataList[i];
                        // Without an end-of-job cut, each page grows by one pad. With a cut, the
                        // first page grows by one pad and every later page by two, and its first
                        // label is pushed down by one pad. Only that label moves; other labels
                        // keep their positions. Example: pad 0.2 turns heights 3.0 and 3.0 into
                        // 3.2 and 3.4.
                        if (m_renderData.Options.EndOfJobCutOption == EndOfJobCutOption.None)
                        {
                            DirectPrintPageData.m_OverallPageHeight += fTrailerPad;
                        }
                        else
                        {
                            if (i == 0)
                            {
                                DirectPrintPageData.m_OverallPageHeight += fTrailerPad;
                            }
                            else
                            {
                                DirectPrintPageData.m_OverallPageHeight += fTrailerPad;
                                DirectPrintPageData.m_OverallPageHeight += fTrailerPad;

                                // PointF is a struct, so the moved location must be written back
                                // into the list. Every page after the first must hold at least one
                                // row with at least one label.
                                PointF PageLocation = DirectPrintPageData.m_DirectPrintPageStackDataList[0].m_PageLocation[0];
                                PageLocation.Y += (float)fTrailerPad;

                                DirectPrintPageData.m_DirectPrintPageStackDataList[0].m_PageLocation[0] = PageLocation;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// These wrappers forward job and page boundaries to the print-language generator held in
        /// renderData; sendSTX is passed through unchanged.
        /// </summary>
        private void PrintJobStart(DirectRenderData renderData, bool sendSTX = true)
        {
            renderData.PdplGenerator.PrintJobStart(renderData, sendSTX);
        }

        private void PrintPageStart(DirectRenderData renderData)
        {
            renderData.PdplGenerator.PrintPageStart(renderData);
        }

        private void PrintPageEnd(DirectRenderData renderData, DirectPrintPageData pageData)
        {
            renderData.PdplGenerator.PrintPageEnd(renderData, pageData);
        }

        /// <summary>
        /// Cut page boundaries go to the separate CdplGenerator, not to the print generator.
        /// </summary>
        private void CutPageStart(DirectRenderData renderData)
        {
            renderData.CdplGenerator.CutPageStart(renderData);
        }

        private void CutPageEnd(DirectRenderData renderData)
        {
            renderData.CdplGenerator.CutPageEnd(renderData);
        }

        private void PrintJobEnd(DirectRenderData renderData)
        {
            // The marker is the output stream position after the job end has been written. It is
            // recorded only when the generator requires single-label print jobs.
            renderData.PdplGenerator.PrintJobEnd(renderData);

            // Add print job marker
            if (renderData.PdplGenerator.RequiresSingleLabelPrintJobs())
                renderData.PrintJobMarkers.Add((int)renderData.PrintJobOutputStream.Position);
        }

        /// <summary>
        /// Finds the largest band, starting from the whole page height, for which a Pbgra32
        /// RenderTargetBitmap can be allocated. It then works out how many bands cover the page and
        /// how tall the last one is.
        /// </summary>
        private void SetupBandingForWpfRenderTarget(DirectRenderData renderData)
        {
            renderData.fBandSize = renderData.fPageHeight;
            while (true)
            {
                int nRTBWidth;
                int nRTBHeight;
                int nDotsPerInch_X;
                int nDotsPerInch_Y;

                // In portrait the band runs along the bitmap's height. In landscape, width and
                // height swap and so do the two resolutions, while the band length is always
                // scaled by yUPI.
                if (renderData.bLandscape == false)
                {
                    nRTBWidth = renderData.nRasterLinePixelCount;
                    nRTBHeight = (int)(renderData.fBandSize * renderData.yUPI);
                    nDotsPerInch_X = renderData.xUPI;
                    nDotsPerInch_Y = renderData.yUPI;
                }
                else
                {
                    nRTBWidth = (int)(renderData.fBandSize * renderData.yUPI);
                    nRTBHeight = renderData.nRasterLinePixelCount;
                    nDotsPerInch_X = renderData.yUPI;
                    nDotsPerInch_Y = renderData.xUPI;
                }

                // An existing bitmap of exactly the needed size is reused, and the method returns
                // at once.
                if (renderData.rtb_PrintBand != null)
                {
                    RenderTargetBitmap temp = renderData.rtb_PrintBand;
                    if (temp.PixelWidth == nRTBWidth && temp.PixelHeight == nRTBHeight)
                    {
                        return;
                    }
                }

                bool bBandingSetupSuccess = true;
                try
                {
                    renderData.rtb_PrintBand = new RenderTargetBitmap(nRTBWidth,
                                                                      nRTBHeight,
                                                                      nDotsPerInch_X,
                                                                      nDotsPerInch_Y,
                                                                      System.Windows.Media.PixelFormats.Pbgra32);
                }
                catch (Exception ex)
                {
                    // An allocation failure is logged, garbage collection is forced to free
                    // memory, and the band shrinks to three quarters of its size, truncated to a
                    // whole number.
                    ProxyLogger.Instance.Error(ex);
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                    GC.Collect();
                    // Example from a page height of 10: the band goes 10, 7, 5, 3, 2, 1, then 0,
                    // which rethrows the exception.
                    renderData.fBandSize = Math.Truncate( renderData.fBandSize * .75);
                    if (renderData.fBandSize < 1)
                        throw;
                    bBandingSetupSuccess = false;
                }

                if (bBandingSetupSuccess)
                    break;
            }
            // Example: page 10 with band 3 gives 3 full bands and a remainder of 1, so 4 bands
            // with a last band of 1. Page 9 gives 3 bands, and the last band is a full 3.
            renderData.nNumberOfBands = (int)(renderData.fPageHeight / renderData.fBandSize);
            renderData.fLastBandSize = renderData.fPageHeight - (renderData.nNumberOfBands * renderData.fBandSize);
            if (renderData.fLastBandSize != 0)
                renderData.nNumberOfBands++;
            else
                renderData.fLastBandSize = renderData.fBandSize;
        }

        /// <summary>
        /// Runs the same band search as the WPF variant, but for a Direct2D RenderContext. In
        /// landscape, a non-zero printer BandSize caps the first try, and an existing context is
        /// reused when it is at least as large as needed.
        /// </summary>
        private void SetupBandingForDirect2dRenderTarget(DirectRenderData renderData)
        {
            int nD2dRenderContextWidth;
            int nD2dRenderContextHeight;
            int nDotsPerInch_X;
            int nDotsPerInch_Y;

            var printerInfo = (DirectPrintMethodInformation)m_options.SelectedPrinter.PrinterInfo.PMInformation;

            if (printerInfo.BandSize == 0 || renderData.bLandscape == false)
            {
                renderData.fBandSize = renderData.fPageHeight;
            }
            else
            {
                // Example: BandSize 4 on a landscape page of 10 starts at 4, while a landscape
                // page of 3 starts at 3.
                renderData.fBandSize = Math.Min(printerInfo.BandSize, renderData.fPageHeight);
            }
            while (true)
            {
                if (renderData.bLandscape == false)
                {
                    nD2dRenderContextWidth = renderData.nRasterLinePixelCount;
                    nD2dRenderContextHeight = (int)(renderData.fBandSize * renderData.yUPI);
                    nDotsPerInch_X = renderData.xUPI;
                    nDotsPerInch_Y = renderData.yUPI;
                }
                else
                {
                    nD2dRenderContextWidth = (int)(renderData.fBandSize * renderData.yUPI);
                    nD2dRenderContextHeight = renderData.nRasterLinePixelCount;
                    nDotsPerInch_X = renderData.yUPI;
                    nDotsPerInch_Y = renderData.xUPI;
                }

                if (renderData.direct2dRenderContext != null)
                {
                    RenderContext temp = renderData.direct2dRenderContext;
                    // Reuse only needs the context to be large enough, so a larger, padded context
                    // from an earlier call still passes. The band count and last band size are
                    // refreshed before returning.
                    if (temp.PixelWidth >= nD2dRenderContextWidth && temp.PixelHeight >= nD2dRenderContextHeight)
                    {
                        renderData.nNumberOfBands = (int)(renderData.fPageHeight / renderData.fBandSize);
                        renderData.fLastBandSize = renderData.fPageHeight - (renderData.nNumberOfBands * renderData.fBandSize);
                        if (renderData.fLastBandSize != 0)
                            renderData.nNumberOfBands++;
                        else
                            renderData.fLastBandSize = renderData.fBandSize;
                        return;
                    }
                }

                bool bBandingSetupSuccess = true;
                try
                {
                    if(renderData.direct2dRenderContext != null)
                    {
                        // The old context is closed and dropped before a replacement is created.
                        renderData.direct2dRenderContext.Close();
                        renderData.direct2dRenderContext = null;
                    }
                    renderData.direct2dRenderContext = new RenderContext(nDotsPerInch_X, nDotsPerInch_Y);
                    int nPixelPadForPageEdgeXOnNext = 0;
                    int nPixelPadForPageEdgeYOnNext = 0;

                    // pad the next band by 2 inch
                    if (renderData.bLandscape)
                    {
                        // The pad runs along the band's length, X in landscape and Y in portrait,
                        // and is converted to pixels with yUPI.
                        nPixelPadForPageEdgeXOnNext = 2 * renderData.yUPI;
                    }
                    else
                    {
                        nPixelPadForPageEdgeYOnNext = 2 * renderData.yUPI;
                    }

                    // An Initialize failure is turned into an exception so the catch below handles
                    // it like an allocation failure: it is logged, the band shrinks, and the loop
                    // retries.
                    if (renderData.direct2dRenderContext.Initialize(nD2dRenderContextWidth + nPixelPadForPageEdgeXOnNext, nD2dRenderContextHeight + nPixelPadForPageEdgeYOnNext) == false)
                        throw new Exception("Failed To Initialize Direct2d Context");
                }
                catch (Exception ex)
                {
                    ProxyLogger.Instance.Error(ex);
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                    GC.Collect();
                    // Shrinks in the same three-quarter steps as the WPF path, and rethrows once
                    // the band drops below one unit.
                    renderData.fBandSize = Math.Truncate(renderData.fBandSize * .75);
                    if (renderData.fBandSize < 1)
                        throw;
                    bBandingSetupSuccess = false;
                }

                if (bBandingSetupSuccess)
                    break;
            }

            // Same split as the WPF path: whole bands, plus one shorter last band when the page
            // height is not an exact multiple of the band size.
            renderData.nNumberOfBands = (int)(renderData.fPageHeight / renderData.fBandSize);
            renderData.fLastBandSize = renderData.fPageHeight - (renderData.nNumberOfBands * renderData.fBandSize);
            if (renderData.fLastBandSize != 0)
                renderData.nNumberOfBands++;
            else
                renderData.fLastBandSize = renderData.fBandSize;
        }

        /// <summary>
        /// Builds the colour panels for the selected colour mode: one panel for mono, one per spot
        /// ribbon for full colour, and process panels for the remaining mode. Both arrays are
        /// cleared first, so any array a branch does not fill stays null.
        /// </summary>
        private void LoadColorPanels(DirectRenderData renderData)
        {
            renderData.m_cColorPanels = null;
            renderData.m_cProcessColorPanels = null;

            // Process is set as the mode here, and no branch below changes it.
            renderData.fullColorBlackTextDwgMode = FullColorBlackTextDwgMode.Process;

            if (m_options.ColorType == ColorType.MonoBlack)
            {
                renderData.m_cColorPanels = new ColorPanel[1];

                UDF.EntityBase firstNonContainerEntity = m_region.LabelEntities.GetNonContainerEntities().FirstOrDefault(x => x.CanPrint);
                // The panel colour stays 0 unless the generator's image type is JSON and a colour
                // is found.
                int iColor = 0;
                if (renderData.PdplGenerator.PrinterLanguageImageTypeSupported() == PrinterLanguageImageType.JSON)
                {
                    // With UseInstalledRibbonColor, the colour of the first installed ribbon panel
                    // is used, and bidirectional info is fetched only if it has not been loaded
                    // yet. Otherwise the fore colour of the first printable entity is used,
                    // looking inside groups.
                    if (m_options.UseInstalledRibbonColor)
                    {
                        if (m_bidiInfo is null)
                        {
                            GetBidiInfo();
                        }
                        if (m_bidiInfo is not null)
                        {
                            var ribbonPanelColor = m_bidiInfo.GetRibbonPanelColors().FirstOrDefault().ToGdiColor();
                            iColor = ribbonPanelColor.ToArgb();
                        }
                    }
                    else if (firstNonContainerEntity is not null)
                    {
                        // A group is replaced by its first printable non-group entity, which is
                        // null when the group has none.
                        if (firstNonContainerEntity is GroupEntity firstEntityAsGroup)
                        {
                            firstNonContainerEntity = GetFirstNonGroupEntity(firstEntityAsGroup);
                        }
                        if (firstNonContainerEntity is not null)
                        {
                            Color printColor = firstNonContainerEntity.ForeColor.ToGdiColor();
                            iColor = printColor.ToArgb();
                        }
                    }
                }
                renderData.m_cColorPanels[0] = new ColorPanel(renderData, iColor, renderData.nRasterLinePixelCount, false, true);
            }
            else
            {
                if (m_options.ColorType == ColorType.FullColor)
                {
                    var printerInfo = (DirectPrintMethodInformation)m_options.SelectedPrinter.PrinterInfo.PMInformation;

                    Dictionary<string, int> dSpotColorRibbons = printerInfo.SpotColorRibbons;
                    Dictionary<string, List<int>> dSpotColorRibbonsDrawingWith = printerInfo.SpotColorRibbonsDrawingWith;

                    // Both ribbon dictionaries must exist. If either is null, no panels are made
                    // and m_cColorPanels stays null.
                    if (dSpotColorRibbons != null && dSpotColorRibbonsDrawingWith != null)
                    {
                        renderData.m_cColorPanels = new ColorPanel[dSpotColorRibbons.Count];
                        int i = 0;
                        // Panels follow the dictionary's enumeration order, and only the key Black
                        // marks a panel as black. Each panel then gets every extra drawing colour
                        // listed under its key.
                        foreach (var kvp in dSpotColorRibbons)
                        {
                            bool bIsBlack = false;
                            if (kvp.Key == "Black")
                            {
                                bIsBlack = true;
                            }

                            renderData.m_cColorPanels[i] = new ColorPanel(renderData, kvp.Value, renderData.nRasterLinePixelCount, bIsBlack, true);

                            if (dSpotColorRibbonsDrawingWith.ContainsKey(kvp.Key) ==true)
                            {
                                List<int> colorsToDraw = null;
                                dSpotColorRibbonsDrawingWith.TryGetValue(kvp.Key, out colorsToDraw);
                                if(colorsToDraw != null)
                                {
                                    foreach(int colorvalue in colorsToDraw)
                                    {
                                        renderData.m_cColorPanels[i].AddDrawingColor(colorvalue);
                                    }
                                }
                            }

                            i++;
                        }
                    }
                }
                else
                {
                    IPrinter printer = m_options.SelectedPrinter;
                    if (renderData.ShouldUseInternetPrintingProtocol == true)
                    {
                        // The IPP path uses three fixed red, green and blue process panels.
                        // FromArgb(0, 255, 0) gives full-intensity green, unlike Color.Green,
                        // which is 0,128,0.
                        renderData.m_cProcessColorPanels = new ColorPanel[3];
                        renderData.m_cProcessColorPanels[0] = new ColorPanel(renderData, Color.Red.ToInt(), renderData.nRasterLinePixelCount, false, false);
                        renderData.m_cProcessColorPanels[1] = new ColorPanel(renderData, Color.FromArgb(0, 255, 0).ToInt(), renderData.nRasterLinePixelCount, false, false);
                        renderData.m_cProcessColorPanels[2] = new ColorPanel(renderData, Color.Blue.ToInt(), renderData.nRasterLinePixelCount, false, false);
                    }
                    else if (renderData.ShouldUseSoftwareIPP.GetValueOrDefault(true))
                    {
                        // A null ShouldUseSoftwareIPP counts as true. Process panels follow the
                        // printer's full-colour ribbons, and one extra panel with colour 0 goes
                        // into m_cColorPanels.
                        Dictionary<string, int> fullcolorRibbons = ((DirectPrintMethodInformation)printer.PrinterInfo.PMInformation).FullColorRibbons;

                        if (fullcolorRibbons != null)
                        {
                            renderData.m_cProcessColorPanels = new ColorPanel[fullcolorRibbons.Count];
                            int i = 0;
                            foreach (var kvp in fullcolorRibbons)
                            {
                                renderData.m_cProcessColorPanels[i] = new ColorPanel(renderData, kvp.Value, renderData.nRasterLinePixelCount, false, true);
                                i++;
                            }
                        }

                        renderData.m_cColorPanels = new ColorPanel[1];
                        renderData.m_cColorPanels[0] = new ColorPanel(renderData, 0, renderData.nRasterLinePixelCount, false, true);//min alpha can be different.
                    }
                    else
                    {
                        // Otherwise the same fixed red, green and blue process panels as the IPP
                        // path are used.
                        renderData.m_cProcessColorPanels = new ColorPanel[3];
                        renderData.m_cProcessColorPanels[0] = new ColorPanel(renderData, Color.Red.ToInt(), renderData.nRasterLinePixelCount, false, false);
                        renderData.m_cProcessColorPanels[1] = new ColorPanel(renderData, Color.FromArgb(0, 255, 0).ToInt(), renderData.nRasterLinePixelCount, false, false);
                        renderData.m_cProcessColorPanels[2] = new ColorPanel(renderData, Color.Blue.ToInt(), renderData.nRasterLinePixelCount, false, false);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first printable entity of a group, following nested groups down through
        /// their first printable member. Later siblings are not examined, so if the first printable
        /// member is a group whose members are all unprintable, the result is null.
        /// </summary>
        private UDF.EntityBase GetFirstNonGroupEntity(GroupEntity groupEntity)
        {
            IEnumerable<UDF.EntityBase> entities = groupEntity.EntityList;
            var xEntity = entities.FirstOrDefault(e => e.CanPrint);
            if (xEntity is GroupEntity innerGroupEntity)
            {
                return GetFirstNonGroupEntity(innerGroupEntity);
            }
            return xEntity;
        }
    }
}
