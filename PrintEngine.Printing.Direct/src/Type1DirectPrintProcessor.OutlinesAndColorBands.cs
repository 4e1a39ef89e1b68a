using PrintEngine.Logging;
using System;
using System.Windows.Media.Imaging;

namespace PrintEngine.Printing.Direct
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Drawing;
    using System.IO;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Text;
    using PrintEngine.LabelPartsDB;
    using PrintEngine.PrinterServices.DirectPrint;
    using PrintEngine.UDF;
    using DateTime = System.DateTime;
    using Extensions = PrintEngine.Common.Framework.Extensions;

    public partial class Type1DirectPrintProcessor : IPrintProcessor
    {
        /// <summary>
        /// Re-encodes the GDI bitmap as BMP and decodes it with WPF so the returned frame carries
        /// the requested DPI instead of the one stored in the bitmap. On any failure it logs the
        /// error and falls back to a direct conversion that does not apply dpiX and dpiY.
        /// </summary>
        private System.Windows.Media.Imaging.BitmapFrame ConvertToBitmapFrame(System.Drawing.Bitmap bitmap, double dpiX, double dpiY)
        {
            try
            {
                using (var ms = new MemoryStream())
                {
                    bitmap.Save(ms, System.Drawing.Imaging.ImageFormat.Bmp);
                    var decoder = BitmapDecoder.Create(ms, System.Windows.Media.Imaging.BitmapCreateOptions.PreservePixelFormat, System.Windows.Media.Imaging.BitmapCacheOption.Default);
                    var bitmapFrame = decoder.Frames[0];
                    // Stride counts whole bytes per pixel, so it is exact only for formats of 8
                    // bits or more per pixel. For a 32 bpp frame 1000 pixels wide it is 4000
                    // bytes.
                    var stride = bitmapFrame.PixelWidth * (bitmapFrame.Format.BitsPerPixel / 8);
                    var pixels = new byte[bitmapFrame.PixelHeight * stride];
                    bitmapFrame.CopyPixels(pixels, stride, 0);
                    // The pixels are copied into a new bitmap because only the WriteableBitmap
                    // constructor takes the target DPI. The format and palette are kept from the
                    // decoded frame.
                    var wBitmap = new WriteableBitmap(bitmapFrame.PixelWidth, bitmapFrame.PixelHeight, dpiX, dpiY, bitmapFrame.Format, bitmapFrame.Palette);
                    wBitmap.WritePixels(new System.Windows.Int32Rect(0, 0, bitmapFrame.PixelWidth, bitmapFrame.PixelHeight), pixels, stride, 0);
                    return BitmapFrame.Create(wBitmap);
                }
            }
            catch (Exception ex)
            {
                // The error is logged and an image is still returned, so one failed conversion
                // never aborts the page.
                ProxyLogger.Instance.Error(string.Format("ConvertToBitmapFrame() failed, {0}", ex));
                return BitmapFrame.Create(Extensions.BitmapExtensions.ToBitmapSource(bitmap));
            }
        }
        #region Functions to draw the dashed outlines and/or cutout the labels from media
        /// <summary>
        /// Draws a dashed outline around every label whose highlight option is NoHilight.
        /// Coordinates are in inches, and DrawDashedLine scales them to 96 units per inch. When no
        /// render data is passed, the processor's own m_renderData is used.
        /// </summary>
        private void DrawTheDashedOutlines(DirectPrintPageData dppd, DirectRenderData renderData = null)
        {
            if (renderData == null)
            {
                renderData = m_renderData;
            }

            double x1, y1, x2, y2, pageWidth, pageHeight;
            PointF loc;
            DirectPrintPageStackData dpsd;
            int i, j;
            //update length
            double fPageMove = (renderData.nCurrentBand - 1) * renderData.fBandSize * 96;
            double xoffset, yoffset;
            if (renderData.bLandscape)
            {
                xoffset = -fPageMove;
                yoffset = 0;
            }
            else
            {
                xoffset = 0;
                yoffset = -fPageMove;
            }
            // This transform must be matched by the Pop at the end of the method. An early return
            // between the two would leave every later drawing in the context shifted.
            renderData.DrawContext.PushTransform(new System.Windows.Media.TranslateTransform(xoffset,
                                                                                            yoffset));
            for (i = 0; i < dppd.m_DirectPrintPageStackDataList.Count; i++)
            {
                dpsd = dppd.m_DirectPrintPageStackDataList[i];
                for (j = 0; j < dpsd.m_DirectPageContextList.Count; j++)
                {
                    var pc = dpsd.m_DirectPageContextList[j];

                    // Labels that are highlighted in any way, including cutouts, get no dashed
                    // outline.
                    if (dpsd.m_labelHilightOption[j] != LabelHilightOption.None)
                        continue;

                    loc = dpsd.m_PageLocation[j];
                    // The label position gets the same print and default part adjustments as the
                    // cut paths, so outlines line up with the printed content.
                    loc.X += (float)(renderData.Options.PrintAdjustmentHorizontal + renderData.Options.DefaultPrinterPartAdjustmentHorizontal);
                    loc.Y += (float)(renderData.Options.PrintAdjustmentVertical + renderData.Options.DefaultPrinterPartAdjustmentVertical);

                    // create/draw page outline
                    //so it'll be separate from label and so it will really get cut
                    var padSpace = fDashLineSpacingBetweenLabels / 2.0;
                    var leftTopX = loc.X - dpsd.m_UnprintableLeft[j] - padSpace;
                    var leftTopY = loc.Y - dpsd.m_UnprintableTop[j] - padSpace;
                    var width = dpsd.m_PageWidth[j] + dpsd.m_UnprintableLeft[j] + padSpace + dpsd.m_UnprintableLeft[j] + padSpace;
                    var height = dpsd.m_PageHeight[j] + dpsd.m_UnprintableTop[j] + padSpace + dpsd.m_UnprintableTop[j] + padSpace;

                    // x1 and y1 hold the vertical extent of the outline, and pageWidth and
                    // pageHeight hold the horizontal extent. Both are in inches, and the start
                    // values are clamped at 0 so no line begins off the page.
                    x1 = leftTopY;
                    if (x1 < 0)
                        x1 = 0;
                    y1 = leftTopY + height;

                    pageWidth = leftTopX;
                    if (pageWidth < 0)
                        pageWidth = 0;

                    pageHeight = leftTopX + width;

                    if (renderData.bLandscape)
                    {
                        // The leading edge is drawn only if it lies inside the page, or if the
                        // label has no unprintable margin on that side. This keeps an edge at 0
                        // from being drawn twice.
                        if (leftTopX > 0 || dpsd.m_UnprintableLeft[j] == 0)
                            DrawDashedLine(x1, pageWidth, y1, pageWidth, 1, renderData);
                        // The trailing edge is drawn only when it ends before the overall page
                        // extent, so no line is drawn along the page border.
                        if (pageHeight < dppd.m_OverallPageWidth)
                            DrawDashedLine(x1, pageHeight, y1, pageHeight, 1, renderData);
                        //top & bottom
                        if (leftTopY > 0 || dpsd.m_UnprintableTop[j] == 0)
                            DrawDashedLine(x1, pageWidth, x1, pageHeight, 1, renderData);
                        // The far edge is always drawn.
                        DrawDashedLine(y1, pageWidth, y1, pageHeight, 1, renderData);
                    }
                    else
                    {
                        // create/draw page outline
                        //top & bottom
                        if (leftTopY > 0 || dpsd.m_UnprintableTop[j] == 0)
                            DrawDashedLine(pageWidth, x1, pageHeight, x1, 1, renderData);
                        // The bottom edge is skipped when it reaches the overall page height.
                        if (y1 < dppd.m_OverallPageHeight)
                            DrawDashedLine(pageWidth, y1, pageHeight, y1, 1, renderData);

                        //left & right
                        if (leftTopX > 0 || dpsd.m_UnprintableLeft[j] == 0)
                            DrawDashedLine(pageWidth, x1, pageWidth, y1, 1, renderData);
                        DrawDashedLine(pageHeight, x1, pageHeight, y1, 1, renderData);
                    }
                }
            }

            // Pops the band translation pushed above.
            renderData.DrawContext.Pop();
        }

        /// <summary>
        /// Tiling variant. The outline is inset by half of fDashLineOffsetWhenTiling on every side
        /// instead of padded outward, all four edges are always drawn, and lines are 0.5 thick
        /// instead of 1.
        /// </summary>
        private void DrawTheDashedOutlinesForTiling(DirectPrintPageData dppd, DirectRenderData renderData = null)
        {
            if (renderData == null)
            {
                renderData = m_renderData;
            }

            double x1, y1, pageWidth, pageHeight;
            PointF loc;
            DirectPrintPageStackData dpsd;
            int i, j;
            //update length
            double fPageMove = (renderData.nCurrentBand - 1) * renderData.fBandSize * 96;
            double xoffset, yoffset;
            if (renderData.bLandscape)
            {
                xoffset = -fPageMove;
                yoffset = 0;
            }
            else
            {
                xoffset = 0;
                yoffset = -fPageMove;
            }
            renderData.DrawContext.PushTransform(new System.Windows.Media.TranslateTransform(xoffset,
                                                                                            yoffset));
            for (i = 0; i < dppd.m_DirectPrintPageStackDataList.Count; i++)
            {
                dpsd = dppd.m_DirectPrintPageStackDataList[i];
                for (j = 0; j < dpsd.m_DirectPageContextList.Count; j++)
                {
                    var pc = dpsd.m_DirectPageContextList[j];

                    if (dpsd.m_labelHilightOption[j] != LabelHilightOption.None)
                        continue;

                    loc = dpsd.m_PageLocation[j];
                    loc.X += (float)(renderData.Options.PrintAdjustmentHorizontal + renderData.Options.DefaultPrinterPartAdjustmentHorizontal);
                    loc.Y += (float)(renderData.Options.PrintAdjustmentVertical + renderData.Options.DefaultPrinterPartAdjustmentVertical);

                    // create/draw page outline
                    //so it'll be separate from label and so it will really get cut
                    var leftTopX = loc.X + fDashLineOffsetWhenTiling / 2.0;
                    var leftTopY = loc.Y + fDashLineOffsetWhenTiling / 2.0;
                    var width = dpsd.m_PageWidth[j] - fDashLineOffsetWhenTiling / 2.0 - fDashLineOffsetWhenTiling / 2.0;
                    var height = dpsd.m_PageHeight[j] - fDashLineOffsetWhenTiling / 2.0 - fDashLineOffsetWhenTiling / 2.0;

                    x1 = leftTopY;
                    y1 = leftTopY + height;

                    pageWidth = leftTopX;

                    pageHeight = leftTopX + width;

                    if (renderData.bLandscape)
                    {
                        // create/draw page outline
                        //top
                        DrawDashedLine(x1, pageWidth, y1, pageWidth, 0.5, renderData);
                        DrawDashedLine(x1, pageHeight, y1, pageHeight, 0.5, renderData);

                        //left & right
                        DrawDashedLine(x1, pageWidth, x1, pageHeight, 0.5, renderData);
                        DrawDashedLine(y1, pageWidth, y1, pageHeight, 0.5, renderData);
                    }
                    else
                    {
                        // create/draw page outline
                        //top
                        DrawDashedLine(pageWidth, x1, pageHeight, x1, 0.5, renderData);
                        DrawDashedLine(pageWidth, y1, pageHeight, y1, 0.5, renderData);

                        //left & right
                        DrawDashedLine(pageWidth, x1, pageWidth, y1, 0.5, renderData);
                        DrawDashedLine(pageHeight, x1, pageHeight, y1, 0.5, renderData);
                    }
                }
            }

            renderData.DrawContext.Pop();
        }

        /// <summary>
        /// Takes coordinates in inches and scales them to WPF's 96 units per inch. For example, 1.5
        /// inches becomes 144.
        /// </summary>
        private void DrawDashedLine(double x1, double y1, double x2, double y2, double lineThickness, DirectRenderData renderData)
        {
            //adjust entity coordinates to currently selected value
            var tx1 = x1 * 96;
            var ty1 = y1 * 96;
            var tx2 = x2 * 96;
            var ty2 = y2 * 96;
            System.Windows.Point px1 = new System.Windows.Point(tx1, ty1);
            System.Windows.Point px2 = new System.Windows.Point(tx2, ty2);

            var pen = new System.Windows.Media.Pen(new System.Windows.Media.SolidColorBrush(renderData.dashedLinesDwgColor), lineThickness);
            // WPF dash lengths are multiples of the pen thickness. At thickness 1 this gives 5
            // units on and 10 units off, and at 0.5 it gives 2.5 on and 5 off.
            var dashedStyle = new System.Windows.Media.DashStyle(new double[] { 5, 10 }, 0);
            pen.DashStyle = dashedStyle;

            renderData.DrawContext.DrawLine(pen, px1, px2);
        }

        /// <summary>
        /// Sends a rectangular cut path for every label marked Cutout. Unlike the outlines,
        /// positions here are absolute along the media, not relative to the current band.
        /// </summary>
        private void CutoutTheLabels(DirectPrintPageData dppd, DirectRenderData renderData)
        {
            int i;
            PointF loc;
            DirectPrintPageStackData dpsd;
            int j;
            for (i = 0; i < dppd.m_DirectPrintPageStackDataList.Count; i++)
            {
                dpsd = dppd.m_DirectPrintPageStackDataList[i];
                for (j = 0; j < dpsd.m_DirectPageContextList.Count; j++)
                {
                    var pc = dpsd.m_DirectPageContextList[j];

                    if (dpsd.m_labelHilightOption[j] != LabelHilightOption.Cutout)
                        continue;

                    loc = dpsd.m_PageLocation[j];
                    loc.X += (float)(renderData.Options.PrintAdjustmentHorizontal + renderData.Options.DefaultPrinterPartAdjustmentHorizontal);
                    loc.Y += (float)(renderData.Options.PrintAdjustmentVertical + renderData.Options.DefaultPrinterPartAdjustmentVertical);

                    // The cumulative length already cut is added to Y, which places the cut at the
                    // label's position along the whole media run.
                    loc.Y += (float)renderData.fCumulativeCutPageLen;

                    var left = loc.X - dpsd.m_UnprintableLeft[j];
                    var top = loc.Y - dpsd.m_UnprintableTop[j];
                    var width = dpsd.m_PageWidth[j] + dpsd.m_UnprintableLeft[j] + dpsd.m_UnprintableLeft[j];
                    var height = dpsd.m_PageHeight[j] + dpsd.m_UnprintableTop[j] + dpsd.m_UnprintableTop[j];

                    // In landscape the X and Y axes are swapped before the rectangle is built.
                    if (renderData.bLandscape)
                    {
                        DrawCutoutRect(top, left, height, width);
                    }
                    else
                    {
                        DrawCutoutRect(left, top, width, height);
                    }
                }
            }
        }

        /// <summary>
        /// Tiling variant of the cutout. It uses the same inset rectangle as the tiling outlines,
        /// so cuts follow the dashed lines.
        /// </summary>
        private void CutoutTheLabelsForTiling(DirectPrintPageData dppd, DirectRenderData renderData)
        {
            int i;
            PointF loc;
            DirectPrintPageStackData dpsd;
            int j;
            for (i = 0; i < dppd.m_DirectPrintPageStackDataList.Count; i++)
            {
                dpsd = dppd.m_DirectPrintPageStackDataList[i];
                for (j = 0; j < dpsd.m_DirectPageContextList.Count; j++)
                {
                    var pc = dpsd.m_DirectPageContextList[j];

                    if (dpsd.m_labelHilightOption[j] != LabelHilightOption.Cutout)
                        continue;

                    loc = dpsd.m_PageLocation[j];
                    loc.X += (float)(renderData.Options.PrintAdjustmentHorizontal + renderData.Options.DefaultPrinterPartAdjustmentHorizontal);
                    loc.Y += (float)(renderData.Options.PrintAdjustmentVertical + renderData.Options.DefaultPrinterPartAdjustmentVertical);

                    loc.Y += (float)renderData.fCumulativeCutPageLen;

                    var left = loc.X + fDashLineOffsetWhenTiling / 2.0;
                    var top = loc.Y + fDashLineOffsetWhenTiling / 2.0;
                    var width = dpsd.m_PageWidth[j] - fDashLineOffsetWhenTiling / 2.0 - fDashLineOffsetWhenTiling / 2.0;
                    var height = dpsd.m_PageHeight[j] - fDashLineOffsetWhenTiling / 2.0 - fDashLineOffsetWhenTiling / 2.0;

                    if (renderData.bLandscape)
                    {
                        DrawCutoutRect(top, left, height, width);
                    }
                    else
                    {
                        DrawCutoutRect(left, top, width, height);
                    }
                }
            }
        }

        /// <summary>
        /// Scales inches to device units with xUPI and yUPI. It then adjusts the corners and
        /// finalizes them into the integer points of a closed four-point cut path. It always uses
        /// m_renderData, not the render data passed to its callers.
        /// </summary>
        private void DrawCutoutRect(double x1, double y1, double inWidth, double inHeight)
        {
            double tx1 = x1 * m_renderData.xUPI;
            double ty1 = y1 * m_renderData.yUPI;
            double tWidth = inWidth * m_renderData.xUPI;
            double tHeight = inHeight * m_renderData.yUPI;

            System.Windows.Point[] points = new System.Windows.Point[4];
            points[0].X = tx1;
            points[0].Y = ty1;
            // The -1 makes the corners inclusive pixel positions. For example, x 10 with width 100
            // gives corners at 10 and 109.
            points[1].X = tx1 + tWidth - 1;
            points[1].Y = ty1;
            points[2].X = tx1 + tWidth - 1;
            points[2].Y = ty1 + tHeight - 1;
            points[3].X = tx1;
            points[3].Y = ty1 + tHeight - 1;

            DirectPrintUtilityFunctions.AdjustEntityPoints(points, 4, m_renderData);

            System.Drawing.Point[] path = new System.Drawing.Point[4];
            DirectPrintUtilityFunctions.FinalizeCutPoints(points, 4, path);
            // The path is passed with a point count of 4 and true as the last argument.
            m_renderData.CdplGenerator.CutPath(m_renderData, path, 4, true);
        }
        #endregion

        /// <summary>
        /// Sets up how each raster line is read from the band bitmap for one of four start
        /// locations, 0 to 3. Any value other than 0, 1 or 2 takes the last branch. In landscape a
        /// raster line is one pixel column, read one column per step. In portrait a raster line is
        /// one pixel row.
        /// </summary>
        private void SetPrintProcessControlVars(PrintProcessControlVars ppcv, int nLineCount, DirectRenderData renderData)
        {
            if (renderData.bLandscape == true)
            {
                ppcv.copyPixel_srcRect.Y = 0;
                ppcv.copyPixel_srcRect.Width = 1;
                ppcv.copyPixel_srcRect.Height = renderData.nRasterLinePixelCount;
                ppcv.copyPixel_yInc = 0;
                // The source rectangle is one pixel wide, so each row of the copy holds exactly
                // one Int32 pixel.
                ppcv.copyPixel_stride = sizeof(Int32);
                ppcv.xNextPixelInc = 0;
                ppcv.yNextLineInc = 0;

                if (renderData.nPageProcessingStartLoc == 0)
                {
                    ppcv.copyPixel_srcRect.X = 0;
                    ppcv.copyPixel_xInc = 1;
                    // Start location 0 in landscape reads each column from its last pixel towards
                    // its first.
                    ppcv.nSrcIndexStart = renderData.nRasterLinePixelCount - 1;
                    ppcv.nSrcIndexAdvance = -1;
                    ppcv.xStartLoc = 0;
                    ppcv.yStartLoc = renderData.nRasterLinePixelCount - 1;
                    ppcv.yNextPixelInc = -1;
                    ppcv.xNextLineInc = 1;
                }
                else if (renderData.nPageProcessingStartLoc == 1)
                {
                    ppcv.copyPixel_srcRect.X = 0;
                    ppcv.copyPixel_xInc = 1;
                    ppcv.nSrcIndexStart = 0;
                    ppcv.nSrcIndexAdvance = 1;
                    ppcv.xStartLoc = 0;
                    ppcv.yStartLoc = 0;
                    ppcv.yNextPixelInc = 1;
                    ppcv.xNextLineInc = 1;
                }
                else if (renderData.nPageProcessingStartLoc == 2)
                {
                    // Start locations 2 and 3 begin at the last line of the band and step
                    // backwards. This is why nLineCount must match the band's real line count.
                    ppcv.copyPixel_srcRect.X = nLineCount - 1;
                    ppcv.copyPixel_xInc = -1;
                    ppcv.nSrcIndexStart = 0;
                    ppcv.nSrcIndexAdvance = 1;
                    ppcv.xStartLoc = nLineCount - 1;
                    ppcv.yStartLoc = 0;
                    ppcv.yNextPixelInc = 1;
                    ppcv.xNextLineInc = -1;
                }
                else
                {
                    ppcv.copyPixel_srcRect.X = nLineCount - 1;
                    ppcv.copyPixel_xInc = -1;
                    ppcv.nSrcIndexStart = renderData.nRasterLinePixelCount - 1;
                    ppcv.nSrcIndexAdvance = -1;
                    ppcv.xStartLoc = nLineCount - 1;
                    ppcv.yStartLoc = renderData.nRasterLinePixelCount - 1;
                    ppcv.yNextPixelInc = -1;
                    ppcv.xNextLineInc = -1;
                }
            }
            else
            {
                ppcv.copyPixel_srcRect.X = 0;
                ppcv.copyPixel_srcRect.Width = renderData.nRasterLinePixelCount;
                ppcv.copyPixel_srcRect.Height = 1;
                ppcv.copyPixel_xInc = 0;
                // In portrait a full row is copied, so the stride is one raster line in bytes.
                ppcv.copyPixel_stride = renderData.nRasterLineByteCount;
                ppcv.yNextPixelInc = 0;
                ppcv.xNextLineInc = 0;

                if (renderData.nPageProcessingStartLoc == 0)
                {
                    ppcv.copyPixel_srcRect.Y = 0;
                    ppcv.copyPixel_yInc = 1;
                    ppcv.nSrcIndexStart = 0;
                    ppcv.nSrcIndexAdvance = 1;
                    ppcv.xStartLoc = 0;
                    ppcv.yStartLoc = 0;
                    ppcv.xNextPixelInc = 1;
                    ppcv.yNextLineInc = 1;
                }
                else if (renderData.nPageProcessingStartLoc == 1)
                {
                    ppcv.copyPixel_srcRect.Y = 0;
                    ppcv.copyPixel_yInc = 1;
                    ppcv.nSrcIndexStart = renderData.nRasterLinePixelCount - 1;
                    ppcv.nSrcIndexAdvance = -1;
                    ppcv.xStartLoc = renderData.nRasterLinePixelCount - 1;
                    ppcv.yStartLoc = 0;
                    ppcv.xNextPixelInc = -1;
                    ppcv.yNextLineInc = 1;
                }
                else if (renderData.nPageProcessingStartLoc == 2)
                {
                    ppcv.copyPixel_srcRect.Y = nLineCount - 1;
                    ppcv.copyPixel_yInc = -1;
                    ppcv.nSrcIndexStart = renderData.nRasterLinePixelCount - 1;
                    ppcv.nSrcIndexAdvance = -1;
                    ppcv.xStartLoc = renderData.nRasterLinePixelCount - 1;
                    ppcv.yStartLoc = nLineCount - 1;
                    ppcv.xNextPixelInc = -1;
                    ppcv.yNextLineInc = -1;
                }
                else
                {
                    ppcv.copyPixel_srcRect.Y = nLineCount - 1;
                    ppcv.copyPixel_yInc = -1;
                    ppcv.nSrcIndexStart = 0;
                    ppcv.nSrcIndexAdvance = 1;
                    ppcv.xStartLoc = 0;
                    ppcv.yStartLoc = nLineCount - 1;
                    ppcv.xNextPixelInc = 1;
                    ppcv.yNextLineInc = -1;
                }
            }
        }

        /// <summary>
        /// Packs one band into the single monochrome panel, 8 pixels per byte with the first pixel
        /// in the most significant bit. A pixel is set when it differs from the region background.
        /// Reverse print inverts the test, so only background pixels are set.
        /// </summary>
        private void ProcessColorBandToMonoPanel(PrintProcessControlVars ppcv, int nLineCount, DirectRenderData renderData)
        {
            int i;

            ColorPanel cP = renderData.m_cColorPanels[0];
            int[] rowOfPixels = new int[renderData.nRasterLinePixelCount];
            System.Drawing.Color backColor = m_region.BackColor.ToGdiColor();
            int backColorArgb = backColor.ToArgb();
            for (int j = 0; j < nLineCount; j++)
            {
                int column = 0;
                byte pixelMask = 0x80;
                // The source index restarts on every line and walks forward or backward according
                // to nSrcIndexAdvance.
                i = ppcv.nSrcIndexStart;
                // The Direct2D path copies without a stride argument. Only the WPF render target
                // uses copyPixel_stride.
                if (renderData.IsDirect2dBeingUsed)
                {
                    renderData.direct2dRenderContext.CopyPixels(ppcv.copyPixel_srcRect, rowOfPixels);
                }
                else
                {
                    renderData.rtb_PrintBand.CopyPixels(ppcv.copyPixel_srcRect, rowOfPixels, ppcv.copyPixel_stride, 0);
                }
                for (int k = 0; k < renderData.nRasterLinePixelCount; k++)
                {
                    if (renderData.bReversePrint)
                    {
                        if (rowOfPixels[i] == backColorArgb)
                            cP.SetPixel(column, pixelMask);
                    }
                    else
                    {
                        if (rowOfPixels[i] != backColorArgb)
                            cP.SetPixel(column, pixelMask);
                    }
                    // After 8 pixels the mask wraps back to the top bit, and the output moves to
                    // the next byte.
                    if ((pixelMask >>= 1) == 0)
                    {
                        pixelMask = 0x80;
                        column++;
                    }
                    i += ppcv.nSrcIndexAdvance;
                }
                cP.NextLine(renderData, renderData.nRasterLinePixelCount, 1);
                // Moves the source rectangle one line forward or backward. Only one of the X or Y
                // increments is non-zero for a given orientation.
                ppcv.copyPixel_srcRect.X += ppcv.copyPixel_xInc;
                ppcv.copyPixel_srcRect.Y += ppcv.copyPixel_yInc;
            }
        }

        /// <summary>
        /// Like ProcessColorBandToMonoPanel, but only pure black counts as ink, whatever the
        /// background is. It always reads from the WPF render target, never from Direct2D.
        /// </summary>
        private void ProcessColorBandToMonoPanel_ExtractOnlyBlack(PrintProcessControlVars ppcv, int nLineCount, DirectRenderData renderData)
        {
            int i;
            byte pixelMask;
            int column;

            ColorPanel cP = renderData.m_cColorPanels[0];
            int[] rowOfPixels = new int[renderData.nRasterLinePixelCount];
            System.Drawing.Color backColor = m_region.BackColor.ToGdiColor();
            int backColorArgb = backColor.ToArgb();
            for (int j = 0; j < nLineCount; j++)
            {
                column = 0;
                pixelMask = 0x80;
                i = ppcv.nSrcIndexStart;
                renderData.rtb_PrintBand.CopyPixels(ppcv.copyPixel_srcRect, rowOfPixels, ppcv.copyPixel_stride, 0);
                for (int k = 0; k < renderData.nRasterLinePixelCount; k++)
                {
                    // The alpha byte is masked off, so a black pixel matches at any opacity.
                    int RGBRow = (rowOfPixels[i] & 0x00ffffff);
                    if (renderData.bReversePrint)
                    {
                        if (RGBRow != 0x00000000)
                            cP.SetPixel(column, pixelMask);
                    }
                    else
                    {
                        //add only black pixels
                        if (RGBRow == 0x00000000)
                            cP.SetPixel(column, pixelMask);
                    }
                    if ((pixelMask >>= 1) == 0)
                    {
                        pixelMask = 0x80;
                        column++;
                    }
                    i += ppcv.nSrcIndexAdvance;
                }
                cP.NextLine(renderData, renderData.nRasterLinePixelCount, 1);
                ppcv.copyPixel_srcRect.X += ppcv.copyPixel_xInc;
                ppcv.copyPixel_srcRect.Y += ppcv.copyPixel_yInc;
            }
        }

        /// <summary>
        /// Writes the 4-bit panel index map as text, one character per pixel. A dash marks index
        /// 15, which is undefined or background. A plus marks panel 0, and an X marks any other
        /// panel.
        /// </summary>
        private void WriteOutBitmapAsAscii(byte[] bitmap, int w, int h, bool rotate, string path)
        {
            StringBuilder sb = new StringBuilder();

            int outer = rotate ? w : h;
            int inner = rotate ? h : w;

            for (int i = 0; i < outer; i++)
            {
                for (int j = 0; j < inner; j++)
                {
                    int index;
                    if (rotate)
                    {
                        // With rotate set, the map is walked column by column from the last row
                        // upwards, so the text shows the map turned a quarter turn.
                        index = ((inner - j - 1) * outer) + i;
                    }
                    else
                    {
                        index = i * inner + j;
                    }
                    byte spotIndex = GetSelectedSpotColorPanelIndex(bitmap, index);
                    if (spotIndex == 15)
                    {
                        sb.Append("-");
                    }
                    else if (spotIndex == 0)
                    {
                        sb.Append("+");
                    }
                    else
                    {
                        sb.Append("X");
                    }
                }
                sb.AppendLine();
            }

            System.IO.File.WriteAllText(path, sb.ToString());
        }

        /// <summary>
        /// Builds a 4-bit panel index per pixel for the band, then renders each active spot colour
        /// panel from that map. The buffers and the offset are passed by ref so the caller keeps
        /// them between calls.
        /// </summary>
        private void ProcessColorBandToMultiPanels(PrintProcessControlVars ppcv, int nLineCount, ref byte[] selectedSpotColorPanelIndex, ref byte[] activeSpotColors, ref int selectedSpotColorPanelIndexOffset, DirectRenderData renderData)
        {
            System.Drawing.Color backColor = m_region.BackColor.ToGdiColor();
            int backColorArgb = backColor.ToArgb();

            int[] rowOfPixels = new int[renderData.nRasterLinePixelCount];

            int w = renderData.nRasterLinePixelCount;
            int h = renderData.nRasterLineCount;

            if (selectedSpotColorPanelIndex == null)
            {
                selectedSpotColorPanelIndexOffset = 0;
                // Two pixels share one byte, rounded up. For example, w 5 and h 3 gives 15 pixels
                // in 8 bytes. The 16 activity flags cover every value a 4-bit index can hold.
                selectedSpotColorPanelIndex = new byte[(w * h + 1) / 2];
                activeSpotColors = new byte[16];
            }

            for (int j = 0; j < nLineCount; j++)
            {
                renderData.rtb_PrintBand.CopyPixels(ppcv.copyPixel_srcRect, rowOfPixels, ppcv.copyPixel_stride, 0);

                MapDrawingColorsToSpotColors(renderData, rowOfPixels, selectedSpotColorPanelIndex, w, selectedSpotColorPanelIndexOffset, backColorArgb, activeSpotColors);

                // The write offset advances one raster line per source line. The map holds w times
                // h entries, so the lines written into it must not exceed nRasterLineCount in
                // total.
                selectedSpotColorPanelIndexOffset += renderData.nRasterLinePixelCount;

                ppcv.copyPixel_srcRect.X += ppcv.copyPixel_xInc;
                ppcv.copyPixel_srcRect.Y += ppcv.copyPixel_yInc;
            }

            // Kludge for copy overlap rendering
            // Send an overprint spot color in a previous band
            // Because we do not know where the next band will be we cannot know for sure if
            // the pixel at (w - 1, h - 1) will have an overlapping appearance or not.

            // if pixel at (w - 1, h - 1) somehow managed to get 
            // an overprint color then increase the rowCount by one
            // so that the overprint pixels at the border 
            // will be updated.

            // Should we do this only for the last band?  We cannot predict what the last
            // band will be.  For instance if the last band ends up being only a single row
            // the pixel in the spot color bitmap at location (w - 1, h - 1) may still get
            // modified but we have not changed the point where the row changes in one but
            // not both bands due to "optimizing" knowledge of where the last band ends.
            if (renderData.nCurrentBand + 1 != renderData.nNumberOfBands)
            {
                // Only the first overprint panel in the list gets overlap handling.
                var itemOfBadness = renderData.m_cColorPanels.FirstOrDefault(item => item.IsOverPrint());
                if (itemOfBadness != null)
                {
                    int itemOfBadnessIndex = Array.IndexOf(renderData.m_cColorPanels, itemOfBadness);
                    // activeSpotColors is indexed by position in m_cColorPanels, so that position
                    // is looked up.
                    if (activeSpotColors[itemOfBadnessIndex] == 1)
                    {
                        // If itemOfBadness has no intersection with other spot colors we can just
                        // use the existing code to add the displayed pixels to the panel.

                        // If itemOfBadness has overlaps it means that it can be a superset of
                        //  1) other spot colors
                        //  or
                        //  2) monochrome drawing color panels.

                        // If it is a superset of other spot colors then handling case 1 below takes care of the underlying spot color.

                        // The spot color may include part of this band and spill over to the next band.
                        // If we find overprint color the last row of the spot color may have changed in the next band.
                        // If that case is true we have to redo outlining this spot color for the current band.
                        // Resetting the remaining items of badness first would be the correct way to handle it but
                        // if remaining spot colors also need updating then it must have overlap with itemOfBadness and
                        // as case 1) above we can just re-draw the spot color in the current band along with the overlaps.

                        RenderSpotColorToPanel(renderData, selectedSpotColorPanelIndex, w, h, ppcv.nSrcIndexStart, ppcv.nSrcIndexAdvance, itemOfBadness, itemOfBadnessIndex);

                        // If it is a superset of monochrome drawing color panels then we do not know at the time that
                        // any given band is being rendered that the next band will also intersect with the
                        // panel overlap.  Therefore we always give the current band the same number of extra lines that we
                        // expect the next band will have.  Resetting the remaining items of badness is not a possibility because
                        // there are a variable number of monochrome panels.
                        AddSpotColorOverlapsToBitmap(selectedSpotColorPanelIndex, w, h, true /*addSpotColorOverlapsToColumns*/, (byte)itemOfBadnessIndex);
                        // Overlaps are added down columns first and then along rows. The row pass
                        // sees the pixels the column pass has already changed.
                        AddSpotColorOverlapsToBitmap(selectedSpotColorPanelIndex, w, h, false /*addSpotColorOverlapsToColumns*/, (byte)itemOfBadnessIndex);
                    }
                }

                for (int k = 0; k < activeSpotColors.Length; ++k)
                {
                    if (activeSpotColors[k] != 0)
                    {
                        ColorPanel colorPanel = renderData.m_cColorPanels[k];

                        // The overprint panel was already rendered above and is skipped so it is
                        // not sent twice.
                        if (itemOfBadness == colorPanel)
                            continue;

                        // add the spot color to the panel
                        RenderSpotColorToPanel(renderData, selectedSpotColorPanelIndex, w, h, ppcv.nSrcIndexStart, ppcv.nSrcIndexAdvance, colorPanel, k);
                    }
                }
            }
        }

        /// <summary>
        /// Entries are 4-bit nibbles. An even index uses the low nibble and an odd index uses the
        /// high nibble, so index 5 is the high nibble of byte 2. The other nibble in the byte is
        /// preserved.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        static private void SetSelectedSpotColorPanelIndex(byte[] selectedSpotColorPanelIndex, int index, byte value)
        {
            int selector = index / 2;

            //save previous
            byte previousColor = selectedSpotColorPanelIndex[selector];

            if ((index & 0x01) == 0)
            {
                previousColor = (byte)((previousColor & 0xF0) | (value & 0x0F));
            }
            else
            {
                previousColor = (byte)((previousColor & 0x0F) | ((value & 0x0F) << 4));
            }

            selectedSpotColorPanelIndex[selector] = previousColor;
        }

        /// <summary>
        /// Reads the nibble stored by SetSelectedSpotColorPanelIndex for the same index.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        static private byte GetSelectedSpotColorPanelIndex(byte[] selectedSpotColorPanelIndex, int index)
        {
            int selector = index / 2;

            byte previousColor = selectedSpotColorPanelIndex[selector];

            if ((index & 0x01) == 0)
            {
                return (byte)(previousColor & 0x0F);
            }

            return (byte)((previousColor & 0xF0) >> 4);
        }

        /// <summary>
        /// Writes one raster line of panel indices starting at spotColorBitmapOffset. Background
        /// pixels become 15. A pixel that matches no panel leaves its nibble unchanged, so it keeps
        /// whatever was already stored there.
        /// </summary>
        private void MapDrawingColorsToSpotColors(DirectRenderData renderData, int[] rowOfPixels, byte[] selectedSpotColorPanelIndex, int w, int spotColorBitmapOffset, int backColor, byte[] activeSpotColors)
        {
            const byte undefinedColorPanelIndex = 15;

            // This function modifies spotColorBitmap and it can be expensive

            // Initializing the bitmap to all zeros will create issues later on
            // because we will be checking for presence of the color by checking if a
            // pixel in index has a value.

            // There should be a special check for overlay because the colors that
            // overlay are presumably in the lower index area of the spotColorBitmap
            // which could be overwritten with overprints set to legitimate spot color
            // indexes the next time we process a band.

            // If the spot color list has undefined spot colors in it then
            //     rowOfPixels will have pixels with that color in them and
            //     must match a drawing color expected by one of the cuts.

            bool previousCutWasOverlap = false;
            int previousSpotColor = -1;
            byte previousColorPanelIndex = undefinedColorPanelIndex;

            for (int j = 0; j < w; ++j)
            {
                int pixelValue = rowOfPixels[j];

                if (pixelValue == backColor)
                {
                    SetSelectedSpotColorPanelIndex(selectedSpotColorPanelIndex, spotColorBitmapOffset + j, undefinedColorPanelIndex);
                }
                // Performance optimization - inexact color equality test
                else if (previousCutWasOverlap && previousSpotColor == pixelValue)
                {
                    SetSelectedSpotColorPanelIndex(selectedSpotColorPanelIndex, spotColorBitmapOffset + j, previousColorPanelIndex);
                }
                else
                {
                    int indexInSpotColorPanels;

                    // The active Drawing Colors are added as Spot Colors to the Spot Color list.
                    // We should only fail to find a match because the Spot Color is not a real Drawing color.
                    if (GetColorPanelForDrawingColor(renderData, pixelValue, backColor, out indexInSpotColorPanels) != null)
                    {
                        // The index must fit in 4 bits and be below 15 to survive the nibble store
                        // and to stay distinct from undefined.
                        SetSelectedSpotColorPanelIndex(selectedSpotColorPanelIndex, spotColorBitmapOffset + j, (byte)indexInSpotColorPanels);

                        // Flag this spot color as active
                        activeSpotColors[(sbyte)indexInSpotColorPanels] = 1;

                        previousCutWasOverlap = true;
                        previousSpotColor = pixelValue;
                        previousColorPanelIndex = (byte)indexInSpotColorPanels;
                    }
                }
            }
        }

        /// <summary>
        /// Sends h lines of colorPanel, setting a bit wherever the map holds colorPanelIndex. Bits
        /// are packed 8 per byte from the most significant bit. The method always returns null.
        /// </summary>
        private static string RenderSpotColorToPanel
        (
            DirectRenderData renderData,
            byte[] selectedSpotColorPanelIndex,
            int w,
            int h,
            int _columnStart,
            int _columnAdvance,
            ColorPanel colorPanel,
            int colorPanelIndex
        )
        {
            // if the sub-panel of one of the colors is printing
            // then print that color to the whole panel
            for (int i = 0; i < h; ++i)
            {
                int column = 0;
                byte pixelMask = 0x80;
                // The starting column is reset for each line, and the walk direction follows the
                // band orientation, so panels reversed by start location are read in reverse.
                int columnStart = _columnStart;

                for (int j = 0; j < w; ++j)
                {
                    int index = i * w + columnStart;
                    byte value = GetSelectedSpotColorPanelIndex(selectedSpotColorPanelIndex, index);

                    if (colorPanelIndex == value)
                    {
                        colorPanel.SetPixel(column, pixelMask);
                    }

                    if ((pixelMask >>= 1) == 0)
                    {
                        pixelMask = 0x80;
                        ++column;
                    }
                    columnStart += _columnAdvance;
                }
                // send those pixels
                colorPanel.NextLine(renderData, w, 1);
            }
            return null;
        }

        /// <summary>
        /// Scans each column, or each row, for boundaries between overprint and non-overprint runs.
        /// At each boundary it writes up to 3 pixels of the neighbouring colour into the map so the
        /// overlap prints in both panels.
        /// </summary>
        private void AddSpotColorOverlapsToBitmap
        (
            byte[] selectedColorPanelIndex,
            int w, int h,
            bool addSpotColorOverlapsToColumns,
            byte overprintColorPanelIndex
        )
        {
            const byte undefinedColorPanelIndex = 15;

            const byte undefinedSpotColor = 0;
            const int undefinedRegionIndex0 = undefinedColorPanelIndex;
            const int undefinedRegionIndex1 = -1;

            // create a set of Region records that define
            // a list of spot colors that overlap other spot colors.

            // create the list for the region of the spot color panels that
            // includes undefined colors.

            // save a copy of the list for the region of the spot colors only

            List<SpotColorRegion> regions = new List<SpotColorRegion>();
            // This placeholder is replaced at the first pixel of every line.
            var newRegion0 = new SpotColorRegion(undefinedRegionIndex0, undefinedRegionIndex1, undefinedColorPanelIndex, undefinedRegionIndex1, false, false);

            // for each line of the overprint color in x or y
            //      if a color panel is set in a pixel and the previous pixel is not the same color
            //          find how many of the same color are set starting 
            //          add the number of pixels of the spot color to the list
            //          paint these locations with the overprint color
            //      else if the previous pixel is the same color
            //          add one to the spot color

            // begin looking for overlapped (matching) colors
            byte previousSpotColor = undefinedSpotColor;

            int outerLoopCount = addSpotColorOverlapsToColumns ? w : h;
            int innerLoopCount = addSpotColorOverlapsToColumns ? h : w;

            for (int outerLoop = 0; outerLoop < outerLoopCount; ++outerLoop)
            {
                for (int innerLoopIndex = 0; innerLoopIndex < innerLoopCount; ++innerLoopIndex)
                {
                    // select the proper offset
                    int index;
                    if (addSpotColorOverlapsToColumns)
                    {
                        index = (w * innerLoopIndex + outerLoop);
                    }
                    else
                    {
                        index = (w * outerLoop + innerLoopIndex);
                    }

                    // if a panel was active then we have to record it           
                    byte currentSpotColor = GetSelectedSpotColorPanelIndex(selectedColorPanelIndex, index);

                    // Every line starts a new region at its first pixel.
                    if (innerLoopIndex == 0)
                    {
                        // make a new region
                        bool isOverprint = (currentSpotColor == overprintColorPanelIndex);
                        newRegion0 = new SpotColorRegion(currentSpotColor, innerLoopIndex, undefinedRegionIndex0, undefinedRegionIndex1, addSpotColorOverlapsToColumns, isOverprint);
                        regions.Add(newRegion0);
                        previousSpotColor = currentSpotColor;
                    }
                    else
                    {
                        // do not include undefined cut drawing colors (optimization) or overprint colors
                        // the undefined color panel index can only be created by filling in the leading pixels of the dashed line 
                        // drawn to cross the area between two bands.  This should not be allowed to extend the length of
                        // the previous spot color because in rare cases it could merge unrelated spot colors which is a performance pentaly in isolated cases.
                        bool isOverprint = (currentSpotColor == overprintColorPanelIndex);
                        // Runs are split only where overprint turns on or off. A non-overprint run
                        // may span several colours, with Color0 as its first colour and Color1 as
                        // its last.
                        if (newRegion0.IsOverprintPanel == isOverprint)
                        {
                            previousSpotColor = currentSpotColor;
                            continue;
                        }
                        else
                        {
                            // activity changed at index - 1
                            newRegion0.Index1 = innerLoopIndex - 1;
                            newRegion0.Color1 = previousSpotColor;
                            regions[regions.Count - 1] = newRegion0;
                            newRegion0 = new SpotColorRegion(currentSpotColor, innerLoopIndex, undefinedRegionIndex0, undefinedRegionIndex1, addSpotColorOverlapsToColumns, isOverprint);
                            regions.Add(newRegion0);
                        }

                        previousSpotColor = currentSpotColor;
                    }
                }
                // A line with a single run has no boundary to process.
                if (regions.Count < 2)
                {
                    regions.Clear();
                    continue;
                }
                // The final run is closed at the last pixel of the line.
                if (undefinedRegionIndex1 == newRegion0.Index1)
                {
                    newRegion0.Index1 = innerLoopCount - 1;
                    newRegion0.Color1 = previousSpotColor;
                    regions[regions.Count - 1] = newRegion0;
                }
                // Process
                for (int searchCandidateIndex = 1; searchCandidateIndex < regions.Count; ++searchCandidateIndex)
                {
                    newRegion0 = regions[searchCandidateIndex];
                    SpotColorRegion previousRegion0 = regions[searchCandidateIndex - 1];

                    // When an overprint run follows another run, its first pixels take the last
                    // colour of the run before it.
                    if (newRegion0.IsOverprintPanel)
                    {
                        int row0 = newRegion0.Index0;

                        // update the drawing panel
                        int rowOfColors0 = addSpotColorOverlapsToColumns ? row0 : outerLoop;
                        int columnOfColors = addSpotColorOverlapsToColumns ? outerLoop : row0;
                        int rowcountOfColors = addSpotColorOverlapsToColumns ? 1 : 3;
                        int colcountOfColors = addSpotColorOverlapsToColumns ? 3 : 1;

                        // Runs shorter than 6 pixels get half their length instead of 3. A run of
                        // 4 gets 2 pixels and a run of 1 gets none.
                        if (newRegion0.Count < 6)
                        {
                            if (addSpotColorOverlapsToColumns)
                            {
                                colcountOfColors = newRegion0.Count / 2;
                            }
                            else
                            {
                                rowcountOfColors = newRegion0.Count / 2;
                            }
                        }

                        UpdateSelectedSpotColorPanel(selectedColorPanelIndex, rowOfColors0, columnOfColors, colcountOfColors, rowcountOfColors, w, h, previousRegion0.Color1, undefinedColorPanelIndex);
                    }
                    else
                    {
                        // When a non-overprint run follows an overprint run, the last 3 pixels of
                        // that overprint run, ending at its Index1, take the first colour of the
                        // following run.
                        int index1 = previousRegion0.Index1;

                        int rowOfColors0 = addSpotColorOverlapsToColumns ? index1 - Math.Min(3, previousRegion0.Count / 2) + 1 : outerLoop;
                        int columnOfColors = addSpotColorOverlapsToColumns ? outerLoop : index1 - Math.Min(3, previousRegion0.Count / 2) + 1;
                        int rowcountOfColors = addSpotColorOverlapsToColumns ? 3 : 1;
                        int colcountOfColors = addSpotColorOverlapsToColumns ? 1 : 3;

                        if (previousRegion0.Count < 6)
                        {
                            if (addSpotColorOverlapsToColumns)
                            {
                                rowcountOfColors = previousRegion0.Count / 2;
                            }
                            else
                            {
                                colcountOfColors = previousRegion0.Count / 2;
                            }
                        }

                        UpdateSelectedSpotColorPanel(selectedColorPanelIndex, rowOfColors0, columnOfColors, rowcountOfColors, colcountOfColors, w, h, newRegion0.Color0, undefinedColorPanelIndex);
                    }
                }
                regions.Clear();
            }
        }

        private void UpdateSelectedSpotColorPanel(byte[] selectedColorPanelIndex, int row0, int col0, int rowcount, int colcount, int w, int h, byte colorPanelIndex, byte backColor)
        {
            // Undefined index 15 is never written, so background never overwrites a colour.
            if (colorPanelIndex == backColor)
                return;

            for (int i = 0; i < rowcount; ++i)
            {
                // The map is row-major with w entries per row.
                int start = ((row0 + i) * w + col0);

                for (int j = 0; j < colcount; ++j)
                {
                    SetSelectedSpotColorPanelIndex(selectedColorPanelIndex, start + j, colorPanelIndex);
                }
            }
        }
    }
}
