/*
 * Holds the state the direct renderers share during a print job. This covers flags derived from
 * the options, page size and scale factors, and the group rotation set by container renderers. It
 * also covers band layout, output targets, and the print and cut language generators. Setting
 * Options copies several flags from it, so those flags are overwritten if they were set before
 * Options. The current band can be exported as a BMP file or as an array of 32-bit ARGB pixels.
 * Clone builds a copy that shares or duplicates the band bitmap and generators on request.
 */
namespace PrintEngine.Printing.Direct
{
    using System;
using System.Collections.Generic;
using System.Windows.Media.Imaging;
    using System.Drawing;
    using System.IO;
    using System.Windows.Media;
    using InkjetIpp;
    using PrintEngine.Renderers;
    using PrintEngine.Renderers.Direct2d;
    using FullColorBlackTextDwgMode = PrintEngine.Common.FullColorBlackTextDwgMode;
    using PrintEngine.Common;
    using PrintEngine.Common.Framework.Renderers;

    public class DirectRenderData : ICloneable
    {
        #region Public properties
        /// <summary>
        /// Assigning Options resets bMirrorPrint, bRotate180, bTiling, bSupplySaver and
        /// bTwoSidedPrintJob from it; a null value throws NullReferenceException inside the setter.
        /// </summary>
        public PrintOptions Options
        {
            get
            {
                return this._options;
            }
            set
            {
                this._options = value;
                this.InitializeRenderDataFromOptions();
            }
        }
        /// <summary>
        /// Added unscaled to every scaled entity position by the rectangle renderer and to the zone
        /// container's rotation anchor.
        /// </summary>
        public PointF Location { get; set; }

        public double fPageWidth { get; set; }

        public double fPageHeight { get; set; }

        /// <summary>
        /// Set together with groupEntityRotationAngle by DirectZoneContainerEntityRenderer to the
        /// rotated container's centre and reset to (0, 0) after its members; the rectangle renderer
        /// turns its corners about it whenever the angle is non-zero.
        /// </summary>
        public System.Windows.Point groupEntityRotationAnchor { get; set; }

        public double groupEntityRotationAngle { get; set; }        

        public Graphics Graphics { get; set; }        

        public SyranexDrawingContext DrawContext { get; set; }

        public Stream PrintJobOutputStream { get; set; }

        public float HardMarginX { get; set; }

        public float HardMarginY { get; set; }

        public bool bCutting { get; set; }
        
        public double fMinPageLength { get; set; }

        /// <summary>
        /// When set, AdjustEntityPoints swaps the axes of the cut points and the band exports swap
        /// the bitmap's width and height.
        /// </summary>
        public bool bLandscape;

        /// <summary>
        /// Multiplies entity sizes, positions and the page size in the renderers; yUPI also turns
        /// band sizes into pixel rows.
        /// </summary>
        public int xUPI { get; set; }

        public int yUPI { get; set; }

        /// <summary>
        /// Compared in AdjustEntityPoints against RenderDataPageProcessingStartLocation values cast
        /// to int.
        /// </summary>
        public int nPageProcessingStartLoc;

        public int nPrintPageType { get; set; }

        public int nRasterLinePixelCount;

        public int nRasterLineByteCount;

        public int nRasterLineCount;

        public bool bReversePrint;

        public bool bMirrorPrint;

        public bool bRotate180;

        public bool bTiling;

        public bool bSupplySaver;

        public bool bTwoSidedPrintJob;
        
        public System.Windows.Media.Color dashedLinesDwgColor;

        public ColorPanel[] m_cColorPanels;

        public ColorPanel[] m_cProcessColorPanels;

        public ImageProcessingPipeline ImageProcessingPipeline;

        public PagePreviewImage PagePreview;        

        public int m_nWritePortMaxBytecount;

        public int m_nFlowControlTimeoutValue;
       
        public bool? ShouldUseSoftwareIPP { get; set; }

        public bool? ShouldUseInternetPrintingProtocol { get; set; }        

        public IPrintDataPrinterLanguageGenerator PdplGenerator { get; set; }

        public ICutDataPrinterLanguageGenerator CdplGenerator { get; set; }

        public List<List<Int16>> m_xYCuts;

        public bool bPrintEmptyPages;

        public bool bCanDoXYCutting;

        public int currentPagePrinting;

        public int printJobPageCount;

        public string substrateTapePartName;

        // Printing speed improvements involve breaking up printing a label into bands.
        public double fBandSize;

