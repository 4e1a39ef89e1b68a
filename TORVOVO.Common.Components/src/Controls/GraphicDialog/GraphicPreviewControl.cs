/*
 * Lays out a vertically scrolling, virtualizing panel of graphic categories, each shown as a
 * GraphicCategoryDropDown holding rows of thumbnails. LoadGraphics filters the categories of one
 * graphic type by category name, regulatory standard and search text, and stores those filters in
 * fields. On each measure pass UpdateScrollInfo recomputes the extent through CalculateExtent,
 * which also fills CategoryRectanglePositions with one rectangle per category. The categories
 * whose rectangle meets the scrolled viewport are then realized as children through the item
 * container generator, and ArrangeOverride places each child at its category's rectangle.
 * Scrolling moves a TranslateTransform by the negated, clamped offset instead of moving the
 * children.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace TORVOVO.Common.Components.Controls.GraphicDialog
{
    public class GraphicPreviewControl : VirtualizingPanel, IScrollInfo
    {
        /// <summary>
        /// Pixel heights that CalculateExtent stacks per category: every category with
        /// subcategories gets one separator and one name line, and every thumbnail row takes the
        /// box plus the margin, so three rows add 3 * (80 + 16) = 288.
        /// </summary>
        private const int CATEGORY_NAME_HEIGHT = 30;
        private const int SUBCATEGORY_NAME_HEIGHT = 20;
        private const int SEPARATOR_LINE_HEIGHT = 18;
        private const int BOUNDING_BOX_DIMENSION = 80;
        private const int MARGINS_BETWEEN_THUMBNAILS = 16;
        /// <summary>
        /// Search mode uses 7 thumbnails per row and a 750 wide extent; normal mode uses 5 and 500.
        /// LoadGraphics picks the row count and CalculateExtent picks the width.
        /// </summary>
        private const int NORMAL_MAX_NUMBER_GRAPHICS_PER_ROW = 5;
        private const int SEARCH_ONLY_MAX_NUMBER_GRAPHICS_PER_ROW = 7;
        private const int NORMAL_EXTENT_WIDTH = 500;
        private const int SEARCH_ONLY_EXTENT_WIDTH = 750;

        /// <summary>
        /// Sentinel ids meaning all regulatory standards and all subcategories; a match against
        /// them turns off filtering on that dimension in LoadGraphics, NumberOfRowsInSubcategory
        /// and RealizeGraphicCategories.
        /// </summary>
        private readonly Guid ALL_REGULATORYSTANDARDS_ID = new Guid("9593CE71-3BB1-4ECE-AAE4-0BE512A8E392");
        private readonly Guid ALL_SUBCATEGORIES_ID = new Guid("e049d528-bb37-4640-85ed-2f8359e7560f");

        /// <summary>
        /// Filter state copied in at the end of LoadGraphics and read by row counting and
        /// realization on later measure passes.
        /// </summary>
        private GraphicControl _graphicControl;
        private int _maxNumberGraphicsPerRow;
        private GraphicManager.RegulatoryStandard _regulatoryStandard;
        private GraphicManager.ManageGraphics _manageGraphics;
        private string _colorType;
        private string _searchValue;
        /// <summary>
        /// One rectangle per entry in Categories, in the same order, rebuilt by CalculateExtent;
        /// ArrangeOverride and GenerateListOfVisibleGraphicCategories look rectangles up by
        /// category index.
        /// </summary>
        private List<Rect> _categoryRectanglePositions;
        /// <summary>
        /// Total scrollable size from CalculateExtent, compared against the viewport whenever an
        /// offset is clamped.
        /// </summary>
        private Size _extent;

        /// <summary>
        /// These setters only store a new value; they raise no notification and request no layout,
        /// so a change takes effect on the next measure pass, such as the one RefreshPreview
        /// requests.
        /// </summary>
        protected GraphicControl GraphicControl
        {
            get { return _graphicControl; }
            set
            {
                if (_graphicControl == value) return;
                _graphicControl = value;
            }
        }

        protected int MaxNumberGraphicsPerRow
        {
            get { return _maxNumberGraphicsPerRow; }
            set
            {
                if (_maxNumberGraphicsPerRow == value) return;
                _maxNumberGraphicsPerRow = value;
            }
        }

        protected GraphicManager.RegulatoryStandard RegulatoryStandard
        {
            get { return _regulatoryStandard; }
            set
            {
                if (_regulatoryStandard == value) return;
                _regulatoryStandard = value;
            }
        }

        protected GraphicManager.ManageGraphics ManageGraphics
        {
            get { return _manageGraphics; }
            set
            {
                if (_manageGraphics == value) return;
                _manageGraphics = value;
            }
        }

        protected string ColorType
        {
            get { return _colorType; }
            set
            {
                if (_colorType == value) return;
                _colorType = value;
            }
        }

        protected string SearchValue
        {
            get { return _searchValue; }
            set
            {
                if (_searchValue == value) return;
                _searchValue = value;
            }
        }

        public List<Rect> CategoryRectanglePositions
        {
            get
            {
                return _categoryRectanglePositions;
            }
            set
            {
                if (value != _categoryRectanglePositions)
                    _categoryRectanglePositions = value;
            }
        }

        /// <summary>
        /// Starts with empty filters and a ManageGraphics built from null. Categories stays null
        /// until LoadGraphics, and the layout methods skip their work while it is null. The
        /// TranslateTransform becomes the RenderTransform so that scrolling shifts the whole panel.
        /// </summary>
        public GraphicPreviewControl()
        {
            _categoryRectanglePositions = new List<Rect>();
            _renderedCategoryDropDowns = new List<GraphicCategoryDropDown>();
            _colorType = string.Empty;
            _manageGraphics = new GraphicManager.ManageGraphics(null);
            _regulatoryStandard = new GraphicManager.RegulatoryStandard();
            _searchValue = string.Empty;

            _extent = new Size(0, 0);
            _viewport = new Size(0, 0);

            _scrollTransform = new TranslateTransform();
            RenderTransform = _scrollTransform;
        }

        /// <summary>
        /// Places each realized drop-down at the rectangle computed for its category. The child is
        /// matched by name: counter ends at the index of the first category in Categories with the
        /// same CategoryName, which is also its index in CategoryRectanglePositions because both
        /// lists share order. For example, a child named like the third category gets rectangle 2.
        /// Children that are not drop-downs are skipped.
        /// </summary>
        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            if (this.Categories != null)
            {
                for (int i = 0; i < this.InternalChildren.Count; i++)
                {

                    var categoryChild = this.Children[i] as GraphicCategoryDropDown;
                    if (categoryChild == null)
                    {
                        continue;
                    }

                    int counter = 0;
                    foreach (var graphicCategory in Categories)
                    {
                        if (graphicCategory.CategoryName == categoryChild.CategoryName)
                            break;

                        counter++;
                    }
                    var position = CategoryRectanglePositions[counter].TopLeft;
                    var size = CategoryRectanglePositions[counter].Size;

                    categoryChild.Arrange(new Rect(position, size));
                }
            }
            return base.ArrangeOverride(arrangeBounds);
        }

        /// <summary>
        /// Runs the virtualization cycle in order: scroll metrics and category rectangles first,
        /// then the visibility test that reads those rectangles, then realization of the visible
        /// categories, then a measure of every child with unlimited size so each drop-down takes
        /// its natural size.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            // Update the viewport; if the viewport has changed too update the scroll info
            // and invalidate the scroll info so the scroll bars will appear correctly
            UpdateScrollInfo(availableSize);

            // Determine the visible range in logical (not pixel) units
            Rect logicalViewport = LayoutTransform.Inverse.TransformBounds(new Rect(new Point(0, 0), _viewport));

            // Get the list of visible collection view groups
            List<int> visibleGraphicCategories = GenerateListOfVisibleGraphicCategories(logicalViewport);

            // Recycle (generate and add to the children collection) the visible
            // collection view groups
            if (visibleGraphicCategories != null && GraphicControl != null)
            {
                // GraphicControl is needed because realization reads its selected subcategory and
                // builds thumbnails through it; before LoadGraphics it is null and nothing is
                // realized.
                RealizeGraphicCategories(visibleGraphicCategories);
            }

            // Measure each child so the panel will be sized correctly for the 
            // extant children
            for (int i = 0; i < InternalChildren.Count; i++)
            {
                InternalChildren[i].Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            }

            // If we are infinitely sized in either dimension that replace
            // the availableSize with our own calculate estimate
            Size finalMeasureSize = availableSize;
            // A finite available size is returned unchanged, so the panel takes whatever its
            // ScrollViewer offers; only an infinite dimension falls back to the base result.
            if (availableSize.Height == double.PositiveInfinity || availableSize.Width == double.PositiveInfinity)
                finalMeasureSize = base.MeasureOverride(availableSize);
            return finalMeasureSize;
        }

        /// <summary>
        /// Records the new viewport and extent and clamps the vertical offset into the range 0 to
        /// extent minus viewport, telling the ScrollOwner to re-read its values when anything
        /// changed. Example: extent 1000, viewport 400 and offset 700 give 700 + 400 &gt;= 1000, so
        /// the offset becomes 600 and the transform Y becomes -600. Only the vertical offset is
        /// clamped here; the horizontal one is clamped in SetHorizontalOffset.
        /// </summary>
        private void UpdateScrollInfo(Size availableSize)
        {
            if (this.Categories != null)
            {
                // See if the viewport has changed
                bool invalidateScrollInfo = false;

                Size newViewport = new Size(availableSize.Width, availableSize.Height);

                if (newViewport != _viewport)
                {
                    _viewport = newViewport;
                    invalidateScrollInfo = true;
                }

                // CalculateExtent also rebuilds CategoryRectanglePositions, so this call has to
                // come before GenerateListOfVisibleGraphicCategories in MeasureOverride.
                Size newExtent = CalculateExtent();
                if (newExtent != _extent)
                {
                    _extent = newExtent;
                    invalidateScrollInfo = true;
                }

                // Clean up the offsets, just in case
                if (this._offset.Y < 0 || _viewport.Height >= _extent.Height)
                {
                    this._offset.Y = 0;
                    this._scrollTransform.Y = -(this._offset.Y);
                    invalidateScrollInfo = true;
                }
                else if (this._offset.Y + _viewport.Height >= _extent.Height)
                {
                    this._offset.Y = _extent.Height - _viewport.Height;
                    this._scrollTransform.Y = -(this._offset.Y);
                    invalidateScrollInfo = true;
                }

                // Let the container set the binding
                if (invalidateScrollInfo && this.ScrollOwner != null)
                {
                    this.ScrollOwner.InvalidateScrollInfo();
                }
            }
        }

        /// <summary>
        /// A wheel step moves 100 pixels, against 10 for the Line methods; SetVerticalOffset does
        /// the clamping.
        /// </summary>
        public void MouseWheelDown()
        {
            this.SetVerticalOffset(this.VerticalOffset + 100);
            this.InvalidateMeasure();
            this.InvalidateVisual();
        }

        public void MouseWheelUp()
        {
            this.SetVerticalOffset(this.VerticalOffset - 100);
        }

        /// <summary>
        /// Horizontal wheel steps move 10 pixels, the same as LineLeft and LineRight.
        /// </summary>
        public void MouseWheelLeft()
        {
            this.SetHorizontalOffset(this.HorizontalOffset - 10);
        }

        public void MouseWheelRight()
        {
            this.SetHorizontalOffset(this.HorizontalOffset + 10);
        }

        public bool CanVerticallyScroll { get; set; } = true;

        public bool CanHorizontallyScroll
        {
            get { return _canHorizontallyScroll; }
            set
            {
                if (value != _canHorizontallyScroll)
                {
                    _canHorizontallyScroll = value;
                }
            }
        }

        private bool _canHorizontallyScroll = false;

        /// <summary>
        /// IScrollInfo values that the owning ScrollViewer reads to size and place its scroll bars;
        /// they change only in UpdateScrollInfo and the offset setters.
        /// </summary>
        public double ExtentWidth
        {
            get { return _extent.Width; }
        }

        public double ExtentHeight
        {
            get { return this._extent.Height; }
        }

        public double ViewportWidth
        {
            get { return this._viewport.Width; }
        }

        public double ViewportHeight
        {
            get { return this._viewport.Height; }
        }

        public double HorizontalOffset
        {
            get { return this._offset.X; }
        }

        public double VerticalOffset
        {
            get { return this._offset.Y; }
        }

        /// <summary>
        /// Line steps are 10 pixels and page steps one viewport height or width; all of them go
        /// through the Set offset methods, which clamp the result.
        /// </summary>
        public void LineDown()
        {
            this.SetVerticalOffset(this.VerticalOffset + 10);
        }

        public void LineLeft()
        {
            this.SetHorizontalOffset(this.HorizontalOffset - 10);
        }

        public void LineRight()
        {
            this.SetHorizontalOffset(this.HorizontalOffset + 10);
        }

        public void LineUp()
        {
            this.SetVerticalOffset(this.VerticalOffset - 10);
        }

        public Rect MakeVisible(Visual visual, Rect rectangle)
        {
            return new Rect();
        }

        public void PageDown()
        {
            this.SetVerticalOffset(this.VerticalOffset + this._viewport.Height);
        }

        public void PageLeft()
        {
            this.SetHorizontalOffset(this.HorizontalOffset - this._viewport.Width);
        }

        public void PageRight()
        {
            this.SetHorizontalOffset(this.HorizontalOffset + this._viewport.Width);
        }

        public void PageUp()
        {
            this.SetVerticalOffset(this.VerticalOffset - this._viewport.Height);
        }

        /// <summary>
        /// Clamps the request into the range 0 to extent width minus viewport width, stores it,
        /// informs the ScrollOwner and moves the transform the opposite way, so content slides left
        /// as the offset grows. Example: extent 500, viewport 450 and a request of 80 give 80 + 450
        /// &gt;= 500, so the offset is 50 and the transform X is -50. A viewport at least as wide
        /// as the extent pins the offset at 0.
        /// </summary>
        public void SetHorizontalOffset(double offset)
        {
            if (offset < 0 || _viewport.Width >= _extent.Width)
            {
                offset = 0;
            }
            else
            {
                if ((offset + _viewport.Width) >= _extent.Width)
                {
                    offset = _extent.Width - _viewport.Width;
                }
            }
            this._offset.X = offset;

            if (this.ScrollOwner != null)
                this.ScrollOwner.InvalidateScrollInfo();

            this._scrollTransform.X = -offset;

            this.InvalidateMeasure();
            this.InvalidateVisual();
        }

        /// <summary>
        /// Applies the same clamping on the vertical axis: with extent 1200 and viewport 400, a
        /// request of -30 becomes 0 and a request of 900 becomes 800, since 900 + 400 &gt;= 1200.
        /// </summary>
        public void SetVerticalOffset(double offset)
        {
            if (offset < 0 || _viewport.Height >= _extent.Height)
            {
                offset = 0;
            }
            else
            {
                if ((offset + _viewport.Height) >= _extent.Height)
                {
                    offset = _extent.Height - _viewport.Height;
                }
            }

            this._offset.Y = offset;

            if (this.ScrollOwner != null)
                this.ScrollOwner.InvalidateScrollInfo();

            this._scrollTransform.Y = -offset;

            // The measure pass reruns the visibility test against the new _offset.Y, so categories
            // that scrolled into view get realized.
            this.InvalidateMeasure();
            this.InvalidateVisual();
        }

        /// <summary>
        /// Set by the hosting ScrollViewer; while it is null, offset changes are not reported to
        /// anyone.
        /// </summary>
        public ScrollViewer ScrollOwner
        {
            get { return _scrollOwner; }
            set
            {
                _scrollOwner = value;
            }
        }

        /// <summary>
        /// Stacks the categories top to bottom, returns the total size and fills
        /// CategoryRectanglePositions with one rectangle per category along the way. The width is a
        /// fixed 750 in search mode and 500 otherwise, regardless of the viewport. With no
        /// categories it returns an empty size and leaves the rectangle list as it was.
        /// </summary>
        private Size CalculateExtent()
        {
            if (this.Categories.Count > 0)
            {
                double extentHeight = 0;
                double extentWidth = _viewport.Width;

                if (SearchValue != string.Empty)
                {
                    // Remove white space and horizontal scroll bars
                    extentWidth = SEARCH_ONLY_EXTENT_WIDTH;
                }
                else
                {
                    extentWidth = NORMAL_EXTENT_WIDTH;
                }

                CategoryRectanglePositions.Clear();

                // Stays true only if no subcategory in any category yields a row, and then the
                // control is switched to its no-results display. This method never sets
                // DisplayNoResults back to false.
                bool everyGraphicCategoryIsEmpty = true;

                foreach (var category in Categories)
                {
                    // A category without subcategories still gets a default Rect, so rectangle
                    // indices keep matching Categories indices.
                    if (category.SubCategoryList.Count > 0)
                    {
                        // The rectangle starts at the running height before this category's
                        // separator, so each category begins where the previous one ended.
                        Point categoryPosition = new Point(0, extentHeight);

                        //separator
                        extentHeight += SEPARATOR_LINE_HEIGHT;

                        //category name
                        extentHeight += CATEGORY_NAME_HEIGHT;

                        // Counts the subcategories that yield at least one row; subcategory
                        // headings are added only when more than one of them exists.
                        int numberOfEmptySubcategories = 0;
                        foreach (var subcategory in category.SubCategoryList)
                        {
                            //count number of graphics in subcategory
                            int numberOfRowsInSubcategory = NumberOfRowsInSubcategory(subcategory);

                            //if zero here, it doesn't have anything to render due to toggle options
                            if (numberOfRowsInSubcategory > 0)
                            {
                                numberOfEmptySubcategories++;
                                everyGraphicCategoryIsEmpty = false;
                            }

                            //add to extent
                            extentHeight += numberOfRowsInSubcategory * BOUNDING_BOX_DIMENSION;
                            // Each row adds 80 + 16 = 96 pixels, so a subcategory with 2 rows adds
                            // 192.
                            extentHeight += numberOfRowsInSubcategory * MARGINS_BETWEEN_THUMBNAILS;
                        }

                        // Example: three subcategories with rows and IncludeHeadings true add 3 *
                        // 20 = 60 pixels; a single one adds nothing.
                        if (Convert.ToBoolean(category.IncludeHeadings) && numberOfEmptySubcategories > 1)
                        {
                            extentHeight += SUBCATEGORY_NAME_HEIGHT * numberOfEmptySubcategories;
                        }

                        // categorySize is the bottom-right corner, not a size: Rect(Point, Point)
                        // spans from (0, start) to (viewport width, running height), so a category
                        // starting at 0 with 400 pixels of content gets a rectangle 400 high.
                        Point categorySize = new Point(ViewportWidth, extentHeight);

                        CategoryRectanglePositions.Add(new Rect(categoryPosition, categorySize));
                    }
                    else
                    {
                        CategoryRectanglePositions.Add(new Rect());
                    }
                }

                if (everyGraphicCategoryIsEmpty)
                {
                    GraphicControl.DisplayNoResults = true;
                }

                return new Size(extentWidth, extentHeight);
            }

            return new Size();
        }

        /// <summary>
        /// Returns the thumbnail rows a subcategory needs under the current filters: 0 when it is
        /// hidden or excluded by the selected subcategory, otherwise the number of matching files
        /// divided by MaxNumberGraphicsPerRow, rounded up. Example: 12 files at 5 per row give 12 /
        /// 5 = 2, plus 1 for the remainder of 2, so 3 rows. The four branches cover every
        /// combination of a specific standard and a search value.
        /// </summary>
        private int NumberOfRowsInSubcategory(GraphicManager.GraphicSubCategory graphicSubCategory)
        {
            int numberOfRows = 0;

            //
            // CHECK TO SEE IF THIS SUBCATEGORY SHOULD BE IGNORED (DUE TO HIDDEN)
            //
            if (Convert.ToBoolean(graphicSubCategory.IsHidden))
            {
                return numberOfRows;
            }

            //
            //  ALL GRAPHICS ARE NOT SHOWING
            //  - USER HAS SELECTED A CATEGORY AND ITEM IS NOT INCLUDED IN THAT CATEGORY LIST
            //
            if (GraphicControl.SelectedSubCategoryItem.SubCategoryId != ALL_SUBCATEGORIES_ID)
            {
                // With a specific selection, the subcategory's CategoryId must equal the selected
                // SubCategoryId, otherwise it contributes no rows.
                if (graphicSubCategory.CategoryId != GraphicControl.SelectedSubCategoryItem.SubCategoryId)
                    return 0;
            }


            // CHECK IF WE HAVE ALL/ALL - NO REGULATORY NO SEARCH VALUE
            if (RegulatoryStandard.Id == ALL_REGULATORYSTANDARDS_ID && SearchValue == string.Empty)
            {
                int count = graphicSubCategory.FilesList.Count;
                numberOfRows = count / MaxNumberGraphicsPerRow;

                if (count % MaxNumberGraphicsPerRow != 0)
                    numberOfRows++;
            }

            // CHECK IF WE HAVE A REGULATORY NO SEARCH VALUE
            else if (RegulatoryStandard.Id != ALL_REGULATORYSTANDARDS_ID && SearchValue == string.Empty)
            {
                int count = 0;
                foreach (var graphicFile in graphicSubCategory.FilesList)
                {
                    // Both sides are translated before comparing, so a file matches when its
                    // translated regulation text equals the translated standard name.
                    if (GraphicControl._graphicTranslationHelper.TranslateString(graphicFile.Regulations) == GraphicControl._graphicTranslationHelper.TranslateString(RegulatoryStandard.Name))
                    {
                        count++;
                    }
                }

                numberOfRows = count / MaxNumberGraphicsPerRow;

                if (count % MaxNumberGraphicsPerRow != 0)
                    numberOfRows++;
            }

            // CHECK IF WE HAVE A ALL/ALL WITH SEARCH VALUE
            else if (RegulatoryStandard.Id == ALL_REGULATORYSTANDARDS_ID && SearchValue != string.Empty)
            {
                int count = 0;
                foreach (var graphicFile in graphicSubCategory.FilesList)
                {
                    // SearchValue was lowercased in LoadGraphics before being stored, and it is
                    // looked up as a whole entry in KeywordsList.
                    if (graphicFile.KeywordsList.Contains(SearchValue))
                    {
                        count++;
                    }
                }
                numberOfRows = count / MaxNumberGraphicsPerRow;

                if (count % MaxNumberGraphicsPerRow != 0)
                    numberOfRows++;
            }

            // CHECK IF WE HAVE A REGULATORY WITH SEARCH VALUE
            else if (RegulatoryStandard.Id != ALL_REGULATORYSTANDARDS_ID && SearchValue != string.Empty)
            {
                int count = 0;
                foreach (var graphicFile in graphicSubCategory.FilesList)
                {
                    // Both conditions must hold: the keyword lookup and the translated regulation
                    // match.
                    if (graphicFile.KeywordsList.Contains(SearchValue)
                        && GraphicControl._graphicTranslationHelper.TranslateString(graphicFile.Regulations) == GraphicControl._graphicTranslationHelper.TranslateString(RegulatoryStandard.Name))
                    {
                        count++;
                    }
                }
                numberOfRows = count / MaxNumberGraphicsPerRow;

                if (count % MaxNumberGraphicsPerRow != 0)
                    numberOfRows++;
            }
            return numberOfRows;
        }

        /// <summary>
        /// Returns the indices of the categories whose rectangle meets the viewport placed at the
        /// current vertical offset. The rectangles are in unscrolled content coordinates, so the
        /// viewport's Y is replaced by _offset.Y before testing. For example, with offset 600 and a
        /// viewport 400 high, every category covering any part of 600 to 1000 is returned.
        /// </summary>
        private List<int> GenerateListOfVisibleGraphicCategories(Rect logicalViewport)
        {
            List<int> visibleGraphicCategories = new List<int>();

            // Find the index range of collection view groups that are within the viewport
            if (this.Categories != null)
            {
                if (this.Categories.Count > 0)
                {
                    int i = 0;

                    foreach (Rect CategoryRectanglePosition in CategoryRectanglePositions)
                    {
                        Rect adjustedRect = logicalViewport;
                        adjustedRect.Y = _offset.Y;

                        if (CategoryRectanglePosition.IntersectsWith(adjustedRect))
                        {
                            visibleGraphicCategories.Add(i);
                        }

                        i++;
                    }
                }
            }
            return visibleGraphicCategories;
        }

        /// <summary>
        /// Asks ManageGraphics for the file lists of the visible categories under the current
        /// filters, passing null instead of the all-standards and all-subcategories sentinels. It
        /// rebuilds the drop-downs only when the result names a category not already rendered, then
        /// realizes a container for every entry in RenderedCategoryDropDowns by index, not only for
        /// the visible ones.
        /// </summary>
        private IEnumerable<GraphicCategoryDropDown> RealizeGraphicCategories(List<int> visibleGraphicCategories)
        {
            List<GraphicCategoryDropDown> categoryDropDowns = new List<GraphicCategoryDropDown>();
            List<GraphicManager.GraphicCategory> graphicCategories = new List<GraphicManager.GraphicCategory>();

            foreach (int i in visibleGraphicCategories)
            {
                graphicCategories.Add(Categories[i]);
            }

            var subCategoryId = GraphicControl.SelectedSubCategoryId == ALL_SUBCATEGORIES_ID
                ? null
                : (Guid?)GraphicControl.SelectedSubCategoryId;

            var updatedRenderedCategoryDropDowns = ManageGraphics
                .GetCategoriesAndTheirSubCategoriesFileList(ColorType, graphicCategories, RegulatoryStandard.Id == ALL_REGULATORYSTANDARDS_ID ? null : RegulatoryStandard, SearchValue, subCategoryId);

            // Becomes true when any returned key has no rendered drop-down with that CategoryName;
            // when every key is already present, the existing drop-downs and items are kept, so
            // scrolling back over rendered categories does not rebuild them.
            bool addedSomething = false;
            foreach (var category in updatedRenderedCategoryDropDowns)
            {
                if (!RenderedCategoryDropDowns.Any(x => x.CategoryName == category.Key))
                {
                    addedSomething = true;
                    break;
                }
            }

            // The owning ItemsControl's Items collection holds the drop-downs themselves, and the
            // generator creates containers from those items.
            ItemsControl itemsControl = ItemsControl.GetItemsOwner(this);
            if (addedSomething)
            {
                // Both lists are cleared before SetAllCategoryThumbnails supplies the new
                // drop-downs, so Items is filled again slot by slot in the loop below.
                itemsControl.Items.Clear();
                RenderedCategoryDropDowns.Clear();

                RenderedCategoryDropDowns = GraphicControl.SetAllCategoryThumbnails(updatedRenderedCategoryDropDowns);
            }

            if (RenderedCategoryDropDowns.Count > 0)
            {
                bool isFirstCategory = true;
                for (int i = 0; i < RenderedCategoryDropDowns.Count; i++)
                {
                    GraphicCategoryDropDown categoryDropDown = RealizeGraphicCategoryDropDown(itemsControl, i, isFirstCategory);
                    isFirstCategory = false;
                    if (categoryDropDown != null)
                    {
                        categoryDropDowns.Add(categoryDropDown);
                    }
                }
            }

            return categoryDropDowns;
        }

        /// <summary>
        /// Makes sure Items holds the drop-down at categoryIndex, then generates its container and
        /// puts it among the panel's children where the generator says it belongs. Items is padded
        /// with null slots up to the index, and a slot is filled from RenderedCategoryDropDowns
        /// only while it is still null, so an item already placed is not replaced. Returns the item
        /// in that slot as a drop-down, or null when it is something else.
        /// </summary>
        private GraphicCategoryDropDown RealizeGraphicCategoryDropDown(ItemsControl itemsControl, int categoryIndex, bool isFirstCategory)
        {
            GraphicCategoryDropDown categoryDropDown = null;
            UIElementCollection children = this.InternalChildren;
            IItemContainerGenerator generator = this.ItemContainerGenerator;

            // For recycling purposes, the container and the actual item are kept in 
            // the itemsControl, myDataControl.Items. Fill space if necessary
            while (itemsControl.Items.Count <= categoryIndex)
            {
                // Adding an empty item into the itemsControl allows us to continue generating 
                // from the last time we called GenerateNext() earlier
                itemsControl.Items.Add(new object());
                // Each padding slot is added as an object and then set to null, so the fill check
                // below treats it as empty.
                itemsControl.Items[itemsControl.Items.Count - 1] = null;
            }

            if (categoryIndex < itemsControl.Items.Count
                && itemsControl.Items[categoryIndex] == null &&
                RenderedCategoryDropDowns.Count > categoryIndex)
            {
                itemsControl.Items[categoryIndex] = RenderedCategoryDropDowns[categoryIndex];
            }
            categoryDropDown = itemsControl.Items[categoryIndex] as GraphicCategoryDropDown;

            // Get the generator position of the current index
            GeneratorPosition position = generator.GeneratorPositionFromIndex(categoryIndex);
            // The offset index points to the element after the one we want...if the offset is 0
            int childIndex = (position.Offset == 0) ? position.Index : position.Index + 1;
            // Generation starts at the item's own position, an already realized item allowed, and
            // yields one container. Example: position (Index 1, Offset 1) means one item past
            // realized child 1, so childIndex is 2 and the new child is inserted there.
            using (generator.StartAt(position, GeneratorDirection.Forward, true))
            {
                bool newlyRealized;
                UIElement child = generator.GenerateNext(out newlyRealized) as UIElement;
                if (child != null)
                {
                    // A new container is appended or inserted at childIndex so that children stay
                    // in item order; an existing one is only prepared again.
                    if (newlyRealized)
                    {
                        // Figure out if we need to insert the child at the end or somewhere in the middle
                        if (childIndex >= children.Count)
                        {
                            AddInternalChild(child);
                        }
                        else
                        {
                            InsertInternalChild(childIndex, child);
                        }
                        generator.PrepareItemContainer(child);
                    }
                    else
                    {
                        // The child has already been created, let's be sure it's in the right spot
                        generator.PrepareItemContainer(child);
                    }
                }
            }
            return categoryDropDown;
        }

        /// <summary>
        /// Writes each item's generator index and offset to the console, one line per item.
        /// </summary>
        private void DumpGeneratorContent()
        {
            IItemContainerGenerator generator = this.ItemContainerGenerator;
            ItemsControl itemsControl = ItemsControl.GetItemsOwner(this);

            Console.WriteLine("Generator positions: ");
            for (int i = 0; i < itemsControl.Items.Count; i++)
            {
                GeneratorPosition position = generator.GeneratorPositionFromIndex(i);
                Console.WriteLine("Item index=" + i + ", Generator position: index=" + position.Index + ", offset =" + position.Offset);
            }
            Console.WriteLine();
        }

        /// <summary>
        /// Rebuilds Categories from the graphic type whose name equals selectedColorType, keeping
        /// each category that matches the selected name, or all of them, and passes the filters;
        /// then it stores the filters and sorts Categories by name. Returns the number of
        /// categories kept. It requests no layout itself.
        /// </summary>
        public int LoadGraphics(GraphicControl graphicControl, GraphicManager.ManageGraphics manageGraphics, string selectedColorType, string selectedCategoryName, GraphicManager.RegulatoryStandard regulatoryStandard, string searchValue)
        {
            if (this.Categories == null) this.Categories = new List<GraphicManager.GraphicCategory>();

            this.Categories.Clear();
            RenderedCategoryDropDowns.Clear();

            // Search mode shows 7 per row instead of 5 and lowercases the search text before it is
            // used for matching and stored.
            if (searchValue != string.Empty)
            {
                this.MaxNumberGraphicsPerRow = SEARCH_ONLY_MAX_NUMBER_GRAPHICS_PER_ROW;
                searchValue = searchValue.ToLower();
            }
            else
            {
                this.MaxNumberGraphicsPerRow = NORMAL_MAX_NUMBER_GRAPHICS_PER_ROW;
            }

            foreach (GraphicManager.GraphicType graphicType in manageGraphics.CurrentGraphicFileBase.GraphicTypeList)
            {
                if (graphicType.GraphicTypeName == selectedColorType)
                {
                    foreach (GraphicManager.GraphicCategory graphicCategory in graphicType.CategoryList)
                    {
                        // The selection is compared with the translated category name, or accepted
                        // outright when it equals the all-categories resource string.
                        if ((selectedCategoryName == Properties.Resources.CategoriesControl_AllCategories) || (selectedCategoryName == graphicControl._graphicTranslationHelper.TranslateString(graphicCategory.CategoryName)))
                        {
                            // Four cases: a standard with search text needs both the regulation
                            // and the search value in the category; a standard alone needs the
                            // regulation; search text alone needs the search value; with neither,
                            // any category with at least one subcategory is kept. The regulation
                            // and search checks do not require subcategories.
                            if (regulatoryStandard.Id != ALL_REGULATORYSTANDARDS_ID) // Looking for a regulatory standard
                            {
                                if (!String.IsNullOrEmpty(searchValue))
                                {
                                    if (manageGraphics.DoesCategoryContainRegulation(graphicCategory, regulatoryStandard.Name)
                                        && manageGraphics.DoesCategoryContainSearchValue(graphicCategory, searchValue, regulatoryStandard, ALL_REGULATORYSTANDARDS_ID))
                                    {
                                        // Overwrites CategoryName on the category object itself
                                        // with its translation, so the added entry and the
                                        // drop-downs later matched by name in ArrangeOverride and
                                        // RealizeGraphicCategories see the translated name.
                                        graphicCategory.CategoryName = graphicControl._graphicTranslationHelper.TranslateString(graphicCategory.CategoryName);
                                        this.Categories.Add(graphicCategory);
                                    }
                                }
                                else if (manageGraphics.DoesCategoryContainRegulation(graphicCategory, regulatoryStandard.Name))
                                {
                                    graphicCategory.CategoryName = graphicControl._graphicTranslationHelper.TranslateString(graphicCategory.CategoryName);
                                    this.Categories.Add(graphicCategory);
                                }
                            }
                            else if (searchValue != string.Empty)  // Looking for a search term
                            {
                                if (manageGraphics.DoesCategoryContainSearchValue(graphicCategory, searchValue, regulatoryStandard, ALL_REGULATORYSTANDARDS_ID))
                                {
                                    graphicCategory.CategoryName = graphicControl._graphicTranslationHelper.TranslateString(graphicCategory.CategoryName);
                                    this.Categories.Add(graphicCategory);
                                }
                            }
                            else if (graphicCategory.SubCategoryList.Count > 0)
                            {
                                graphicCategory.CategoryName = graphicControl._graphicTranslationHelper.TranslateString(graphicCategory.CategoryName);
                                this.Categories.Add(graphicCategory);
                            }
                        }
                    }
                }
            }

            // The filters are stored only after the loop; the layout methods read them on the next
            // measure pass.
            GraphicControl = graphicControl;
            ManageGraphics = manageGraphics;
            ColorType = selectedColorType;
            RegulatoryStandard = regulatoryStandard;
            SearchValue = searchValue;
            // Sorting by translated name sets the order in which CalculateExtent stacks
            // categories, and with it the index of every rectangle.
            this.Categories = this.Categories.OrderBy(c => c.CategoryName).ToList();

            return this.Categories.Count;
        }

        /// <summary>
        /// Clears the owning ItemsControl's items and requests a measure at the current render
        /// size, so realization fills Items again from RenderedCategoryDropDowns.
        /// </summary>
        public void RefreshPreview()
        {
            ItemsControl.GetItemsOwner(this).Items.Clear();
            this.Measure(this.RenderSize);
        }

        /// <summary>
        /// Filtered, name-sorted categories from LoadGraphics; null until the first load, which the
        /// layout methods check for.
        /// </summary>
        private List<GraphicManager.GraphicCategory> _categories;
        protected List<GraphicManager.GraphicCategory> Categories
        {
            get { return _categories; }
            set
            {
                if (_categories == value) return;
                _categories = value;
            }
        }

        /// <summary>
        /// Drop-downs returned by GraphicControl.SetAllCategoryThumbnails; their indices are the
        /// Items slots that RealizeGraphicCategoryDropDown fills.
        /// </summary>
        private List<GraphicCategoryDropDown> _renderedCategoryDropDowns;
        internal List<GraphicCategoryDropDown> RenderedCategoryDropDowns
        {
            get { return _renderedCategoryDropDowns; }
            set
            {
                if (_renderedCategoryDropDowns == value) return;
                _renderedCategoryDropDowns = value;
            }
        }

        //SCROLLING
        private System.Windows.Point _offset;
        /// <summary>
        /// _viewport is the size last given to MeasureOverride; _offset above is the scroll
        /// position in content pixels, and _scrollTransform shifts the rendered panel by its
        /// negation.
        /// </summary>
        private System.Windows.Size _viewport;
        private System.Windows.Controls.ScrollViewer _scrollOwner;
        private System.Windows.Media.TranslateTransform _scrollTransform;
    }
}
