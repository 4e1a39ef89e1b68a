/*
 * Lays out previews of label designs as a grid of PrintLabelPreview children inside a WPF
 * virtualizing panel that handles its own scrolling and zoom. LoadDesign builds source previews
 * per design, filling skipped positions on cut media with blanks. A RefreshPreview overload then
 * expands those previews by print ranges, copies and side into the flat _labelPreviews list. Each
 * measure pass clamps scroll state against CalculateExtent, applies any pending zoom-to-fit,
 * realizes only the labels whose CalcLabelOffset rectangle meets the viewport and drops the rest.
 * ArrangeOverride then scales, rotates and places them, while supply saver mode takes sizes and
 * positions from a cached print job.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Controls.Primitives;

using PrintEngine.Common;
using PrintEngine.Common.Framework;
using PrintEngine.Common.Framework.Extensions;
using PrintEngine.LabelEditor;
using PrintEngine.LabelPartsDB;
using PrintEngine.Logging;
using PrintEngine.Printing;
using PrintEngine.PrinterServices;
using PrintEngine.Renderers;
using PrintEngine.UDF;
using System.IO;
using PrintEngine.UDF.Extensions;
using Constants = PrintEngine.Common.Framework.Constants;

namespace LabelPreview
{
    public class PrintPreviewControl : VirtualizingPanel, IScrollInfo
    {
        /// <summary>
        /// Zoom is an integer percentage, so 100 gives a scale ratio of 1.0 in GetScaleRatio.
        /// ZoomToFitWindowExecute also falls back to it for an axis whose viewport or extent is
        /// zero.
        /// </summary>
        private const int DEFAULT_ZOOM = 100;

        /// <summary>
        /// Told to re-read the scroll info whenever an offset, the viewport or the extent changes,
        /// so its scroll bars follow the panel.
        /// </summary>
        private ScrollViewer _scrollOwner;
        private bool _canScrollHorizontal;
        private bool _canScrollVertical;
        /// <summary>
        /// Taken from the print options in RefreshPreview(Dictionary). While it is set, extent and
        /// offset calculations first refresh the print job, and realized children get the tiled
        /// outline in MeasureOverride.
        /// </summary>
        private bool _isTiling;
        /// <summary>
        /// Taken from the print options in RefreshPreview(Dictionary).
        /// MakeSureSupplySaverSetupIsCurrent clears it when the print job cannot be set up, which
        /// drops the control back to computed geometry.
        /// </summary>
        private bool _supplySaver;
        private int _currentPageNumber;
        private double _panelLength;
        /// <summary>
        /// Created lazily by SetupSupplySaverOrTiling and set back to null by UnSetupSupplySaver.
        /// In supply saver mode it is the source of the job size and of every label location, so
        /// those paths need it to be non-null.
        /// </summary>
        private IPrintProcessor _printProcessor;
        private IBidirectionalInformation _nativeBiDi;
        /// <summary>
        /// Stored by ZoomToFitWindow and applied on every MeasureOverride. The fit is therefore
        /// recomputed on each layout pass until DoNotZoomToFitWindow is set again.
        /// </summary>
        private ZoomToFitWindowDirection m_ZoomToFitDirection = ZoomToFitWindowDirection.DoNotZoomToFitWindow;
        /// <summary>
        /// Orientation the part had before loading. Compared with PartInfo.OutputOrientation in
        /// CalculateExtent and CalcLabelOffset to decide whether margins and gaps go along their
        /// own axes or along swapped axes.
        /// </summary>
        private LabelOutputOrientation _originalOutputOrientation;
        /// <summary>
        /// Snapshot of the inputs from which the current print job was built.
        /// SetupSupplySaverOrTiling compares it with the new inputs to decide whether the existing
        /// job can be reused.
        /// </summary>
        private IBidirectionalInformation _supplySaverSetup_nativeBiDi;
        /// <summary>
        /// Scrollable content size, already multiplied by the zoom ratio. Refreshed from
        /// CalculateExtent in UpdateScrollInfo and used to clamp both offsets.
        /// </summary>
        private Size _extent;
        /// <summary>
        /// Current scroll position in scaled panel units. CalcLabelOffset subtracts it from every
        /// label position, and _scrollTransform holds its negated value.
        /// </summary>
        private Point _offset;
        /// <summary>
        /// Size available in the last measure pass. Used for clamping the offsets, for page
        /// scrolling and for zoom-to-fit.
        /// </summary>
        private Size _viewport;
        /// <summary>
        /// When set, and a print processor exists, it gives the label background in supply saver or
        /// tiling mode and the border fill in OnRender.
        /// </summary>
        private TapeColor _tapeColor;
        /// <summary>
        /// Region passed to SetupSupplySaverOrTiling each time MakeSureSupplySaverSetupIsCurrent
        /// runs.
        /// </summary>
        private Region _nativeRegion;
        /// <summary>
        /// Options passed to SetupSupplySaverOrTiling by MakeSureSupplySaverSetupIsCurrent. They
        /// also decide IsChicletPart, and RefreshPreview(PrintOptions) replaces them.
        /// </summary>
        private PrintOptions _nativeOptions;
        /// <summary>
        /// Supply currently in the printer. When it is non-null and tiling is on, label widths come
        /// from GetTiledOutputTotalPartHeight and children are outlined for tiled output.
        /// </summary>
        private LabelPartInfo _installedPart;
        private Region _supplySaverSetup_region;
        /// <summary>
        /// The constructor installs this as the panel's RenderTransform. The scroll setters and
        /// UpdateScrollInfo keep its X and Y at the negated offsets.
        /// </summary>
        private TranslateTransform _scrollTransform;
        private PrintOptions _supplySaverSetup_options;
        /// <summary>
        /// Flat display list whose index is both the ItemsControl item index and the index passed
        /// to CalcLabelOffset. The RefreshPreview overloads rebuild it from _designLabelPreviews.
        /// </summary>
        private List<PrintLabelPreview> _labelPreviews;
        /// <summary>
        /// Source previews for each design, built by LoadDesign. A design appears as a key only
        /// after at least one preview has been added for it.
        /// </summary>
        private Dictionary<Design, List<PrintLabelPreview>> _designLabelPreviews;
        private readonly string RfidWatermarkImagePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Images", "rfid_watermark.png");
        private const string RfidWatermarkPreviewName = "RFID_Watermark_Preview";


        /// <summary>
        /// LoadDesign resets this to 1. Nothing else in the control reads or changes it.
        /// </summary>
        public int CurrentPageNumber
        {
            get { return _currentPageNumber; }
            set { _currentPageNumber = value; }
        }

        /// <summary>
        /// A list of designs representing the different sides of a label
        /// </summary>
        public List<Design> Designs { get; set; }

        /// <summary>
        /// Part info for this label
        /// </summary>
        public LabelPartInfo PartInfo { get; set; }

        /// <summary>
        /// Recomputes the extent on every read. ExtentWidth and ExtentHeight return the value
        /// cached by the last UpdateScrollInfo instead.
        /// </summary>
        public Size SizeExtent
        {
            get { return CalculateExtent(); }
        }

        public double ScaleRatio
        {
            get { return GetScaleRatio(); }
        }

        public double VerticalOffset
        {
            get { return _offset.Y; }
        }

        public double HorizontalOffset
        {
            get { return _offset.X; }
        }

        /// <summary>
        /// Actual height of the viewport
        /// </summary>
        public double ViewportHeight
        {
            get { return _viewport.Height; }
        }

        /// <summary>
        /// Actual width of the viewport
        /// </summary>
        public double ViewportWidth
        {
            get { return _viewport.Width; }
        }

        public bool CanHorizontallyScroll
        {
            get { return _canScrollHorizontal; }
            set { _canScrollHorizontal = value; }
        }

        public bool CanVerticallyScroll
        {
            get { return _canScrollVertical; }
            set { _canScrollVertical = value; }
        }

        public double ExtentHeight
        {
            get { return _extent.Height; }
        }

        public double ExtentWidth
        {
            get { return _extent.Width; }
        }

        public ScrollViewer ScrollOwner
        {
            get { return _scrollOwner; }
            set { _scrollOwner = value; }
        }

        /// <summary>
        /// True if regardless of orientation, landscape images should always be
        /// rotated 90 degrees into a portrait orientation.
        /// </summary>
        public bool IsShowAllLandscapeOrientation { get; set; }

        /// <summary>
        /// True if a border is drawn around the preview.
        /// </summary>
        public bool IsShowBorder { get; set; }

        /// <summary>
        /// Reads and replaces the same field as LabelPreviews. Assigning a new list does not
        /// invalidate layout, so a measure pass or a refresh must follow.
        /// </summary>
        public List<PrintLabelPreview> ListOfLabelPreview
        {
            get
            {
                return _labelPreviews;
            }

            set
            {
                if (_labelPreviews == value) return;
                _labelPreviews = value;
            }
        }

        /// <summary>
        /// Size of the label preview
        /// </summary>
        protected Size Extent
        {
            get { return _extent; }
            set
            {
                if (_extent == value) return;
                _extent = value;
            }
        }

        /// <summary>
        /// Offset from the content extent
        /// </summary>
        protected Point Offset
        {
            get { return _offset; }
            set
            {
                if (_offset == value) return;

                _offset = value;
            }
        }

        /// <summary>
        /// Same backing field as ListOfLabelPreview. Assigning the list that is already held does
        /// nothing.
        /// </summary>
        public List<PrintLabelPreview> LabelPreviews
        {
            get
            {
                return _labelPreviews;
            }

            set
            {
                if (_labelPreviews == value) return;
                _labelPreviews = value;
            }
        }

        /// <summary>
        /// Margins on both sides, plus one label per column, plus a gap between each pair of
        /// columns, in raw part units. Continuous parts count Width per column and cut parts count
        /// Height. Example: MarginLeft 1, Height 10, 3 columns and gap 2 give 2 + 30 + 4 = 36.
        /// </summary>
        private double TotalLabelsWidth
        {
            get
            {
                if (PartInfo != null)
                {
                    if (PartInfo.IsContinuous)
                    {
                        return PartInfo.MarginLeft * 2 +
                               PartInfo.Width * PartInfo.ColumnsPerSheet +
                               PartInfo.GapHorizontal * (PartInfo.ColumnsPerSheet - 1);
                    }
                    return PartInfo.MarginLeft * 2 +
                           PartInfo.Height * PartInfo.ColumnsPerSheet +
                           PartInfo.GapHorizontal * (PartInfo.ColumnsPerSheet - 1);
                }

                return 0;
            }
        }

        /// <summary>
        /// The same sum down the sheet, using rows and MarginTop. Continuous parts count Width per
        /// row and cut parts count Height. Example: MarginTop 2, Height 5, 4 rows and gap 1 give 4
        /// + 20 + 3 = 27.
        /// </summary>
        private double TotalLabelsHeight
        {
            get
            {
                if (PartInfo != null)
                {
                    if (PartInfo.IsContinuous)
                    {
                        return PartInfo.MarginTop * 2 +
                       PartInfo.Width * PartInfo.RowsPerSheet +
                       PartInfo.GapVertical * (PartInfo.RowsPerSheet - 1);
                    }
                    return PartInfo.MarginTop * 2 +
                       PartInfo.Height * PartInfo.RowsPerSheet +
                       PartInfo.GapVertical * (PartInfo.RowsPerSheet - 1);
                }

                return 0;
            }
        }

        /// <summary>
        /// True if the labels should be displayed horizontally (rotated left) or false if vertically.
        /// </summary>
        private bool ShowPreviewOnRotatedTray { get; set; }


        /// <summary>
        /// True only when the native print options carry rigid part info. LoadDesign reads it to
        /// force portrait output and a rotated tray.
        /// </summary>
        private bool IsChicletPart
        {
            get { 
                return _nativeOptions != null &&
                       _nativeOptions.LabelPartInfo != null &&
                       _nativeOptions.LabelPartInfo.IsRigid;
            }
        }

        #region ZoomFactor DependencyProperty

        /// <summary>
        /// Zoom factor to be used in Preview
        /// </summary>
        public int PrintPreviewZoomFactor
        {
            // Stored as a percentage. GetScaleRatio divides it by 100.
            get { return (int)GetValue(ZoomFactorProperty); }
            set { SetValue(ZoomFactorProperty, value); }
        }

        /// <summary>
        /// Event fired after ZoomFactor is changed
        /// </summary>
        public event EventHandler<EditorPropertyChangedEventArgs> ZoomFactorChanged;

        /// <summary>
        /// Registered under the name "ZoomFactor" although the wrapper property is
        /// PrintPreviewZoomFactor. Bindings and styles must use the registered name. The default is
        /// DEFAULT_ZOOM.
        /// </summary>
        public static readonly DependencyProperty ZoomFactorProperty =
            DependencyProperty.Register("ZoomFactor", typeof(int),
                typeof(PrintPreviewControl),
                new PropertyMetadata(DEFAULT_ZOOM, OnZoomFactorChanged));

        /// <summary>
        /// On Zoom Factor Changed Method
        /// </summary>
        /// <param name="sender">Dependency Object</param>
        /// <param name="e">DependencyPropertyChangedEventArgs</param>
        private static void OnZoomFactorChanged(DependencyObject sender,
           DependencyPropertyChangedEventArgs e)
        {
            // Runs as the dependency property change callback, after the new value has been
            // stored. Callers such as ZoomToFitWindowExecute therefore clamp a value to the
            // minimum and maximum before they assign it.
            PrintPreviewControl previewControl = sender as PrintPreviewControl;

            if (previewControl != null)
            {
                int zoomFactor = (int)e.NewValue;

                // Example: with the default limits of 10 and 800, setting 5 or 900 throws
                // InvalidOperationException.
                if (zoomFactor < previewControl.MinimumZoomFactor ||
                    zoomFactor > previewControl.MaximumZoomFactor)
                {
                    throw new InvalidOperationException
                        ("ZoomFactor value is out of range");
                }

                if (e.NewValue != e.OldValue)
                {
                    // The constructor subscribes its own handler here, so every accepted zoom
                    // change invalidates measure and visual and recomputes extent and positions.
                    if (previewControl.ZoomFactorChanged != null)
                    {
                        previewControl.ZoomFactorChanged(previewControl,
                            new EditorPropertyChangedEventArgs(e));
                    }
                }
            }
        }

        #endregion

        #region Minimum ZoomFactor DependencyProperty

        /// <summary>
        /// Minimum Zoom Factor in Preview
        /// </summary>
        public int MinimumZoomFactor
        {
            get { return (int)GetValue(MinimumZoomFactorProperty); }
            set { SetValue(MinimumZoomFactorProperty, value); }
        }

        /// <summary>
        /// Defaults to 10 percent. Its callback checks the value against MaximumZoomFactor.
        /// </summary>
        public static readonly DependencyProperty MinimumZoomFactorProperty =
            DependencyProperty.Register
            ("MinimumZoomFactor", typeof(int), typeof(PrintPreviewControl),
             new PropertyMetadata(10, MinimumZoomFactorChanged));

        /// <summary>
        /// On Minimum Zoom Factor Changed Method
        /// </summary>
        /// <param name="sender">Dependency Object</param>
        /// <param name="e">DependencyPropertyChangedEventArgs</param>
        private static void MinimumZoomFactorChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // Rejects zero, negative values and values above the current maximum. When both limits
            // move upward, the maximum has to be raised first: with max 800, setting min to 900
            // throws.
            PrintPreviewControl parent = sender as PrintPreviewControl;

            if (parent != null)
            {
                if ((int)e.NewValue <= 0)
                {
                    throw new InvalidOperationException("MinimumZoomFactor must be greater than 0");
                }

                if ((int)e.NewValue > parent.MaximumZoomFactor)
                {
                    throw new InvalidOperationException
                        ("MinimumZoomFactor must be less than or equal to MaximumZoomFactor");
                }
            }
        }

        #endregion

        #region Maximum ZoomFactor DependencyProperty

        /// <summary>
        /// Maximum Zoom Factor in Preview
        /// </summary>
        public int MaximumZoomFactor
        {
            get { return (int)GetValue(MaximumZoomFactorProperty); }
            set { SetValue(MaximumZoomFactorProperty, value); }
        }

        /// <summary>
        /// Defaults to 800 percent. Its callback checks the value against MinimumZoomFactor.
        /// </summary>
        public static readonly DependencyProperty MaximumZoomFactorProperty =
            DependencyProperty.Register
            ("MaximumZoomFactor", typeof(int), typeof(PrintPreviewControl),
             new PropertyMetadata(800, MaximumZoomFactorChanged));

        /// <summary>
        /// On Maximum ZoomFactor Changed Method
        /// </summary>
        /// <param name="sender">Dependency Object</param>
        /// <param name="e">DependencyPropertyChangedEventArgs</param>
        private static void MaximumZoomFactorChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            PrintPreviewControl parent = sender as PrintPreviewControl;
            if (parent != null)
            {
                if ((int)e.NewValue <= 0)
                {
                    throw new InvalidOperationException("MaximumZoomFactor must be greater than 0");
                }

                // Lowering the maximum below the current minimum throws, so when both limits move
                // downward the minimum has to be lowered first.
                if ((int)e.NewValue < parent.MinimumZoomFactor)
                {
                    throw new InvalidOperationException("MaximumZoomFactor must be greater than or equal to MinimumZoomFactor");
                }
            }
        }

        #endregion ZoomFactor DependencyProperty

        /// <summary>
        /// Default Constructor
        /// </summary>
        public PrintPreviewControl()
        {
            // Both lists start empty, so CalculateExtent and GenerateListOfVisibleLabels return
            // empty results until designs are loaded and refreshed.
            _labelPreviews = new List<PrintLabelPreview>();
            _designLabelPreviews = new Dictionary<Design, List<PrintLabelPreview>>();
            _viewport = new Size(0, 0);
            _extent = new Size(0, 0);

            IsShowBorder = true;

            // Links zoom changes to relayout. Without this subscription a new zoom would not
            // re-measure, re-arrange or redraw the labels.
            ZoomFactorChanged += PrintPreviewControl_ZoomFactorChanged;

            _scrollTransform = new TranslateTransform();
            // All scrolling is done by moving this transform. The scroll setters write the negated
            // offset into it.
            RenderTransform = _scrollTransform;

            // Supply saver and tiling start off, so extent and offsets come from part geometry
            // until RefreshPreview receives options that enable them.
            _installedPart = null;
            _supplySaver = false;
            _isTiling = false;
        }

        /// <summary>
        /// Recalculates the grand extent (scrolling size).
        /// </summary>
        /// <returns></returns>
        protected virtual Size CalculateExtent()
        {            
            // An empty list gives an empty Size, which UpdateScrollInfo then uses to reset both
            // offsets to 0. Otherwise PartInfo must already be set.
            if (_labelPreviews.Count > 0)
            {
                var scaleRatio = GetScaleRatio();
                var columns = PartInfo.ColumnsPerSheet;
                // Rows needed for the flat list: 7 previews on 3 columns need ceil(7 / 3) = 3
                // rows.
                var rows = (int)Math.Ceiling((double)_labelPreviews.Count / columns);
                if (double.IsInfinity(rows))
                {
                    rows = 0;
                }
                // Refreshes or rebuilds the print job first so that _printProcessor matches the
                // current options. This call can switch supply saver off before the branch below
                // reads the flag.
                if (_supplySaver || _isTiling)
                {
                    MakeSureSupplySaverSetupIsCurrent();
                }
                double width = 0;
                double height = 0;

                // In supply saver mode the whole size comes from the print job. The size is
                // multiplied by 96, and width and height are swapped for landscape output.
                if (_supplySaver)
                {
                    double x = 0;
                    double y = 0;
                    _printProcessor.GetPrintJobSize(ref x, ref y);
                    // Landscape output lays the job's first dimension along the panel's height.
                    if (PartInfo.OutputOrientation == LabelOutputOrientation.LANDSCAPE)
                    {
                        width = y * 96;
                        height = x * 96;
                    }
                    else
                    {
                        width = x * 96;
                        height = y * 96;
                    }
                }
                else
                {
                    // Landscape labels advance horizontally. Continuous media adds up each
                    // preview's own width, because autosized lengths can differ from label to
                    // label.
                    if (PartInfo.OutputOrientation == LabelOutputOrientation.LANDSCAPE)
                    {
                        if (PartInfo.IsContinuous)
                        {
                            // Continuous media
                            // All the previews have the same length
                            // All the previews have the same height
                            foreach (PrintLabelPreview labelPreview in _labelPreviews)
                            {
                                width += labelPreview.LabelSize.Width;
                            }
                            // Each column stacks one part width vertically.
                            height = PartInfo.Width.PartDimensionInInches().InchesToDots() * columns;
                        }
                        else
                        {
                            // Cut media
                            columns = PartInfo.RowsPerSheet;
                            // Cut landscape media exchanges the roles: columns now holds
                            // RowsPerSheet, which sets the gap count below, and rows is recomputed
                            // from ColumnsPerSheet.
                            rows = (int)Math.Ceiling((double)_labelPreviews.Count / PartInfo.ColumnsPerSheet);

                            // Example: 5 previews with 2 columns per sheet give rows = 3, so the
                            // width is 3 part heights and the height is 2 part widths, before
                            // margins and gaps.
                            width = PartInfo.Height.PartDimensionInInches().InchesToDots() * rows;
                            height = PartInfo.Width.PartDimensionInInches().InchesToDots() * PartInfo.ColumnsPerSheet;
                        }
                    }
                    else
                    {
                        // Portrait columns stand side by side, one part width each. The height is
                        // either the sum of the preview heights for continuous media or part
                        // height times rows for cut media.
                        width = PartInfo.Width.PartDimensionInInches().InchesToDots() * columns;
                        if (PartInfo.IsContinuous)
                        {
                            // Continuous media
                            // All the previews have the same length
                            // All the previews have the same height
                            foreach (PrintLabelPreview labelPreview in _labelPreviews)
                            {
                                // Continuous previews can differ in length after autosizing, so
                                // their heights are summed one by one.
                                height += labelPreview.LabelSize.Height;
                            }
                        }
                        else
                        {
                            // Cut media
                            height += PartInfo.Height.PartDimensionInInches().InchesToDots() * rows;
                        }
                    }

                    // in order of precedence, return the underlying horizontal
                    // and vertical label dimention fo the first
                    if ((_originalOutputOrientation == LabelOutputOrientation.PORTRAIT && _originalOutputOrientation == PartInfo.OutputOrientation)
                        || (_originalOutputOrientation == LabelOutputOrientation.LANDSCAPE && PartInfo.OutputOrientation == LabelOutputOrientation.PORTRAIT))
                    {
                        // Taken when the part is portrait as designed, or when a landscape
                        // original is shown in portrait. In that case margins go on both sides of
                        // their own axes.
                        width += (PartInfo.MarginLeft.PartDimensionInInches().InchesToDots()) * 2;
                        height += (PartInfo.MarginTop.PartDimensionInInches().InchesToDots()) * 2;

                        // Add label gaps
                        width += PartInfo.GapHorizontal.PartDimensionInInches().InchesToDots() * (columns - 1);
                        // With 3 rows there are 2 vertical gaps. With 1 row, rows - 1 is zero and
                        // no gap is added.
                        height += PartInfo.GapVertical.PartDimensionInInches().InchesToDots() * (rows - 1);
                    }
                    else
                    {
                        // On the swapped axis the top margin is stretched with the number of
                        // sheets. Example: MarginTop 100, rows 4 and RowsPerSheet 2 give 100 +
                        // (int)(100 * 4 / 4.0) = 200 raw units before the conversion to dots.
                        width += (PartInfo.MarginTop + (int)(PartInfo.MarginTop * (rows / (PartInfo.RowsPerSheet * 2.0)))).PartDimensionInInches().InchesToDots();
                        height += (PartInfo.MarginLeft.PartDimensionInInches().InchesToDots()) * 2;

                        // Add label gaps
                        width += PartInfo.GapVertical.PartDimensionInInches().InchesToDots() * (rows - 1);
                        // On the swapped axis the horizontal gap is counted once per column, not
                        // once per space between columns.
                        height += PartInfo.GapHorizontal.PartDimensionInInches().InchesToDots() * (PartInfo.ColumnsPerSheet);
                    }
                }

                // The extent is returned in zoomed panel units. At zoom 200 a 1000 by 500 layout
                // becomes 2000 by 1000, which is the unit used for the offsets and the viewport.
                return new Size(width * scaleRatio, height * scaleRatio);
            }

            return new Size();
        }

        /// <summary>
        /// Loads a list of design 
        /// </summary>
        /// <param name="previewItems"></param>
        public void LoadDesigns(List<PreviewStruct> previewItems)
        {
            // Clears the designs once and then loads each item without clearing, so every design
            // accumulates in _designLabelPreviews. PartInfo and the original orientation end up as
            // those of the last item.
            if (Designs == null)
            {
                Designs = new List<Design>();
            }
            Designs.Clear();
            _designLabelPreviews.Clear();
            foreach (PreviewStruct item in previewItems)
            {
                // Each item's own part info and length limits are used to build that design's
                // previews.
                LoadDesign(item.Design, item.PartInfo, item.OriginalPartOrientation,
                    false,
                    item.MinLabelLength, item.MaxLabelLength, false);
            }
        }

        /// <summary>
        /// Loads a single design to preview
        /// </summary>
        /// <param name="design">The design to be loaded</param>
        /// <param name="partInfo">The part information for the design to load</param>        
        /// <param name="originalPartOrientation">Original part orientation</param>
        /// <param name="minLabelLength">Minimum Label length allowed for continuous labels or 0 if not defined</param>
        /// <param name="maxLabelLength">Maximum Label length allowed for continuous labels or 0 if not defined</param>
        /// <param name="isLayoutAcrossTerminalStripZones">If the layout is done across 3 terminal strip zones in case of VS650, false otherwise</param>
        public void LoadDesign(Design design,
            LabelPartInfo partInfo,
            LabelOutputOrientation originalPartOrientation,
            bool isClearPreviousDesign = true, double minLabelLength = 0,
            double maxLabelLength = 0, bool isLayoutAcrossTerminalStripZones = false, string driverName = "")
        {
            // Builds the source previews only. _labelPreviews stays unchanged until a
            // RefreshPreview overload copies from _designLabelPreviews, so a refresh must follow a
            // load for anything to appear.
            if (Designs == null)
            {
                Designs = new List<Design>();
            }
            if (isClearPreviousDesign)
            {
                Designs.Clear();
                _designLabelPreviews.Clear();
            }
            Designs.Add(design);

            // PartInfo holds a clone, and the chiclet branches below change
            // PartInfo.OutputOrientation. Each preview, however, is built from the partInfo
            // argument.
            PartInfo = partInfo.Clone();
            _originalOutputOrientation = originalPartOrientation;

            // Loading resets the viewport, the extent and both offsets. The next measure pass
            // recomputes them and starts at the top-left corner.
            _viewport = new Size(0, 0);
            _extent = new Size(0, 0);
            _offset = new Point(0, 0);

            _scrollTransform = new TranslateTransform();

            // Every region, that is every side, is walked in turn. Previews for all regions go
            // into the design's single list, and RefreshPreview later selects among them by region
            // index.
            foreach (Region item in design.Regions)
            {
                // Label number of the last preview added for this region. Starting at -1 makes
                // blanks count from label 0.
                int labelPos = -1;

                // Labels with a lower number than this limit get blank padding for any positions
                // skipped before them.
                int highestLastPrintableLabelNumber = item.LabelContents.LastPrintableLabelNbr;

                foreach (LabelContent labelContent in item.LabelContents)
                {
                    if (!PartInfo.IsContinuous)
                    {
                        // If it's not continuous, need to fill up blank labels prior to every blank or non printable label in the sequence,
                        // as well as after the last printable label in the sequence.
                        if (labelContent.LabelNumber < highestLastPrintableLabelNumber)
                        {
                            // Positions skipped since the last shown label. Example: labelPos 1
                            // and LabelNumber 5 give 3 blanks, which are added in the order 4, 3,
                            // 2 because labelContentNumber is 5 - (iteration + 1).
                            int numberOfBlanks = labelContent.LabelNumber - (labelPos + 1);
                            for (int blankIter = 0; blankIter < numberOfBlanks; blankIter++)
                            {
                                int labelContentNumber = labelContent.LabelNumber - (blankIter + 1);
                                LabelContent blankLabel;
                                // A skipped position that has its own content, for example one
                                // that was not printable, keeps that content. Otherwise a new
                                // empty LabelContent with the same number stands in the blank
                                // slot.
                                if (item.LabelContents.Any(l => l.LabelNumber == labelContentNumber))
                                {
                                    blankLabel = item.LabelContents.FirstOrDefault(l => l.LabelNumber == labelContentNumber);
                                }
                                else 
                                {
                                    blankLabel = new LabelContent(labelContentNumber);
                                }

                                PrintLabelPreview labelPreview = new PrintLabelPreview(blankLabel, item, partInfo, _originalOutputOrientation, minLabelLength, maxLabelLength);
                                labelPreview.IsLayoutAcrossTerminalStripZones = isLayoutAcrossTerminalStripZones;
                                // A rigid part forces portrait output and turns on the rotated
                                // tray that ArrangeOverride applies. The same check runs for every
                                // preview added.
                                if (IsChicletPart)
                                {
                                    PartInfo.OutputOrientation = LabelOutputOrientation.PORTRAIT;
                                    ShowPreviewOnRotatedTray = true;
                                }
                                else
                                {
                                    ShowPreviewOnRotatedTray = false;
                                }
                                // Designs are keys, so loading the same design object twice
                                // appends to its existing list instead of starting a new one.
                                if (!_designLabelPreviews.ContainsKey(design))
                                {
                                    _designLabelPreviews.Add(design, new List<PrintLabelPreview>());
                                }
                                    _designLabelPreviews[design].Add(labelPreview);
                            }
                            // The limit moves up by the blanks just inserted, so later labels are
                            // compared against a threshold that includes the padding added so far.
                            highestLastPrintableLabelNumber += numberOfBlanks;
                        }
                    }

                    // A label gets a preview when it has printable or cut entities, when it
                    // carries RFID data, or when an enhanced colour inkjet driver must show a
                    // coloured background.
                    if ((labelContent.LabelEntities.Count > 0 && (labelContent.LabelEntities.ContainsPrintEntities() || labelContent.LabelEntities.ContainsCutEntities())) ||
                        (IsInkjetWithBackgroundColor(driverName, item) || labelContent.RfidData != null))
                    {
                        bool isValidPreview = true;
                        // Only the content whose LabelNumber equals Count - 1 is checked here. It
                        // is dropped if any zone container in it holds only entities that are
                        // copied to all labels.
                        if (labelContent.LabelNumber == item.LabelContents.Count - 1)
                        {
                            // If there's nothing for a 'none' rule block, do not show it.
                            if (labelContent.LabelEntities.Any(x => x is ZoneContainerEntity))
                            {
                                foreach (EntityBase entity in labelContent.LabelEntities)
                                {
                                    if (entity is ZoneContainerEntity)
                                    {
                                        // Check if there is any data in the Zone Container Entity that can be printed
                                        // Show preview if there is data that can be printed. Else leave this preview
                                        if (((ZoneContainerEntity)entity).LabelEntities.All(x => x.IsCopiedToAllLabels()))
                                        {
                                            isValidPreview = false;
                                        }
                                    }
                                }
                            }
                        }
                        // Rejected contents leave labelPos unchanged, so they add nothing to the
                        // blank count of the next label.
                        if (isValidPreview)
                        {
                            PrintLabelPreview labelPreview = new PrintLabelPreview(labelContent, item, partInfo, _originalOutputOrientation, minLabelLength, maxLabelLength);
                            labelPreview.IsLayoutAcrossTerminalStripZones = isLayoutAcrossTerminalStripZones;
                            if (IsChicletPart)
                            {
                                PartInfo.OutputOrientation = LabelOutputOrientation.PORTRAIT;
                                ShowPreviewOnRotatedTray = true;
                            }
                            else
                            {
                                ShowPreviewOnRotatedTray = false;
                            }
                            if (!_designLabelPreviews.ContainsKey(design))
                            {
                                _designLabelPreviews.Add(design, new List<PrintLabelPreview>());
                            }
                                _designLabelPreviews[design].Add(labelPreview);
                            // Only shown labels move labelPos forward, so the blanks before the
                            // next shown label are counted from here.
                            labelPos = labelContent.LabelNumber;
                        }
                    }
                }

            }
            // Every load returns the page number to the first page.
            CurrentPageNumber = 1;
        }

        /// <summary>
        /// Loads a single design to preview
        /// </summary>
        /// <param name="design">The design to be loaded</param>
        /// <param name="partInfo">The part information for the design to load</param>
        /// <param name="originalPartOrientation">Original part orientation</param>
        public void LoadDesign(Design design, LabelPartInfo partInfo, LabelOutputOrientation originalPartOrientation, double minLabelLength, double maxLabelLength, bool isLayoutAcrossTerminalStripZones = false, string driverName = "")
        {
            // This overload always clears previously loaded designs first.
            LoadDesign(design, partInfo, originalPartOrientation, true, minLabelLength, maxLabelLength, isLayoutAcrossTerminalStripZones, driverName);
        }

        /// <summary>
        /// Set up the currently installed supply on the label printer for supply saver
        /// and lock-in, also known as "sagebrush" support.
        /// </summary>
        public void SetCurrentInstalledSupply(LabelPartInfo installedPart, TapeColor tapeColor, double panelLength, IBidirectionalInformation nativeBiDi, PrintOptions nativeOptions, Region nativeRegion)
        {
            // Only stores the values and does not invalidate layout. They take effect at the next
            // measure or arrange pass, or when SetupSupplySaverOrTiling runs through
            // MakeSureSupplySaverSetupIsCurrent.
            _installedPart = installedPart;
            _tapeColor = tapeColor;
            _panelLength = panelLength;
            _nativeBiDi = nativeBiDi;
            _nativeOptions = nativeOptions;
            _nativeRegion = nativeRegion;
        }

        /// <summary>
        /// Set up the supply saver for the indicated printer job and
        /// region. This is always used when previewing supply
        /// saver with custom (removed) margins.
        /// </summary>
        /// <param name="options">Print options for this printing
        /// operation.</param>
        /// <param name="region">Region being printed.</param>
        public PrintJobErrors SetupSupplySaverOrTiling(PrintOptions options, Region region)
        {
            // Checks in this order: a null region or null options throw ArgumentException; no
            // selected printer returns NoPrinterSpecified; a known print method other than
            // DirectPrint returns NoError without building a job. Missing PrinterInfo goes on to
            // the direct print path.
            PrintJobErrors preAllocationCheckError = PrintJobErrors.NoError;

            if (region == null)
            {
                throw new ArgumentException("Region cannot be null in SetupSupplySaverOrTiling method in PrintPreviewControl.cs", "region");
            }

            if (options == null)
            {
                throw new ArgumentException("PrintOptions cannot be null in SetupSupplySaverOrTiling method in PrintPreviewControl.cs", "options");
            }

            // No job is built and the cached setup stays as it was.
            if (options.SelectedPrinter == null)
            {
                return PrintJobErrors.NoPrinterSpecified;
            }

            // With a non-DirectPrint method the cached setup and _printProcessor stay as they
            // were.
            if ((options.SelectedPrinter.PrinterInfo != null) &&
                (options.SelectedPrinter.PrinterInfo.PrintMethodType != PrintMethodType.DirectPrint))
            {
                return PrintJobErrors.NoError;
            }
            bool isPreExistingMatchingPrintJob = false;
            if ((this._printProcessor != null))
            {
                // The existing job is reused only when the BiDi info, the options and the region
                // all compare equal with == to the cached ones. Any difference discards the old
                // processor and its cached inputs.
                if ((_supplySaverSetup_nativeBiDi == _nativeBiDi) &&
                    (_supplySaverSetup_options == options) &&
                    (_supplySaverSetup_region == region))
                {
                    isPreExistingMatchingPrintJob = true;
                }
                else
                {
                    UnSetupSupplySaver();
                }
            }

            if (isPreExistingMatchingPrintJob)
            {
                preAllocationCheckError = PrintJobErrors.NoError;
            }
            else
            {
                if ((this._printProcessor == null))
                {
                    // The processor is created with a fixed direct print processor ID. After
                    // UnSetupSupplySaver it is null again, so a fresh one is created here.
                    this._printProcessor = PrintProcessorFactory.CreateProcessor(Constants.Type1DirectPrintProcessorID);
                }
                preAllocationCheckError =
                   _printProcessor.CreateThePrintJob(options, region,
                       _nativeBiDi);

                // Success, or tiling with labels lost, caches the inputs for reuse. Every other
                // result tears the setup down, yet the error is still returned to the caller.
                if (preAllocationCheckError == PrintJobErrors.NoError ||
                    (preAllocationCheckError == PrintJobErrors.AllocationSuccessfulButLabelsLost && options.Tiling))
                {
                    _supplySaverSetup_nativeBiDi = _nativeBiDi;
                    _supplySaverSetup_options = options;
                    _supplySaverSetup_region = region;
                }
                else
                {
                    // Leaves _printProcessor null, so supply saver geometry is not available until
                    // a later setup succeeds.
                    UnSetupSupplySaver();
                }
            }

            // MakeSureSupplySaverSetupIsCurrent reads this result to decide whether to switch
            // supply saver mode off.
            return preAllocationCheckError;
        }

        /// <summary>
        /// Tear down supply saver and set everything to null, returning the
        /// preview control to its normal operating state.
        /// </summary>
        public void UnSetupSupplySaver()
        {
            // Clears the processor together with the cached inputs, so the next setup always
            // builds a new job.
            _printProcessor = null;
            _supplySaverSetup_nativeBiDi = null;
            _supplySaverSetup_options = null;
            _supplySaverSetup_region = null;
        }

        /// <summary>
        /// Reset the configuration in the supply saver if it is
        /// out of date with the current settings.
        /// </summary>
        public void MakeSureSupplySaverSetupIsCurrent()
        {
            // Called before every extent and offset calculation in these modes. It needs
            // _nativeOptions and _nativeRegion to be set, because SetupSupplySaverOrTiling throws
            // on either being null.
            if (_supplySaver || _isTiling)
            {
                PrintJobErrors preAllocationCheckError =
                   SetupSupplySaverOrTiling(_nativeOptions, _nativeRegion);

                // A failed setup switches supply saver off but leaves the tiling flag as it is.
                // Tiling that only lost labels is accepted.
                if ((preAllocationCheckError != PrintJobErrors.NoError) &&
                    (!(preAllocationCheckError == PrintJobErrors.AllocationSuccessfulButLabelsLost &&
                    _nativeOptions.Tiling)))
                {
                    UnSetupSupplySaver();
                    _supplySaver = false;
                }
            }
        }

        /// <summary>
        /// Refresh all the preview images using an arbitrary set of print options,
        /// instead of the default print options used originally.
        /// </summary>
        public void RefreshPreview(Dictionary<Design, PrintOptions> designPrintOptions, bool showSideTwo = false)
        {
            // Operate on INTERNAL CHILDREN ... labels that are realized.
            Dispatcher.Invoke(GetItemsControl);

            // The dispatcher call above has already cleared the items and _labelPreviews. Autosize
            // lengths are recomputed only when some preview has an override length and no region
            // changes a single label.
            if (PartInfo != null &&
                ShouldUpdateAutosizeLocations())
            {
                UpdateAllAutosizeLocations();
            }

            foreach (var design in designPrintOptions.Keys)
            {
                List<PrintLabelPreview> previewsInCurrentDesign;
                _designLabelPreviews.TryGetValue(design, out previewsInCurrentDesign);
                if (previewsInCurrentDesign != null)
                {
                    List<PrintLabelPreview> newPrintLabelPreviewList = new List<PrintLabelPreview>();
                    var printOptions = designPrintOptions[design];
                    // Leaving supply saver mode discards the job. The mode flags then come from
                    // this design's options, so with several designs the last one processed wins.
                    if (_supplySaver && !printOptions.SupplySaver)
                    {
                        UnSetupSupplySaver();
                    }
                    // Both flags are read later by CalculateExtent, CalcLabelOffset,
                    // ArrangeOverride and OnRender.
                    _supplySaver = printOptions.SupplySaver;
                    _isTiling = printOptions.Tiling;
                    // Each range is repeated Copies times over the 1-based labels StartLabel to
                    // EndLabel. Example: a range of 2 to 4 with 2 copies visits k = 1, 2, 3, 1, 2,
                    // 3, giving six previews.
                    foreach (PrintRange range in printOptions.PrintRanges)
                    {
                        for (int i = 0; i < range.Copies; ++i)
                        {
                            // k is the 0-based label number matched against
                            // LabelContent.LabelNumber.
                            for (int k = range.StartLabel - 1; k < range.EndLabel; ++k)
                            {
                                PrintLabelPreview labelPreview = null;
                                // Side one, or side two that duplicates side one, uses region
                                // index 0. Side two on its own uses region index 1, and among the
                                // matches it takes the last one.
                                if (!showSideTwo || (showSideTwo && printOptions.DuplicateDataOnSecondSide))
                                {
                                    // Side two is hidden or we should have side-two data.
                                    labelPreview = previewsInCurrentDesign
                                                  .FirstOrDefault(preview =>
                                                      preview.CurrentLabelContent.LabelNumber == k &&
                                                      design.Regions.IndexOf(preview.CurrentRegion) == 0);
                                }
                                else
                                {
                                    // If we are viewing side-two, only show the second page of label previews.
                                    labelPreview = previewsInCurrentDesign
                                                  .LastOrDefault(preview =>
                                                          preview.CurrentLabelContent.LabelNumber == k &&
                                                          design.Regions.IndexOf(preview.CurrentRegion) == 1);
                                }

                                if (labelPreview != null)
                                {
                                    // A new preview is built on the dispatcher thread, because WPF
                                    // elements belong to the thread that creates them. This
                                    // constructor does not take the minimum and maximum label
                                    // lengths.
                                    PrintLabelPreview refreshedLabelPreview = Dispatcher.Invoke<PrintLabelPreview>(delegate
                                    {
                                        return new PrintLabelPreview(
                                        labelPreview.CurrentLabelContent,
                                        labelPreview.CurrentRegion,
                                        labelPreview.PartInfo,
                                        _originalOutputOrientation);
                                    });
                                    refreshedLabelPreview.IsLayoutAcrossTerminalStripZones = labelPreview.IsLayoutAcrossTerminalStripZones;
                                    newPrintLabelPreviewList.Add(refreshedLabelPreview);
                                }
                                else
                                {
                                    // Use the empty preview.
                                    if (previewsInCurrentDesign.Any(preview => preview.CurrentLabelContent.LabelNumber == k))
                                    {
                                        // When the chosen side has no preview for this number, a
                                        // preview with the same number from any region supplies
                                        // the geometry. Its entities are cleared so the position
                                        // shows as blank.
                                        labelPreview = previewsInCurrentDesign
                                                      .FirstOrDefault(preview =>
                                                          preview.CurrentLabelContent.LabelNumber == k);

                                        PrintLabelPreview emptyLabel = Dispatcher.Invoke<PrintLabelPreview>(delegate
                                        {
                                            return new PrintLabelPreview(
                                            labelPreview.CurrentLabelContent.DeepClone(),
                                            labelPreview.CurrentRegion,
                                            labelPreview.PartInfo,
                                            _originalOutputOrientation);
                                        });
                                        emptyLabel.IsLayoutAcrossTerminalStripZones = labelPreview.IsLayoutAcrossTerminalStripZones;
                                        // Clears the entities on the DeepClone result rather than
                                        // on the content held in _designLabelPreviews.
                                        emptyLabel.CurrentLabelContent.LabelEntities.Clear();
                                        newPrintLabelPreviewList.Add(emptyLabel);
                                    }
                                }
                            }
                        }
                    }

                    // Reverse printing, or a mirrored side two, flips the order of this design's
                    // previews before they are appended.
                    if (printOptions.PrintLabelsInReverse || (showSideTwo && printOptions.PrintSide2As == Side2PrintType.Mirror))
                    {
                        newPrintLabelPreviewList.Reverse();
                    }

                    // Designs are appended one after another in dictionary key order, which sets
                    // their order in the flat display list.
                    _labelPreviews.AddRange(newPrintLabelPreviewList);
                }
            }



            // Invalidates on the UI thread so that the next measure pass realizes the new list.
            Dispatcher.Invoke(MakeVisibleLabelsShowUpToDate);
        }

        private ItemsControl GetItemsControl()
        {
            // Needs the panel to be the items host of an ItemsControl, because otherwise
            // GetItemsOwner gives no owner. Clearing the items and the flat list together keeps
            // item indices aligned with _labelPreviews.
            ItemsControl itemsControl = ItemsControl.GetItemsOwner(this);
            itemsControl.Items.Clear();
            _labelPreviews.Clear();
            return itemsControl;
        }

        private void MakeVisibleLabelsShowUpToDate()
        {
            // It only needs to update each label
            InvalidateVisual();
            InvalidateMeasure();
        }

        /// <summary>
        /// Refreshes the preview.
        /// </summary>
        /// <param name="printOptions">The print options.</param>
        /// <param name="isSideTwo">True to show Side 2 data in Side 1, even if Side 2 data is not duplicated on Side 1.</param>
        public void RefreshPreview(PrintOptions printOptions, bool isSideTwo = false)
        {
            // Replacing the native options also changes IsChicletPart and the inputs for the
            // supply saver job. The same options are then applied to every loaded design.
            _nativeOptions = printOptions;
            Dictionary<Design, PrintOptions> designPrintOptions = new Dictionary<Design, PrintOptions>();
            foreach (var design in _designLabelPreviews.Keys)
            {
                designPrintOptions.Add(design, printOptions);
            }
            RefreshPreview(designPrintOptions, isSideTwo);
        }

        /// <summary>
        /// Refreshes the preview.
        /// </summary>
        public void RefreshPreview()
        {
            // Operate on INTERNAL CHILDREN ... labels that are realized.
            ItemsControl itemsControl = ItemsControl.GetItemsOwner(this);
            // Item indices must match the rebuilt list, so the owner's items are cleared together
            // with _labelPreviews.
            itemsControl.Items.Clear();
            _labelPreviews.Clear();

            // Autosize lengths are recomputed only for continuous parts that already have an
            // override length.
            if (PartInfo != null && PartInfo.IsContinuous)
            {
                if (_designLabelPreviews.Any(x => x.Value.Any(z => z.CurrentLabelContent.OverrideLabelLength != null)))
                {
                    UpdateAllAutosizeLocations();
                }
            }

            // Makes one fresh preview for each source preview, in design order, without print
            // ranges, copies or side selection.
            foreach (Design design in _designLabelPreviews.Keys)
            {
                foreach (PrintLabelPreview originalLabelPreview in _designLabelPreviews[design])
                {
                    PrintLabelPreview clonedLabelPreview = new PrintLabelPreview(originalLabelPreview.CurrentLabelContent,
                    originalLabelPreview.CurrentRegion, originalLabelPreview.PartInfo, _originalOutputOrientation);
                    clonedLabelPreview.IsLayoutAcrossTerminalStripZones = originalLabelPreview.IsLayoutAcrossTerminalStripZones;
                    _labelPreviews.Add(clonedLabelPreview);
                }
            }
            // Measures right away with the current render size, so the new list is realized
            // without waiting for another invalidation.
            Measure(RenderSize);
        }

        /// <summary>
        /// Remove the current print preview grid.
        /// </summary>
        public void ClearPreview()
        {
            // With Designs null, measure, arrange and render skip all label work until a design is
            // loaded again.
            Designs = null;
            PartInfo = null;
            _designLabelPreviews.Clear();
            _labelPreviews.Clear();
            InvalidateVisual();
            InvalidateMeasure();
        }

        /// <summary>
        /// The ZoomToFitWindow method
        /// </summary>
        /// <param name="direction">Direction in which the Zoom to fit is to be performed</param>
        public void ZoomToFitWindow(ZoomToFitWindowDirection direction)
        {
            // Only records the direction. The fit itself happens in the next MeasureOverride and
            // is repeated on each later pass.
            m_ZoomToFitDirection = direction;
        }

        /// <summary>
        /// Zoom To Fit Window
        /// </summary>
        /// <param name="direction">Zoom To fit Window Direction</param>
        private void ZoomToFitWindowExecute(ZoomToFitWindowDirection direction)
        {
            if (direction != ZoomToFitWindowDirection.DoNotZoomToFitWindow)
            {
                // Zoom for each axis is viewport / extent * current ratio * 100. Example: viewport
                // width 800 and extent width 1600 at zoom 200 give 800 / 1600 * 2 * 100 = 100.
                int intZoomWidth = DEFAULT_ZOOM;
                int intZoomHeight = DEFAULT_ZOOM;

                // The extent is mapped back through the inverse LayoutTransform so that it is
                // compared with the viewport in the same space.
                Rect extentInPreviewSpace =
                    LayoutTransform.Inverse.TransformBounds(new Rect(_extent));

                // Check width and viewport width
                if (_viewport.Width != 0 && extentInPreviewSpace.Width != 0 && !Double.IsInfinity(_viewport.Width))
                {
                    // convert to int
                    intZoomWidth = (int)((_viewport.Width / extentInPreviewSpace.Width) * GetScaleRatio() * 100);
                }

                // Check height
                if (_viewport.Height != 0 && extentInPreviewSpace.Height != 0 && !Double.IsInfinity(_viewport.Height))
                {
                    // convert to int
                    intZoomHeight = (int)((_viewport.Height / extentInPreviewSpace.Height) * GetScaleRatio() * 100);
                }

                // check the ZoomWidth boundaries
                if (intZoomWidth < MinimumZoomFactor)
                {
                    // Both candidates are clamped to the zoom limits, because the zoom change
                    // callback throws on values out of range.
                    intZoomWidth = MinimumZoomFactor;
                }
                if (intZoomWidth > MaximumZoomFactor)
                {
                    intZoomWidth = MaximumZoomFactor;
                }

                // check the ZoomHeight boundaries
                if (intZoomHeight < MinimumZoomFactor)
                {
                    intZoomHeight = MinimumZoomFactor;
                }
                if (intZoomHeight > MaximumZoomFactor)
                {
                    intZoomHeight = MaximumZoomFactor;
                }

                // now which direction to fit
                if (direction == ZoomToFitWindowDirection.FitAcross)
                {
                    // fit across
                    PrintPreviewZoomFactor = intZoomWidth;
                }
                else if (direction == ZoomToFitWindowDirection.FitDown)
                {
                    // fit down
                    PrintPreviewZoomFactor = intZoomHeight;
                }
                else
                {
                    // fit across and down
                    if (intZoomWidth < intZoomHeight)
                    {
                        // Fitting in both directions takes the smaller zoom so that the whole
                        // extent fits on both axes.
                        PrintPreviewZoomFactor = intZoomWidth;
                    }
                    else
                    {
                        PrintPreviewZoomFactor = intZoomHeight;
                    }
                }
            }
        }


        /// <summary>
        /// Scrolls down within content after a user clicks the Down Arrow button.
        /// </summary>
        public void LineDown()
        {
            // Arrow buttons scroll by 10 units. SetVerticalOffset clamps the result into the
            // scrollable range.
            SetVerticalOffset(VerticalOffset + 10); ;
        }

        /// <summary>
        /// Scrolls left within content after a user clicks the Left Arrow button.
        /// </summary>
        public void LineLeft()
        {
            SetHorizontalOffset(HorizontalOffset - 10);
        }

        /// <summary>
        /// Scrolls right within content after a user clicks the Right Arrow button.
        /// </summary>
        public void LineRight()
        {
            SetHorizontalOffset(HorizontalOffset + 10);
        }

        /// <summary>
        /// Scrolls up within content after a user clicks the Up Arrow button.
        /// </summary>
        public void LineUp()
        {
            SetVerticalOffset(VerticalOffset - 10); ;
        }

        /// <summary>
        /// Forces content to scroll until the coordinate space of a System.Windows.Media.Visual object is visible.
        /// </summary>
        /// <param name="visual">A System.Windows.Media.Visual that becomes visible.</param>
        /// <param name="rectangle">A bounding rectangle that identifies the coordinate space to make visible.</param>
        /// <returns>A System.Windows.Rect that is visible.</returns>
        public Rect MakeVisible(Visual visual, Rect rectangle)
        {
            // Returns an empty Rect and leaves the offsets unchanged.
            return new Rect();
        }

        /// <summary>
        /// Scrolls down within content by 100 pixels.
        /// </summary>
        public void MouseWheelDown()
        {
            // The vertical wheel moves 100 units, while the horizontal wheel moves 10.
            SetVerticalOffset(VerticalOffset + 100);
        }

        /// <summary>
        /// Scrolls left within content by ten pixels.
        /// </summary>
        public void MouseWheelLeft()
        {
            SetHorizontalOffset(HorizontalOffset - 10);
        }

        /// <summary>
        /// Scrolls right within content by ten pixels.
        /// </summary>
        public void MouseWheelRight()
        {
            SetHorizontalOffset(HorizontalOffset + 10);
        }

        /// <summary>
        /// Scrolls up within content by 100 pixels.
        /// </summary>
        public void MouseWheelUp()
        {
            SetVerticalOffset(VerticalOffset - 100);
        }

        /// <summary>
        /// Scrolls down within content by one page.
        /// </summary>
        public void PageDown()
        {
            // Paging moves by one whole viewport, then clamps.
            SetVerticalOffset(VerticalOffset + _viewport.Height);
        }

        /// <summary>
        /// Scrolls left within content by one page.
        /// </summary>
        public void PageLeft()
        {
            SetHorizontalOffset(HorizontalOffset - _viewport.Width);
        }

        /// <summary>
        /// Scrolls right within content by one page.
        /// </summary>
        public void PageRight()
        {
            SetHorizontalOffset(HorizontalOffset + _viewport.Width);
        }

        /// <summary>
        /// Scrolls up within content by one page.
        /// </summary>
        public void PageUp()
        {
            SetVerticalOffset(VerticalOffset - _viewport.Height);
        }

        /// <summary>
        /// Sets the amount of horizontal offset.
        /// </summary>
        /// <param name="offset">The degree to which content is horizontally offset from the containing viewport</param>
        public void SetHorizontalOffset(double offset)
        {
            // A negative request, or content that fits in the viewport, gives offset 0. Otherwise
            // the offset is capped at extent - viewport. Example: extent 1000, viewport 400 and a
            // request of 700 give 600.
            if (offset < 0 || _viewport.Width >= _extent.Width)
            {
                offset = 0;
            }
            else
            {
                if (offset + _viewport.Width >= _extent.Width)
                {
                    offset = _extent.Width - _viewport.Width;
                }
            }

            // The offset has to be stored before the owner is notified, so that the ScrollViewer
            // reads the clamped value.
            _offset.X = offset;
            if (_scrollOwner != null) _scrollOwner.InvalidateScrollInfo();

            // The visual moves through the render transform, and CalcLabelOffset subtracts the
            // same offset from label positions.
            _scrollTransform.X = -offset;

            // A new offset changes which labels are visible, so measure must run again to realize
            // and remove children.
            InvalidateMeasure();
            this.InvalidateVisual();
        }

        /// <summary>
        /// Sets the amount of vertical offset.
        /// </summary>
        /// <param name="offset">The degree to which content is vertically offset from the containing viewport</param>
        public void SetVerticalOffset(double offset)
        {
            // Clamped the same way as SetHorizontalOffset, but along the height.
            if (offset < 0 || _viewport.Height >= _extent.Height)
            {
                offset = 0;
            }
            else
            {
                if (offset + _viewport.Height >= _extent.Height)
                {
                    offset = _extent.Height - _viewport.Height;
                }
            }

            _offset.Y = offset;
            if (_scrollOwner != null) _scrollOwner.InvalidateScrollInfo();

            _scrollTransform.Y = -offset;

            InvalidateMeasure();
            InvalidateVisual();
        }

        /// <summary>
        /// Arranges the content of a TilePanel.
        /// </summary>
        /// <param name="arrangeBounds">The size used to arrange the content.</param>
        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            // Skipped entirely after ClearPreview. The scale ratio is read once for all children.
            if (Designs != null)
            {
                double scaleRatio = GetScaleRatio();

                for (int i = 0; i < InternalChildren.Count; ++i)
                {
                    PrintLabelPreview child = Children[i] as PrintLabelPreview;

                    if (child != null)
                    {
                        // Maps the child's generator position back to its item index, which is
                        // also its index in _labelPreviews and the index for CalcLabelOffset.
                        int currentZoneIndex = ItemContainerGenerator.IndexFromGeneratorPosition(
                                new GeneratorPosition(i, 0));

                        // Position the label content to fit in scaled offset
                        Point eachLabelPoint = CalcLabelOffset(currentZoneIndex);

                        //Set the scale
                        var transformGroup = new TransformGroup();
                        // Labels are drawn at design size and scaled by the zoom ratio, so
                        // ArrangeOverride does not re-render them.
                        ScaleTransform scaleTransform = new ScaleTransform(scaleRatio, scaleRatio);
                        transformGroup.Children.Add(scaleTransform);
                        //Check if landscape is to be displayed as portrait
                        if (IsShowAllLandscapeOrientation && child.PartInfo.OutputOrientation == LabelOutputOrientation.PORTRAIT)
                        {
                            // Rotates by 90 degrees and then shifts right by the label height, so
                            // the rotated label stays at positive x.
                            var rotateTransform = new RotateTransform(90);
                            var translateTransform = new TranslateTransform(child.LabelSize.Height, 0);
                            transformGroup.Children.Add(rotateTransform);
                            transformGroup.Children.Add(translateTransform);
                        }
                        // Rotate so that it will display horizontally (as needed by chiclet printers)
                        else if (ShowPreviewOnRotatedTray)
                        {
                            // Rotates by 270 degrees for the rotated tray, then shifts down by the
                            // scaled part height so the label stays at positive y.
                            var rotateTransform = new RotateTransform(270);
                            var partHeightInDots = PartInfo.Height.PartDimensionInInches().InchesToDots() * scaleRatio;
                            var translateTransform = new TranslateTransform(0, partHeightInDots);
                            transformGroup.Children.Add(rotateTransform);
                          transformGroup.Children.Add(translateTransform);
                        }

                        child.RenderTransform = transformGroup;

                        // Show empty label outline
                        var emptyOutline = false;

                        // Supply saver previews draw a dashed outline around each label.
                        if (_supplySaver)
                        {
                            emptyOutline = true;
                        }

                        child.OutlineWithDashedRect(emptyOutline);

                        // Show background color for labels
                        Color labelBackgroundColor = Color.FromRgb(255, 255, 255);

                        // The tape colour is used only in supply saver or tiling mode while a
                        // print processor exists. Otherwise the first design's first region colour
                        // is used, then its first template region colour, then white.
                        if (_supplySaver || _isTiling)
                        {
                            if (_tapeColor != null && _printProcessor != null)
                            {
                                labelBackgroundColor = _tapeColor.BrushColor;
                            }
                            else
                            {
                                if (Designs != null &&
                                    Designs[0].Regions.Count > 0)
                                {
                                    labelBackgroundColor = Designs[0].Regions[0].BackColor;
                                }
                                else if (Designs != null &&
                                         Designs[0].TemplateRegions.Count > 0)
                                {
                                    labelBackgroundColor = Designs[0].TemplateRegions[0].BackColor;
                                }
                            }
                        }
                        else
                        {
                            if (Designs != null &&
                                Designs[0].Regions.Count > 0)
                            {
                                labelBackgroundColor = Designs[0].Regions[0].BackColor;
                            }
                            else if (Designs != null &&
                                     Designs[0].TemplateRegions.Count > 0)
                            {
                                labelBackgroundColor = Designs[0].TemplateRegions[0].BackColor;
                            }
                        }

                        // The first design decides the background for every child.
                        child.LabelBackground = labelBackgroundColor;

                        // We have to set the offset to zero before calling Arrange or we will
                        // break our Print Preview viewing
                        child.SetOriginOffset(new Point(0, 0));
                        child.Arrange(new Rect(eachLabelPoint, child.LabelSize));
                    }
                }
            }

            // Arranges the base panel with the extent when both extent dimensions are below
            // arrangeBounds.Height, and with the full bounds otherwise.
            if (_extent.Height < arrangeBounds.Height && _extent.Width < arrangeBounds.Height)
            {
                return base.ArrangeOverride(_extent);
            }
            else
            {
                return base.ArrangeOverride(arrangeBounds);
            }
        }

        /// <summary>
        /// Returns the size that the panel computes for use in laying out its children.
        /// </summary>
        /// <param name="availableSize">The available size that a parent object can give to
        /// the Tile panel.</param>
        protected override Size MeasureOverride(Size availableSize)
        {
            // Must run first, so that the viewport, the extent and the clamped offsets are current
            // before zoom-to-fit and visibility use them.
            UpdateScrollInfo(availableSize);

            // This code executes on property refresh
            // Check for ZoomToFitWindow
            ZoomToFitWindowExecute(m_ZoomToFitDirection);

            // The viewport starts at the origin because CalcLabelOffset already subtracts the
            // scroll offset. Visible labels are therefore the ones whose offset rectangles meet
            // this rectangle.
            Rect logicalViewport = LayoutTransform.Inverse.TransformBounds(
                new Rect(new Point(0, 0), _viewport));

            // Indices are produced in ascending order, and CleanupItems later removes every child
            // not in this list.
            List<int> listOfLabelsToRealize = GenerateListOfVisibleLabels(logicalViewport);

            if (Designs != null)
            {
                RealizeLabels(listOfLabelsToRealize);
            }

            // Children are measured with unlimited space, because placement and size come from
            // CalcLabelOffset and LabelSize, not from this panel's constraint.
            foreach (UIElement child in InternalChildren)
            {
                PrintLabelPreview labelPreviewChild = child as PrintLabelPreview;
                if (labelPreviewChild != null && _isTiling && _installedPart != null)
                {
                    labelPreviewChild.OutlineTiledOutput(_installedPart, _isTiling);
                }

                // Every child is measured, including ones that CleanupItems removes just after.
                child.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
            }

            // Removing children after realizing the new ones keeps any child that is still
            // visible, instead of generating it again.
            CleanupItems(listOfLabelsToRealize);

            // Fills all of the available space unless a dimension is unlimited, in which case the
            // base panel's measurement is returned.
            Size desiredSize = availableSize;
            if (availableSize.Height == Double.PositiveInfinity || availableSize.Width == Double.PositiveInfinity)
            {
                desiredSize = base.MeasureOverride(availableSize);
            }

            return desiredSize;
        }

        /// <summary>
        /// When overridden in a derived class, participates in rendering operations that are directed by the layout system.
        /// </summary>
        /// <param name="drawingContext">The drawing instructions for a specific element. This context is provided to the
        /// layout system.</param>
        protected override void OnRender(DrawingContext drawingContext)
        {
            // The border is the size of the extent and is drawn only when designs are loaded and
            // IsShowBorder is true.
            if (Designs != null &&
                IsShowBorder)
            {
                var boundary = new Rect(new Point(0, 0), new Size(_extent.Width, _extent.Height));

                // The panel background is made transparent on each render, so the rectangle below
                // is filled only in supply saver mode.
                Background = Brushes.Transparent;
                Brush visibleBackgroundBrush;
                // In supply saver mode with an installed part, the extent is filled with the tape
                // colour, or else with the first region colour, or else white.
                if (_supplySaver && _installedPart != null)
                {
                    Color backgroundColor = Color.FromRgb(255, 255, 255);
                    if (_tapeColor != null)
                    {
                        backgroundColor = _tapeColor.BrushColor;
                    }
                    else if (Designs != null &&
                             Designs[0].Regions.Count > 0)
                    {
                        backgroundColor = Designs[0].Regions[0].BackColor;
                    }
                    visibleBackgroundBrush = new SolidColorBrush(backgroundColor);
                    var scale = GetScaleRatio();
                }
                else
                {
                    visibleBackgroundBrush = Background;
                }
                // Drawn before base.OnRender with a 1-unit gray pen.
                drawingContext.DrawRectangle(visibleBackgroundBrush, new Pen(Brushes.Gray, 1), boundary);
            }

            base.OnRender(drawingContext);
        }

        #region Generate AutomationPeer for exposing methods availabe to be automated

        /// <summary>
        /// When overridden in a derived class, returns class-specific <see cref="T:System.Windows.Automation.Peers.AutomationPeer"/> subclass 
        /// to call UIAutomation requests when the Create AutomationPeer is called from elsewhere in the program.
        /// </summary>
        /// <remarks>
        /// As the PrintPreview is not a control class, and so has no default AutomationPeer 
        /// </remarks>
        /// <returns>
        /// The class-specific subclass of <see cref="T:System.Windows.Automation.Peers.AutomationPeer"/>.
        ///         </returns>
        protected override System.Windows.Automation.Peers.AutomationPeer OnCreateAutomationPeer()
        {
            // Gives automation clients a peer for this panel.
            return new PrintPreviewControlAutomationPeer(this);
        }
        #endregion

        #region Private methods

        private void CleanupItems(ICollection<int> listVisibleChildrenIndices)
        {
            // Walks backwards, so that removing a child does not shift the positions of the
            // children still to be checked.
            IItemContainerGenerator generator = ItemContainerGenerator;
            for (int i = InternalChildren.Count - 1; i >= 0; --i)
            {
                GeneratorPosition pos = new GeneratorPosition(i, 0);
                int index = generator.IndexFromGeneratorPosition(pos);

                // A child outside the visible list is removed both from the generator and from the
                // panel's children, so that the two stay in step.
                if (!listVisibleChildrenIndices.Contains(index))
                {
                    generator.Remove(pos, 1);
                    RemoveInternalChildRange(i, 1);
                }
            }
        }

        /// <summary>
        ///  Generate list of visible item indices
        /// </summary>
        /// <param name="logicalViewport">Logical Viewport of the preview</param>
        /// <returns>List of visible label indices</returns>
        private List<int> GenerateListOfVisibleLabels(Rect logicalViewport)
        {
            // Returns an empty list when there are no previews or when the label height works out
            // to zero or infinite.
            List<int> listVisibleLabelIndices = new List<int>();

            if (_labelPreviews.Count > 0)
            {
                double scaleRatio = GetScaleRatio();
                // An infinite ratio is replaced by 0, which makes the height fall back to the
                // default below.
                if (double.IsInfinity(scaleRatio))
                {
                    scaleRatio = 0;
                }
                // Sizes are in zoomed units, matching CalcLabelOffset and the viewport.
                double partHeightInDots = PartInfo.Height.PartDimensionInInches().InchesToDots() * scaleRatio;
                //Default to 10 if part height is not given to prevent divide by zero errors.
                if (partHeightInDots == 0)
                {
                    // A zero height is replaced by 10 inches in dots, so that the advance is never
                    // zero.
                    partHeightInDots = 10.0.InchesToDots();
                }

                double partWidthInDots;
                // Tiled output with an installed part uses the tiled width, which is rounded up to
                // whole widths of the installed supply.
                if (_isTiling && _installedPart != null)
                {
                    partWidthInDots = GetTiledOutputTotalPartHeight();
                }
                else
                {
                    partWidthInDots = PartInfo.Width.PartDimensionInInches().InchesToDots() * scaleRatio;
                }

                // Landscape output swaps the part dimensions, so each rectangle has the label's
                // on-screen shape.
                var labelBounds = PartInfo.OutputOrientation == LabelOutputOrientation.LANDSCAPE
                                     ? new Size(partHeightInDots, partWidthInDots)
                                     : new Size(partWidthInDots, partHeightInDots);


                // The vertical size of one label rectangle. A zero or infinite value skips the
                // scan.
                double advance = labelBounds.Height;

                if (advance != 0 &&
                    !double.IsPositiveInfinity(advance))
                {
                    if (PartInfo.OutputOrientation == LabelOutputOrientation.LANDSCAPE)
                    {
                        const int maxColumns = 10000;

                        // Landscape labels advance along x. The scan starts one column before the
                        // column under the viewport's left edge, and never before column 0.
                        int firstColumn = Math.Max(Convert.ToInt32(Math.Floor(logicalViewport.Left * scaleRatio / labelBounds.Width)) - 1, 0);

                        int lastColumn = maxColumns/PartInfo.ColumnsPerSheet;
                        if (!double.IsInfinity(logicalViewport.Bottom))
                        {
                            lastColumn =
                                Convert.ToInt32(Math.Ceiling((logicalViewport.Right / scaleRatio + HorizontalOffset) / labelBounds.Width));
                        }
                        // Example: first column 3 with 2 labels per column starts the scan at
                        // index 6.
                        int labelRangeBegin = firstColumn * PartInfo.ColumnsPerSheet;

                        int labelRangeEndFirst = _labelPreviews.Count;

                        // Continuous media and supply saver positions do not follow a fixed grid,
                        // so every preview is tested.
                        if (PartInfo.IsContinuous || _supplySaver)
                        {
                            // For continous media
                            labelRangeBegin = 0;
                            labelRangeEndFirst = _labelPreviews.Count;
                        }

                        // Each candidate is tested by building its rectangle from CalcLabelOffset
                        // and intersecting it with the viewport.
                        for (int counter = labelRangeBegin; counter < labelRangeEndFirst; ++counter)
                        {
                            Point labelOffset = CalcLabelOffset(counter);
                            var bounds =
                                new Rect(labelOffset, labelBounds);
                            if (logicalViewport.IntersectsWith(bounds))
                            {
                                listVisibleLabelIndices.Add(counter);
                            }
                        }
                    }
                    else
                    {
                        // Portrait labels advance along y, and the first row is floor(viewport top
                        // / label height), never below 0.
                        int firstRow = Math.Max(Convert.ToInt32(Math.Floor(logicalViewport.Top / advance)), 0);

                        int lastRow = 10000 / PartInfo.RowsPerSheet;
                        if (!double.IsInfinity(logicalViewport.Bottom))
                            lastRow = Convert.ToInt32(Math.Ceiling((logicalViewport.Bottom + VerticalOffset) / labelBounds.Height));

                        // The scan starts at the first row's first label index.
                        int labelRangeBegin = firstRow * PartInfo.RowsPerSheet;

                        // Example: viewport bottom 500, vertical offset 1000 and label height 300
                        // give lastRow = ceil(1500 / 300) = 5. With 2 columns the scan ends at
                        // min(12, count).
                        int labelRangeEnd = Math.Min((lastRow + 1) * PartInfo.ColumnsPerSheet, _labelPreviews.Count);

                        // Continuous and supply saver layouts test every preview, for the same
                        // reason as in the landscape branch.
                        if (PartInfo.IsContinuous || _supplySaver)
                        {
                            // For continous media
                            labelRangeBegin = 0;
                            labelRangeEnd = _labelPreviews.Count;
                        }

                        for (int counter = labelRangeBegin; counter < labelRangeEnd; ++counter)
                        {
                            Point labelOffset = CalcLabelOffset(counter);
                            var bounds =
                                new Rect(labelOffset, labelBounds);
                            if (logicalViewport.IntersectsWith(bounds))
                            {
                                listVisibleLabelIndices.Add(counter);
                            }
                        }
                    }
                }
            }

            return listVisibleLabelIndices;
        }

        /// <summary>
        /// It realizes labels that belong in that zone.
        /// </summary>
        /// <param name="visibleLabelIndices">List of indices.</param>
        private IEnumerable<PrintLabelPreview> RealizeLabels(List<int> visibleLabelIndices)
        {
            // Collects the realized previews in index order. Indices whose item is not a
            // PrintLabelPreview are left out.
            List<PrintLabelPreview> listLabelPreviews = new List<PrintLabelPreview>();

            ItemsControl itemsControl = ItemsControl.GetItemsOwner(this);

            if (visibleLabelIndices.Count > 0)
            {
                foreach (int labelIndex in visibleLabelIndices)
                {
                    PrintLabelPreview labelPreview = RealizeLabelPreview(itemsControl, labelIndex);
                    if (labelPreview != null)
                    {
                        listLabelPreviews.Add(labelPreview);
                    }
                }
            }

            return listLabelPreviews;
        }

        private PrintLabelPreview RealizeLabelPreview(ItemsControl itemsControl, int labelIndex)
        {
            // Returns the item placed at labelIndex, or null when _labelPreviews has no entry
            // there.
            PrintLabelPreview labelPreview = null;
            UIElementCollection children = InternalChildren;
            IItemContainerGenerator generator = ItemContainerGenerator;
            // A placeholder object is needed because Items.Add is given a value that is replaced
            // straight away.
            object placeholder = new object();

            // grow the items collection so that it is the size of our labels list
            while (itemsControl.Items.Count <= labelIndex)
            {
                // Grows the items collection one null slot at a time until labelIndex exists.
                itemsControl.Items.Add(placeholder);
                itemsControl.Items[itemsControl.Items.Count - 1] = null;
            }

            // the items list already contains an indicated label, use that instead of the one we've created ourselves
            if (labelIndex < itemsControl.Items.Count &&
                itemsControl.Items[labelIndex] == null &&
                _labelPreviews.Count > labelIndex)
            {
                // An empty slot is filled with the preview itself. Because items that are
                // UIElements serve as their own containers, the generator returns that same
                // preview.
                itemsControl.Items[labelIndex] = _labelPreviews[labelIndex];
            }

            labelPreview = itemsControl.Items[labelIndex] as PrintLabelPreview;

            // Ask the ItemContainerGenerator where we have to add the new child  
            GeneratorPosition position = generator.GeneratorPositionFromIndex(labelIndex);
            // An Offset of 0 means the item is already realized at Index. Otherwise the new child
            // goes after the realized child at Index. Example: position (2, 1) inserts at child 3.
            int childIndex = (position.Offset == 0) ? position.Index : position.Index + 1;

            // Insert the visible labels in this virtualizingPanel in the right order  
            // This is needed if a new child instance has to be inserted AFTER we have lost track of other children instances.  
            // This situation happens when the user has scrolled the view far enough so that the current instances are recycled.  
            using (generator.StartAt(position, GeneratorDirection.Forward, true))
            {
                bool newlyRealized;

                // The newly realized container is inserted at childIndex so that children stay in
                // item order, then prepared. A container that already exists is only prepared
                // again.
                var p = generator.GenerateNext(out newlyRealized) as UIElement;
                if (p != null)
                {
                    if (newlyRealized)
                    {
                        // An insertion point past the end appends the child.
                        if (childIndex >= children.Count)
                        {
                            AddInternalChild(p);
                        }
                        else
                        {
                            InsertInternalChild(childIndex, p);
                        }
                        generator.PrepareItemContainer(p);
                    }
                    else
                    {
                        generator.PrepareItemContainer(p);
                    }
                }
            }
            return labelPreview;
        }

        /// <summary>
        /// Calculates the offset where the label should be placed.
        /// </summary>
        /// <param name="index">Index of the label.</param>
        /// <returns>Offset of the label</returns>
        ///
        public virtual Point CalcLabelOffset(int index)
        {
            // Grid position comes from the flat index. Example: index 7 with 3 columns gives row 2
            // and column 1.
            int columns = PartInfo.ColumnsPerSheet;

            // Each label position
            int labelRow = index / columns;
            int labelCol = index % columns;
            double advanceHoriz = 0;
            double advanceVert = 0;
            double scaleRatio = GetScaleRatio();

            // Refreshes the print job before supply saver positions are read from it, and may
            // switch supply saver off.
            if (_supplySaver || _isTiling)
            {
                MakeSureSupplySaverSetupIsCurrent();
            }

            if (PartInfo.OutputOrientation == LabelOutputOrientation.LANDSCAPE)
            {
                // Supply saver positions come from the print job within the sheet, multiplied by
                // 96. No margins or gaps are added afterwards.
                if (_supplySaver)
                {
                    // We alwyas use the native print engine for the supply saver
                    float x = 0.0F;
                    float y = 0.0F;
                    // Landscape passes y before x, so the job's coordinates come back with their
                    // axes swapped.
                    _printProcessor.GetLabelLocationFromThePrintJob(index, true, // Yes we want the locations within the sheet
                        ref y, ref x);
                    advanceHoriz = x * 96;
                    advanceVert = y * 96;
                }
                else
                {
                    if (PartInfo.IsContinuous)
                    {
                        // Continuous landscape labels follow each other along x, so each position
                        // is the sum of the widths of all earlier previews.
                        for (int counter = 0; counter < index; ++counter)
                        {
                            advanceHoriz += _labelPreviews[counter].LabelSize.Width;
                        }
                        // Each column is one part width down, or one tiled width when tiling onto
                        // an installed part.
                        if (_isTiling && _installedPart != null)
                        {
                            advanceVert = GetTiledOutputTotalPartHeight() * labelCol;
                        }
                        else
                        {
                            advanceVert = labelCol *
                                          PartInfo.Width.PartDimensionInInches().InchesToDots();
                        }
                    }
                    else
                    {
                        // Cut landscape fills RowsPerSheet positions along x, then moves to the
                        // next row of ColumnsPerSheet, then to the next sheet. Example:
                        // RowsPerSheet 4, ColumnsPerSheet 2 and index 9 give row 0 and column 1 on
                        // sheet 1.
                        columns = PartInfo.RowsPerSheet;

                        labelRow = index / columns % PartInfo.ColumnsPerSheet;
                        labelCol = index % columns;

                        advanceVert = labelRow * PartInfo.Width.PartDimensionInInches().InchesToDots();
                        // For that example the horizontal advance is (1 * 4 * Height + 1 *
                        // Height), that is 5 part heights, in raw units before the conversion to
                        // dots.
                        advanceHoriz += (index / (columns * PartInfo.ColumnsPerSheet) * (columns * PartInfo.Height) +
                                        labelCol * PartInfo.Height).PartDimensionInInches().InchesToDots();
                    }
                }
            }
            else
            {
                // In portrait, the job location's x and y are used unswapped.
                if (_supplySaver)
                {
                    float x = 0.0F;
                    float y = 0.0F;
                    _printProcessor.GetLabelLocationFromThePrintJob(index, true, // Yes we want the locations within the sheet
                       ref x, ref y);
                    advanceHoriz = x * 96;
                    advanceVert = y * 96;
                }
                else
                {
                    if (PartInfo.IsContinuous)
                    {
                        
                        if (_isTiling && _installedPart != null)
                        {
                            advanceHoriz = GetTiledOutputTotalPartHeight() * labelCol;
                        }
                        else
                        {
                            advanceHoriz = labelCol * PartInfo.Width.PartDimensionInInches().InchesToDots();
                        }
                        for (int counter = 0; counter < index; ++counter)
                        {
                            advanceVert += _labelPreviews[counter].LabelSize.Height;
                        }
                    }
                    else
                    {
                        // A plain grid: column times part width across, row times part height
                        // down.
                        advanceHoriz = labelCol * PartInfo.Width.PartDimensionInInches().InchesToDots();
                        advanceVert += labelRow * PartInfo.Height.PartDimensionInInches().InchesToDots();
                    }
                }
            }

            // Supply saver locations already come from the print job, so only computed positions
            // get margins and gaps here.
            if (!_supplySaver)
            {
                // in order, return the underlying horizontal
                // and vertical label dimension of the first
                if ((_originalOutputOrientation == LabelOutputOrientation.PORTRAIT && _originalOutputOrientation == PartInfo.OutputOrientation)
                    || (_originalOutputOrientation == LabelOutputOrientation.LANDSCAPE && PartInfo.OutputOrientation == LabelOutputOrientation.PORTRAIT))
                {
                    // Same-axis layout: one leading margin, then one gap for each column or row
                    // before this label.
                    advanceHoriz += (PartInfo.MarginLeft.PartDimensionInInches().InchesToDots());
                    advanceVert += (PartInfo.MarginTop.PartDimensionInInches().InchesToDots());

                    // Add label gaps
                    advanceHoriz += PartInfo.GapHorizontal.PartDimensionInInches().InchesToDots() * labelCol;
                    advanceVert += PartInfo.GapVertical.PartDimensionInInches().InchesToDots() * labelRow;
                }
                else
                {
                    // On the swapped axis the leading margin grows with the sheet number:
                    // MarginTop + MarginTop * sheet * 2, so sheet 1 starts after 3 times
                    // MarginTop. The gap term adds a full sheet of vertical gaps for each earlier
                    // sheet.
                    advanceHoriz += ((PartInfo.MarginTop + ((PartInfo.MarginTop * (index / (columns * PartInfo.ColumnsPerSheet) * 2))))).PartDimensionInInches().InchesToDots();
                    advanceVert += (PartInfo.MarginLeft.PartDimensionInInches().InchesToDots());

                    // Add label gaps
                    advanceHoriz += (index / (columns * PartInfo.ColumnsPerSheet) * PartInfo.GapVertical * (PartInfo.RowsPerSheet) + PartInfo.GapVertical * labelCol).PartDimensionInInches().InchesToDots();
                    // Horizontal gaps run down the swapped axis, one per row before this label.
                    advanceVert += PartInfo.GapHorizontal.PartDimensionInInches().InchesToDots() * labelRow;
                }
            }

            // Scales to the zoom and then removes the scroll offset, so the result is in the same
            // coordinates as the viewport rectangle that starts at the origin.
            Point offsetPos = new Point
            (
                (advanceHoriz) * scaleRatio - _offset.X,
                (advanceVert) * scaleRatio - _offset.Y
            );
            return offsetPos;
        }

        /// <summary>
        /// Does nothing when no designs are loaded. Otherwise it clamps both offsets exactly as the
        /// scroll setters do, and notifies the owner once if anything changed.
        /// </summary>
        private void UpdateScrollInfo(Size availableSize)
        {
            if (Designs != null)
            {
                bool offsetChanged = false;
                var scaleRatio = GetScaleRatio();

                var viewport = new Size(availableSize.Width, availableSize.Height);

                // See if the extent (the scrollable size) changed
                if (viewport != _viewport)
                {
                    // Changes in the available size become the new viewport used for clamping and
                    // page scrolling.
                    _viewport = viewport;
                    offsetChanged = true;
                }

                var extent = CalculateExtent();

                if (extent != _extent)
                {
                    _extent = extent;
                    offsetChanged = true;
                }

                // Content that fits resets the offset to 0. An offset past the end is pulled back
                // to extent - viewport, which keeps the last viewport of content in view after
                // zoom or resize.
                if (_offset.X < 0 || _viewport.Width >= _extent.Width)
                {
                    _offset.X = 0;
                    _scrollTransform.X = -_offset.X;
                    offsetChanged = true;
                }
                else
                {
                    if (_offset.X + _viewport.Width >= _extent.Width)
                    {
                        _offset.X = _extent.Width - _viewport.Width;
                        _scrollTransform.X = -_offset.X;
                        offsetChanged = true;
                    }
                }

                // Applies the same clamp on the vertical axis.
                if (_offset.Y < 0 || _viewport.Height >= _extent.Height)
                {
                    _offset.Y = 0;
                    _scrollTransform.Y = -_offset.Y;
                    offsetChanged = true;
                }
                else
                {
                    if (_offset.Y + _viewport.Height >= _extent.Height)
                    {
                        _offset.Y = _extent.Height - _viewport.Height;
                        _scrollTransform.Y = -_offset.Y;
                        offsetChanged = true;
                    }
                }

                // The owner is notified only when something changed.
                if (offsetChanged && ScrollOwner != null)
                {
                    ScrollOwner.InvalidateScrollInfo();
                }
            }
        }

        protected double GetScaleRatio()
        {
            // Example: a zoom of 150 gives a ratio of 1.5.
            return PrintPreviewZoomFactor / 100.0;
        }

        private void UpdateAllAutosizeLocations()
        {
            // Each design gets its own autosize lengths. The first preview of the design supplies
            // the orientation and the minimum and maximum lengths.
            foreach (Design design in _designLabelPreviews.Keys)
            {
                // First() cannot fail here, because a design becomes a key only when a preview is
                // added for it.
                var label = _designLabelPreviews[design].First();
                var autosizeShapeLocations = new Dictionary<int, double>();

                foreach (var region in design.Regions)
                {
                    foreach (var lc in region.LabelContents)
                    {
                        if (!autosizeShapeLocations.ContainsKey(lc.LabelNumber))
                        {
                            autosizeShapeLocations.Add(lc.LabelNumber, 0.0);
                        }
                        // For each content, the label length is the closest shape start, clamped
                        // to at least 0, plus the farthest shape end. Shapes from 0.5 to 2.0
                        // inches give 0.5 + 2.0 = 2.5.
                        double distanceToExtentInInches = 0; //The distance from zero to the end of the far shape
                        double distanceMax = double.PositiveInfinity;

                        // A content with no entities has closest start 0 and farthest end 0, which
                        // gives length 0 before the minimum is applied.
                        if (lc.LabelEntities.Count == 0)
                        {
                            distanceMax = 0;
                        }

                        foreach (EntityBase entity in lc.LabelEntities)
                        {
                            CalculateShapePositions(entity, label, ref distanceMax, ref distanceToExtentInInches);
                        }

                        // A shape before the label start does not shorten the length.
                        if (distanceMax < 0) //minimum is at zero, can't have a shape before that position
                        {
                            distanceMax = 0;
                        }

                        // When every renderer fails, the closest start stays infinite, the length
                        // is infinite, and nothing is stored for this content.
                        double labelLength = distanceMax + distanceToExtentInInches;

                        // Limits of 0 or less count as undefined. Example: with MinLabelLength
                        // 1.0, a length of 0.4 becomes 1.0.
                        if (label.MinLabelLength > 0 && labelLength < label.MinLabelLength)
                        {
                            labelLength = label.MinLabelLength;
                        }

                        if (label.MaxLabelLength > 0 && labelLength > label.MaxLabelLength && !double.IsInfinity(labelLength))
                        {
                            labelLength = label.MaxLabelLength;
                        }

                        // With several regions the longest finite length for a label number wins,
                        // so all sides share one length.
                        if (!Double.IsInfinity(labelLength))
                        {
                            if (autosizeShapeLocations[lc.LabelNumber] < labelLength)
                            {
                                autosizeShapeLocations[lc.LabelNumber] = labelLength;
                            }
                        }
                    }
                }

                // Non line-mode designs, or landscape output, give every content its own computed
                // length, converted to ten-thousandths.
                if (!design.IsLineMode() ||
                    PartInfo.OutputOrientation == LabelOutputOrientation.LANDSCAPE)
                {
                    // Use the farthest shape position
                    foreach (var region in design.Regions)
                    {
                        foreach (LabelContent lc in region.LabelContents)
                        {
                            lc.OverrideLabelLength = autosizeShapeLocations[lc.LabelNumber].PartDimensionInTenThousandths();
                        }
                    }
                }
                else
                {
                    // Use the farthest shape position that corresponds to the top-left shape across the entire preview <-- Suppress autosize localization
                    foreach (var region in design.Regions)
                    {
                        // Portrait line mode takes the override of a region's last content and
                        // copies it to every content in that region without one. This happens only
                        // when the region has more than two contents.
                        var firstLabel = region.LabelContents.LastOrDefault();

                        if (firstLabel != null &&
                            region.LabelContents.Count > 2)
                        {
                            var overrideSize = firstLabel.OverrideLabelLength;
                            // Contents that already have an override keep it.
                            foreach (var lc in region.LabelContents.Where(l => !l.OverrideLabelLength.HasValue))
                            {
                                lc.OverrideLabelLength = overrideSize;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This method calculates the far position of the shape in inches.
        /// </summary>
        /// <param name="entity">Entity Base.</param>
        /// <param name="furthestShapePositionInInches">Output position of the shape</param>
        private void CalculateShapePositions(EntityBase entity, PrintLabelPreview preview, ref double closestShapePositionInInches, ref double furthestShapePositionInInches)
        {
            // Measures one entity's bounds along the feed axis and widens the running
            // closest-start and farthest-end values that the caller passes by reference.
            var innerRenderer = RendererFactory.GetRenderer(entity.TypeId);
            try
            {
                // Bounds come in dots and are converted to inches, the unit of the label length
                // limits.
                var bounds = innerRenderer.CalculateBounds(entity, true).DotsToInches();
                bool isLandscape = preview.PartInfo.OutputOrientation == LabelOutputOrientation.LANDSCAPE;
                // Landscape labels feed along x, so their left edge and width are used. Portrait
                // labels use top and height.
                double shapeStartInInches = isLandscape ? bounds.Left : bounds.Top;
                double lengthOfShapeInInches = isLandscape ? bounds.Width : bounds.Height;

                if (shapeStartInInches < closestShapePositionInInches)
                {
                    closestShapePositionInInches = shapeStartInInches;
                }

                if (shapeStartInInches + lengthOfShapeInInches > furthestShapePositionInInches)
                {
                    furthestShapePositionInInches = shapeStartInInches + lengthOfShapeInInches; // Move the boundary for the continuous label preview zone
                }
            }
            catch (Exception ex) // We want to catch everything.
            {
                // A failure is logged and the entity is skipped, leaving both running values
                // unchanged.
                ProxyLogger.Instance.Debug(ex);
            }
        }

        private bool IsInkjetWithBackgroundColor(string driverName, Region region)
        {
            // Only enhanced colour inkjet drivers can need a preview for a background colour
            // alone.
            if (!PrintEngine.Printing.Common.IsEnhancedColorFeatureInkjetPrinter(driverName))
            {
                return false; 
            }
            // A non-white region background is enough for a preview.
            if (region.BackColor != Colors.White)
            {
                return true;
            }
            // Zones that are fully transparent or white do not count as having a background
            // colour.
            if (PartInfo.Zones.Any(x => x.BackColor != Color.FromArgb(0, 0, 0, 0) && x.BackColor != Colors.White))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Calculates the total part height, which may support additional strips.
        /// </summary>
        /// <returns></returns>
        private double GetTiledOutputTotalPartHeight()
        {
            // Rounds the part width up to a whole number of installed supply widths. Example: part
            // width 1.5 on installed width 1.0 gives multiple 2.
            int multiple = (int)Math.Ceiling(((double)PartInfo.Width / _installedPart.Width));
            // Writes the rounded width back into PartInfo, so later extent and position
            // calculations also use the tiled width.
            PartInfo.Width = _installedPart.Width * multiple;

            // The result is in zoomed units.
            return PartInfo.Width.PartDimensionInInches().InchesToDots() * GetScaleRatio();
        }

        /// <summary>
        /// Whenever the ZoomFactor Changes, this method is invoked
        /// </summary>
        private void PrintPreviewControl_ZoomFactorChanged(object sender, EditorPropertyChangedEventArgs e)
        {
            // Zoom changes the extent and all label offsets, so both layout and drawing must run
            // again.
            InvalidateMeasure();
            InvalidateVisual();
        }

        private void DumpGeneratorContent()
        {
            IItemContainerGenerator generator = ItemContainerGenerator;
            ItemsControl itemsControl = ItemsControl.GetItemsOwner(this);

            // Writes each item's generator position to the console.
            Console.WriteLine("Generator positions: ");
            for (int index = 0; index < itemsControl.Items.Count; ++index)
            {
                GeneratorPosition position = generator.GeneratorPositionFromIndex(index);
                Console.WriteLine("Item index=" + index + ", Generator position: index=" + position.Index + ", offset =" + position.Offset);
            }
            Console.WriteLine();
        }

        private bool ShouldUpdateAutosizeLocations()
        {
            bool hasAutoResize = false;

            // Returns false as soon as any preview's region changes a single label. Otherwise it
            // returns true if some content already has an override length.
            foreach (var labelPreview in _designLabelPreviews.Values.SelectMany(v => v))
            {
                if (labelPreview.CurrentRegion.ChangeSingleLabel)
                {
                    return false;
                }
                if (!hasAutoResize)
                {
                    if (labelPreview.CurrentLabelContent.OverrideLabelLength != null)
                    {
                        hasAutoResize = true;
                    }
                }
            }

            return hasAutoResize;
        }



        #endregion


    }
}