        /// <summary>
        /// The band whose nCurrentBand equals nNumberOfBands is sized from fLastBandSize; every
        /// other band uses fBandSize.
        /// </summary>
        public int nNumberOfBands;

        public double fLastBandSize;

        public int nCurrentBand;

        /// <summary>
        /// Band bitmap read by the exports when no Direct2D context is set; Clone shares it unless
        /// copyRenderTargetBitmap is true.
        /// </summary>
        public RenderTargetBitmap rtb_PrintBand;

        // Printing speed improvements using Direct2d rendering
        public bool useDirect2dRendering;
        
        // Printing speed improvements using Direct2d rendering
        public RenderContext direct2dRenderContext;

        // Printing speed improvements using Direct2d rendering
        public bool IsDirect2dBeingUsed
        {
            // Depends only on direct2dRenderContext being set, not on useDirect2dRendering.
            get
            {
                return this.direct2dRenderContext != null;
            }
        }

        public double fCumulativeCutPageLen;

        public bool bDoSyncWrites;

        public FullColorBlackTextDwgMode fullColorBlackTextDwgMode;

        public List<int> PrintJobMarkers;

        private PrintOptions _options;
        #endregion

        #region Private methods

        private void InitializeRenderDataFromOptions()
        {
            // Only these five flags come from the options; only SideToPrint.BothSides marks a job
            // as two-sided.
            this.bMirrorPrint = this.Options.MirrorPrint;
            this.bRotate180 = this.Options.Rotate180;
            this.bTiling = this.Options.Tiling;
            this.bSupplySaver = this.Options.SupplySaver;
            this.bTwoSidedPrintJob = this.Options.SideToPrint == SideToPrint.BothSides;
        }

        /// <summary>
        /// Writes the current band as a BMP file named after currentPagePrinting, so each band of a
        /// page replaces the file written for the band before it. Any exception is caught and
        /// dropped, so callers never see a failure from this method.
        /// </summary>
        public void SaveRenderDataToFile()
        {
            try
            {
                BitmapSource bitmapSource;
                if (this.IsDirect2dBeingUsed)
                {
                    int height;
                    // Heights are truncated to int; e.g. fBandSize 0.5 at yUPI 300 gives 150 rows,
                    // and fLastBandSize 0.25 gives 75 for the last band.
                    if (this.nCurrentBand == this.nNumberOfBands)
                    {
                        height = (int)(this.fLastBandSize * this.yUPI);
                    }
                    else
                    {
                        height = (int)(this.fBandSize * this.yUPI);
                    }

                    // In landscape the band height becomes the bitmap width and
                    // nRasterLinePixelCount its height; otherwise nRasterLinePixelCount is the
                    // width.
                    bitmapSource = this.direct2dRenderContext.ConvertToRgbBitmapSource(
                      this.bLandscape ? height : this.nRasterLinePixelCount,
                      this.bLandscape ? this.nRasterLinePixelCount : height);
                }
                else
                {
                    bitmapSource = this.rtb_PrintBand;
                }

                var stream = new MemoryStream();
                var encoder = new BmpBitmapEncoder
                {
                    Frames = 
                {
                    BitmapFrame.Create(bitmapSource)
                }
                };

                encoder.Save(stream);
                File.WriteAllBytes(@"c:\temp\RenderTargetBitmap_page" + this.currentPagePrinting + ".bmp", stream.ToArray());
            }
            catch (Exception)
            {                
            }
        }

        /// <summary>
        /// Round-trips through an in-memory BMP so System.Drawing can read the WPF bitmap. It then
        /// copies the result with new Bitmap(bitmap), because a GDI+ bitmap loaded from a stream
        /// needs that stream for its lifetime, and this stream is disposed on return.
        /// </summary>
        private System.Drawing.Bitmap BitmapFromSource(BitmapSource bitmapSource)
        {
            using (var outStream = new MemoryStream())
            {
                var encoder = new BmpBitmapEncoder
                {
                    Frames = 
                {
                    BitmapFrame.Create(bitmapSource)
                }
                };
                encoder.Save(outStream);
                outStream.Position = 0L;

                using (System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(outStream))
                {
                    return new System.Drawing.Bitmap(bitmap);
                }
            }
        }

        /// <summary>
        /// Returns the current band as one int per pixel, row after row; null comes back if any
        /// step throws.
        /// </summary>
        public int[] GetRenderDataAsIntArray()
        {
            try
            {
                BitmapSource bitmapSource;
                if (this.IsDirect2dBeingUsed)
                {
                    int height;
                    if (this.nCurrentBand == this.nNumberOfBands)
                    {
                        height = (int)(this.fLastBandSize * this.yUPI);
                    }
                    else
                    {
                        height = (int)(this.fBandSize * this.yUPI);
                    }

                    bitmapSource = this.direct2dRenderContext.ConvertToRgbBitmapSource(
                                                   this.bLandscape ? height : this.nRasterLinePixelCount,
                                                   this.bLandscape ? this.nRasterLinePixelCount : height);
                }
                else
                {
                    bitmapSource = this.rtb_PrintBand;
                }

                System.Drawing.Bitmap bitmap = this.BitmapFromSource(bitmapSource);
                var width = bitmap.Width;
                var height2 = bitmap.Height;
                var rect = new System.Drawing.Rectangle(0, 0, width, height2);

                // Locking as Format32bppArgb makes each row exactly width × 4 bytes, so width ×
                // height ints can be copied from Scan0 with no stride gaps; on little-endian
                // hardware each int reads as 0xAARRGGBB.
                System.Drawing.Imaging.BitmapData bitmapData =
                    bitmap.LockBits(rect, System.Drawing.Imaging.ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);

                try
                {
                    //// Declare an array to hold the pixels of the bitmap.
                    int pixelCount = width * height2;
                    int[] intArray = new int[pixelCount];

                    //// Copy the RGB values into the array.
                    System.Runtime.InteropServices.Marshal.Copy(bitmapData.Scan0, intArray, 0, pixelCount);

                    return intArray;
                }
                finally
                {
                    // The bitmap comes from BitmapFromSource and is owned here, so it is unlocked
                    // and disposed even when the copy throws.
                    bitmap.UnlockBits(bitmapData);
                    bitmap.Dispose();
                }
            }
            catch (Exception)
            {
                return null;
            }
        }
        #endregion

        #region Public methods
        /// <summary>
        /// The ICloneable form uses the defaults, so the copy shares rtb_PrintBand and both
        /// generators with this instance.
        /// </summary>
        object ICloneable.Clone()
        {
            return this.Clone();
        }

        /// <summary>
        /// Options is assigned first because its setter resets five flags, and the explicit copies
        /// that follow restore this instance's values for them. Every other copied member is
        /// assigned directly, so reference-typed ones such as Graphics, the output stream and the
        /// colour panel arrays are shared. ImageProcessingPipeline, PagePreview, m_xYCuts and
        /// PrintJobMarkers are not copied and stay null in the result. A null Options throws here.
        /// </summary>
        public DirectRenderData Clone(bool copyRenderTargetBitmap = false, bool clonePrinterLanguageGenerators = false)
        {
            var direcRenderData = new DirectRenderData();

            direcRenderData.Options = this.Options.Clone();
            direcRenderData.Location = this.Location;
            direcRenderData.fPageWidth = this.fPageWidth;
            direcRenderData.fPageHeight = this.fPageHeight;
            direcRenderData.groupEntityRotationAnchor = this.groupEntityRotationAnchor;
            direcRenderData.groupEntityRotationAngle = this.groupEntityRotationAngle;
            direcRenderData.Graphics = this.Graphics;
            direcRenderData.DrawContext = this.DrawContext;
            direcRenderData.PrintJobOutputStream = this.PrintJobOutputStream;
            direcRenderData.HardMarginX = this.HardMarginX;
            direcRenderData.HardMarginY = this.HardMarginY;
            direcRenderData.bCutting = this.bCutting;
            direcRenderData.fMinPageLength = this.fMinPageLength;
            direcRenderData.bLandscape = this.bLandscape;
            direcRenderData.xUPI = this.xUPI;
            direcRenderData.yUPI = this.yUPI;
            direcRenderData.nPrintPageType = this.nPrintPageType;
            direcRenderData.nRasterLinePixelCount = this.nRasterLinePixelCount;
            direcRenderData.nRasterLineByteCount = this.nRasterLineByteCount;
            direcRenderData.nRasterLineCount = this.nRasterLineCount;
            direcRenderData.bReversePrint = this.bReversePrint;
            direcRenderData.bMirrorPrint = this.bMirrorPrint;
            direcRenderData.bRotate180 = this.bRotate180;
            direcRenderData.bTiling = this.bTiling;
            direcRenderData.bTwoSidedPrintJob = this.bTwoSidedPrintJob;
            direcRenderData.bSupplySaver = this.bSupplySaver;
            direcRenderData.dashedLinesDwgColor = this.dashedLinesDwgColor;
            direcRenderData.nPageProcessingStartLoc = this.nPageProcessingStartLoc;
            direcRenderData.m_cColorPanels = this.m_cColorPanels;
            direcRenderData.m_cProcessColorPanels = this.m_cProcessColorPanels;
            direcRenderData.ShouldUseSoftwareIPP = this.ShouldUseSoftwareIPP;
            direcRenderData.ShouldUseInternetPrintingProtocol = this.ShouldUseInternetPrintingProtocol;
            direcRenderData.m_nWritePortMaxBytecount = this.m_nWritePortMaxBytecount;
            direcRenderData.m_nFlowControlTimeoutValue = this.m_nFlowControlTimeoutValue;

            // With clonePrinterLanguageGenerators set, each non-null generator is replaced by its
            // Clone(true), and a null one stays null.
            if (clonePrinterLanguageGenerators)
            {
                direcRenderData.PdplGenerator = this.PdplGenerator == null ? null : this.PdplGenerator.Clone(true);
                direcRenderData.CdplGenerator = this.CdplGenerator == null ? null : this.CdplGenerator.Clone(true);
            }
            else
            {
                direcRenderData.PdplGenerator = this.PdplGenerator;
                direcRenderData.CdplGenerator = this.CdplGenerator;
            }

            direcRenderData.bPrintEmptyPages = this.bPrintEmptyPages;
            direcRenderData.bCanDoXYCutting = this.bCanDoXYCutting;
            direcRenderData.currentPagePrinting = this.currentPagePrinting;
            direcRenderData.printJobPageCount = this.printJobPageCount;
            direcRenderData.substrateTapePartName = this.substrateTapePartName;
            direcRenderData.fBandSize = this.fBandSize;
            direcRenderData.nNumberOfBands = this.nNumberOfBands;
            direcRenderData.fLastBandSize = this.fLastBandSize;
            direcRenderData.nCurrentBand = this.nCurrentBand;
            // The bitmap is cloned only when copyRenderTargetBitmap is set and a bitmap exists;
            // otherwise the reference is shared.
            direcRenderData.rtb_PrintBand = copyRenderTargetBitmap && this.rtb_PrintBand != null ? (RenderTargetBitmap)this.rtb_PrintBand.Clone() : this.rtb_PrintBand;
            direcRenderData.useDirect2dRendering = this.useDirect2dRendering;
            direcRenderData.direct2dRenderContext = this.direct2dRenderContext;
            direcRenderData.fCumulativeCutPageLen = this.fCumulativeCutPageLen;
            direcRenderData.bDoSyncWrites = this.bDoSyncWrites;
            direcRenderData.fullColorBlackTextDwgMode = this.fullColorBlackTextDwgMode;

            return direcRenderData;
        }
        #endregion
    }

    /// <summary>
    /// Plain holder of integer positions, increments and a source rectangle; Clone copies all
    /// twelve fields, all of them value types, so the copy does not share state with the source.
    /// </summary>
    public class PrintProcessControlVars : ICloneable
    {
        public System.Windows.Int32Rect copyPixel_srcRect;
        public int copyPixel_xInc;
        public int copyPixel_yInc;
        public int copyPixel_stride;
        public int nSrcIndexStart;
        public int nSrcIndexAdvance;
        public int xStartLoc;
        public int yStartLoc;
        public int xNextPixelInc;
        public int yNextPixelInc;
        public int xNextLineInc;
        public int yNextLineInc;

        #region ICloneable
        object ICloneable.Clone()
        {
            return this.Clone();
        }

        #endregion

        public PrintProcessControlVars Clone()
        {
            return new PrintProcessControlVars
            {
                copyPixel_srcRect = this.copyPixel_srcRect,
                copyPixel_xInc = this.copyPixel_xInc,
                copyPixel_yInc = this.copyPixel_yInc,
                copyPixel_stride = this.copyPixel_stride,
                nSrcIndexStart = this.nSrcIndexStart,
                nSrcIndexAdvance = this.nSrcIndexAdvance,
                xStartLoc = this.xStartLoc,
                yStartLoc = this.yStartLoc,
                xNextPixelInc = this.xNextPixelInc,
                yNextPixelInc = this.yNextPixelInc,
                xNextLineInc = this.xNextLineInc,
                yNextLineInc = this.yNextLineInc
            };
        }
    }
}
