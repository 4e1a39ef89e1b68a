namespace PrintEngine.LabelEditor
{
    #region Usings

    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Automation.Peers;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using System.Windows.Threading;
    using PrintEngine.Common.Framework.Extensions;
    using PrintEngine.LabelEditor.CommandHistory;
    using PrintEngine.LabelPartsDB;
    using PrintEngine.LabelProperties;
    using PrintEngine.Logging;
    using PrintEngine.UDF;
    using PrintEngine.UDF.Extensions;

    using Region = PrintEngine.UDF.Region;

    #endregion

    /// <summary>
    ///     EditorSurface is responsible only for Virtualization.
    ///     The EditorSurfaceView will be responsible for DataBinding
    ///     Note: EditorSurface doesn't know about Label. it will deal with
    ///     LabelSurface class
    /// </summary>
    public partial class EditorSurface : VirtualizingPanel, IScrollInfo, INotifyPropertyChanged, IEditorSurface, IDisposable
    {
        #region Methods

        private bool CheckForLinesNotOnLabelAfterPropertyChanged(IEnumerable<EntityBase> entities)
        {
            if (!IsLineMode)
            {
                return false;
            }

            var retVal = false;
            foreach (var rte in entities.OfType<RichTextEntity>())
            {
                var zce = rte.ParentZoneContainer;
                var rteRotatedHeight = zce?.GetMaxHeight();
                var rteBoundingBoxHeight = zce?.GetRotatedBounds().Height;
                // If there is no zone container, both values are null and the comparison is false,
                // so such text is skipped. True means the rotated text is taller than its box.
                if (rteRotatedHeight > rteBoundingBoxHeight)
                {
                    return retVal = true;
                }
            }

            return retVal;
        }

        /// <summary>
        /// Determines whether the label selection should be deselected or not - based on where the mouse was clicked
        /// and what function was being performed.
        /// </summary>
        /// <param name="e"> The <see cref="MouseButtonEventArgs"/> instance containing the event data.</param>
        /// <returns>Returns true if the label selection should be deselected, false if the selected label should remain.</returns>
        internal static bool ShouldDeselectLabel(MouseButtonEventArgs e)
        {
            var shouldDeselect = false;
            // When both checks could apply, the select tool test runs last and decides.
            if (Label.CurrentTool is PointerTool)
            {
                // deselect if the mouse event wasn't over a shape or handle
                shouldDeselect = !PointerTool.IsOnShapeOrHandle(e);
            }

            var selectTool = Label.CurrentTool as SelectTool;
            if (selectTool != null)
            {
                // deselect if the first click of the select tool mouse down event wasn't initiating a select box drag
                shouldDeselect = !selectTool.IsDrawingBox;
            }

            return shouldDeselect;
        }

        /// <summary>
        /// Selects the label surface.
        /// </summary>
        /// <param name="selectedLabel">The selected label.</param>
        internal void SelectLabelSurface(
            LabelSurface selectedLabel)
        {
            this.SelectLabelSurface(selectedLabel, true);
        }

        /// <summary>
        /// Selects the label surface.
        /// </summary>
        /// <param name="selectedLabel">The selected label.</param>
        internal void SelectLabelSurface(LabelSurface selectedLabel, bool removeBlankLabels)
        {
            if (selectedLabel == null)
            {
                throw new ArgumentNullException("selectedLabel");
            }

            // In Single view, other surfaces are deselected first, so at most one remains
            // selected.
            if (!selectedLabel.IsSelected || !this.SelectedLabelSurfaceNumbers.Contains(selectedLabel.LabelSurfaceNumber))
            {
                if (this.ViewType == EditorSurfaceViewType.Single)
                {
                    this.DeselectAllLabelSurfaces();
                }

                this.SelectedLabelSurfaceNumbers.Add(selectedLabel.LabelSurfaceNumber);
                selectedLabel.SelectLabelSurface();
            }
        }

        internal void DeselectLabelSurface(
            LabelSurface selectedLabel)
        {
            if (selectedLabel == null)
            {
                throw new ArgumentNullException("selectedLabel");
            }

            if (selectedLabel.IsSelected)
            {
                this.SelectedLabelSurfaceNumbers.Remove(selectedLabel.LabelSurfaceNumber);
                selectedLabel.DeselectLabelSurface();
            }
        }

        /// <summary>
        /// Selects range of labels
        /// Note: labels are numbered starting at zero
        /// </summary>
        /// <param name="firstLabel">The first label.</param>
        /// <param name="lastLabel">The last label.</param>
        public void SelectLabelRange(int firstLabel, int lastLabel)
        {
            // preprocess selected labels that will be deselected.  only labels not in the 
            // range must be deselected, otherwise labels that are both currently selected and
            // in the new range will also be deselected.
            ICollection<LabelSurface> labelsToDeselect = new List<LabelSurface>();
            // Collect before deselecting, because deselecting changes the collection being
            // enumerated.
            foreach (var label in this.SelectedLabelSurfaces)
            {
                if (label.LabelSurfaceNumber < firstLabel || label.LabelSurfaceNumber > lastLabel)
                {
                    labelsToDeselect.Add(label);
                }
            }

            foreach (var label in labelsToDeselect)
            {
                label.DeselectLabelSurface();
                this.SelectedLabelSurfaceNumbers.Remove(label.LabelSurfaceNumber);
            }

            // select the required range of labels
            for (int i = firstLabel; i <= lastLabel; i++)
            {
                this.SelectLabelSurface(i);
            }
        }

        /// <summary>
        /// Gets the label surface at the specified point
        /// </summary>
        /// <param name="e">The <see cref="MouseButtonEventArgs"/> instance containing the event data.</param>
        /// <returns>
        /// The <see cref="LabelSurface"/> at the specified point
        /// </returns>
        internal LabelSurface GetLabelSurfaceAtPoint(MouseButtonEventArgs e)
        {
            return EditorSurfaceView.HitTestLabelSurface(ToolBase.CurrentEditorSurfaceView, e.GetPosition(ToolBase.CurrentEditorSurfaceView));
        }

        /// <summary>
        /// Gets the label at the specified point.
        /// </summary>
        /// <param name="e">The <see cref="MouseButtonEventArgs"/> instance containing the event data.</param>
        /// <returns>The <see cref="Label"/> at the specified point.</returns>
        public Label GetLabelAtPoint(MouseEventArgs e)
        {
            return EditorSurfaceView.HitTestLabel(ToolBase.CurrentEditorSurfaceView, e.GetPosition(ToolBase.CurrentEditorSurfaceView));
        }

        /// <summary>
        /// Gets the shape at the specified point.
        /// </summary>
        /// <param name="position">The position to hit test.</param>
        /// <returns>The <see cref="ShapeBase"/> that was hit.</returns>
        public ShapeBase GetShapeAtPoint(Point position)
        {
            var dependencyObject = EditorSurfaceView.HitTestForShapeOrHandle(this, position);

            return dependencyObject as ShapeBase;
        }

        /// <summary>
        /// Gets the label surface/materialized label.  Materializes the label, as needed.
        /// </summary>
        /// <param name="labelNumber">The label number.</param>
        /// <returns>The <see cref="LabelSurface"/> (materialized Label).</returns>
        public LabelSurface GetLabelSurfaceFromLabelNumber(int labelNumber)
        {
            var ret = this.GetLabelSurfaceFromLabelNumberInternal(labelNumber);
            if (ret == null)
            {
                ret = this.RealizeAndLayoutLabelSurface(labelNumber);
            }

            return ret;
        }

        public Label GetLabel(int labelSurfaceNumber, int labelNumberInSurface)
        {
            var labelSurface = GetLabelSurfaceFromLabelNumber(labelSurfaceNumber);

            // The index must be below the count. If the list has no entry at that position, the
            // label is looked up by its LabelNumber instead. Otherwise, the result is null.
            var ret = labelSurface != null && labelSurface.Labels.Count() > 0
                      && labelSurface.Labels.Count > labelNumberInSurface
                          ? labelSurface.Labels.ElementAtOrDefault(labelNumberInSurface) == null
                                ? labelSurface.Labels.SingleOrDefault(l => l.LabelNumber == labelNumberInSurface)
                                : labelSurface.Labels[labelNumberInSurface]
                          : null;

            return ret;
        }

        public void SetLabelConstraints()
        {
            foreach (var labelSurface in this.GetLabelSurfaces())
            {
                foreach (var label in labelSurface.Labels)
                {
                    // View types other than Single and Multiple leave the constraint unchanged.
                    if (this.ViewType == EditorSurfaceViewType.Single)
                    {
                        label.ConstrainObjectsOnLabel = false;
                    }
                    else if (this.ViewType == EditorSurfaceViewType.Multiple)
                    {
                        label.ConstrainObjectsOnLabel = true;
                    }
                }
            }
        }

        internal LabelSurface GetLabelSurfaceFromLabelNumberInternal(int labelNumber)
        {
            LabelSurface retVal = null;
            try
            {
                // A negative number is logged through the catch below and yields null rather than
                // reaching the caller as an exception.
                if (labelNumber < 0)
                {
                    throw new ArgumentOutOfRangeException("labelNumber", "labelNumber must be greater than 0");
                }

                var itemsOwner = ItemsControl.GetItemsOwner(this);
                // Slots beyond the items count, or slots holding null placeholders, give null. The
                // caller then realizes the surface.
                if (itemsOwner != null && itemsOwner.Items.Count > labelNumber)
                {
                    retVal = itemsOwner.Items[labelNumber] as LabelSurface;
                }
            }
            catch (Exception err)
            {
                ProxyLogger.Instance.Error(err);
            }

            return retVal;
        }

        private void UpdateScrollInfo()
        {
            // m_viewport is stored in zoomed units. Dividing by ZoomFactor/100 gives back the
            // unzoomed size, which the overload scales again. For example, a 800-wide viewport at
            // zoom 200 passes 400, and 400 * 200 / 100 gives 800 again, so nothing changes unless
            // the extent or offset does.
            var size = new Size(
                                    m_viewport.Width / ZoomFactor * 100,
                                    m_viewport.Height / ZoomFactor * 100);

            UpdateScrollInfo(size);
        }

        private void UpdateScrollInfo(Size availableSize)
        {
            var updated = false;

            // Update the viewport
            var extentSize = new Size(availableSize.Width * ZoomFactor / 100, availableSize.Height * ZoomFactor / 100);
            if (extentSize != m_viewport)
            {
                m_viewport = extentSize;
                updated = true;
            }

            // Update the extent
            var extant = View.CalculateExtent();
            if (extant != m_extent)
            {
                m_extent = extant;
                updated = true;
            }

            // New label added? Restore the offset of the view port so what user sees doesn't change
            // and then change the offset to always focus on the top label.
            if (View.RestoreScrollPosition)
            {
                m_offset = View.ScrollOffset;
                m_translateTransform.X = -m_offset.X;
                m_translateTransform.Y = -m_offset.Y;
                updated = true;
                View.RestoreScrollPosition = false;
            }

            // Update the X offset
            if (m_offset.X < 0 || m_viewport.Width >= m_extent.Width)
            {
                m_offset.X = 0;
                m_translateTransform.X = -m_offset.X;
                updated = true;
            }
            else if (m_offset.X + m_viewport.Width >= m_extent.Width)
            {
                m_offset.X = m_extent.Width - m_viewport.Width;
                m_translateTransform.X = -m_offset.X;
                updated = true;
            }

            // Update the Y offset
            if (m_offset.Y < 0 || m_viewport.Height >= m_extent.Height)
            {
                m_offset.Y = 0;
                m_translateTransform.Y = -m_offset.Y;
                updated = true;
            }
            else if (m_offset.Y + m_viewport.Height >= m_extent.Height)
            {
                m_offset.Y = m_extent.Height - m_viewport.Height;
                m_translateTransform.Y = -m_offset.Y;
                updated = true;
            }


            // If anything has been changed, invalidate the ScrollViewer
            if (updated && ScrollOwner != null)
            {
                ScrollOwner.InvalidateScrollInfo();
            }
        }

        /// <summary>
        /// Gets the column per sheet.
        /// </summary>
        /// <returns>The amount of columns per sheet (aka the Horizontal Quantity)</returns>
        private int GetColumnPerSheet()
        {
            if (this.ActiveRegion != null)
            {
                return ActiveRegion.PageProperties.HorizontalQty;
            }

            return 1;
        }

        /// <summary>Realizes the label surfaces.</summary>
        /// <param name="listToRealize">The list to realize.</param>
        /// <returns>A collection of materialized label surfaces</returns>
        private IEnumerable<LabelSurface> RealizeLabelSurfaces(ICollection<int> listToRealize)
        {
            var materializedLabels = new List<LabelSurface>();
            var itemsControl = ItemsControl.GetItemsOwner(this);
             
            if (listToRealize.Count > 0)
            {
                foreach (var labelNum in listToRealize)
                {
                    var newLabel = this.RealizeLabelSurface(itemsControl, labelNum);
                    if (newLabel != null)
                    {
                        materializedLabels.Add(newLabel);
                    }
                }
            }

            return materializedLabels;
        }

        /// <summary>
        /// Realizes the label surface.  This assumes that the children of the EditorSurface represent contiguous
        /// label surface numbers (i.e. watch it if using a ToArray)
        /// </summary>
        /// <param name="labelIndex">Index of the label.</param>
        /// <returns>
        /// The realized <see cref="LabelSurface"/>
        /// </returns>
        public LabelSurface RealizeAndLayoutLabelSurface(int labelIndex)
        {
            LabelSurface ret = null;
            // Out-of-range indices return null without realizing anything.
            if (labelIndex >= 0 && labelIndex < this.TotalNumberOfLabels)
            {
                var itemsControl = ItemsControl.GetItemsOwner(this);
                ret = this.RealizeLabelSurface(itemsControl, labelIndex);

                // Measure and arrange right away so the surface has a layout before the next
                // layout pass. The position comes from its surface number and the common child
                // size.
                ret.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                var childSize = this.GetChildSize();

                var offset = this.View.CalcLabelOffset(ret.LabelSurfaceNumber, () => childSize);

                ret.Arrange(new Rect(offset, childSize));
            }

            return ret;
        }

        /// <summary>
        /// Creates the label surface.  This handles the heavy lifting and label generation.
        /// </summary>
        /// <param name="itemsControl">The items control.</param>
        /// <param name="labelIndex">Index of the label.</param>
        /// <returns>Materialized <see cref="LabelSurface"/></returns>
        private LabelSurface RealizeLabelSurface(ItemsControl itemsControl, int labelIndex)
        {
            LabelSurface materialized = null;

            var children = InternalChildren;
            var generator = this.ItemContainerGenerator;

            // Extend the size of the collection so we can insert at the index
            var dummy = new object();
            // Pad the items collection with null slots up to labelIndex so the index can be
            // assigned directly. Each slot is added and then set to null, so every slot not yet
            // realized reads as null, which is what the check below tests.
            while (itemsControl.Items.Count <= labelIndex)
            {
                itemsControl.Items.Add(dummy);
                itemsControl.Items[itemsControl.Items.Count - 1] = null;
            }

            // Get a label from the collection.  Only realize it if it's not already set
            if (itemsControl.Items[labelIndex] == null)
            {
                itemsControl.Items[labelIndex] = this.View.CreateLabelSurface(this.PartInfo, this.LabelDesign, labelIndex);
                foreach (var label in ((LabelSurface)itemsControl.Items[labelIndex]).Labels)
                {
                    label.NotifyAllShapesAddedToLabel();
                }
            }

            // Materialize the label and add to the realized labels list
            materialized = itemsControl.Items[labelIndex] as LabelSurface;

            // if label was selected, select it
            if (this.SelectedLabelSurfaceNumbers.Contains(labelIndex))
            {
                materialized.SelectLabelSurface();
            }

            GeneratorPosition position = generator.GeneratorPositionFromIndex(labelIndex);
            // A nonzero Offset means the item lies after the realized child at Index, so its
            // container goes one position later among the children. This keeps InternalChildren in
            // item order.
            int childIndex = (position.Offset == 0) ? position.Index : position.Index + 1;
            // allowStartAtRealizedItem is true, so an item that is already realized yields its
            // existing container with isNewlyRealized false instead of a duplicate.
            using (generator.StartAt(position, GeneratorDirection.Forward, true))
            {
                bool isNewlyRealized;
                if (generator.GenerateNext(out isNewlyRealized) is UIElement childContainer)
                {
                    // Only a new container is added to InternalChildren. Both paths re-prepare the
                    // container so its bindings reflect the current item.
                    if (isNewlyRealized)
                    {
                        if (childIndex >= children.Count)
                        {
                            AddInternalChild(childContainer);
                        }
                        else
                        {
                            InsertInternalChild(childIndex, childContainer);
                        }

                        OnChildItemsChanged(new EditorSurfaceItemsChangedEventArgs(childContainer));
                        generator.PrepareItemContainer(childContainer);
                    }
                    else
                    {
                        generator.PrepareItemContainer(childContainer);
                    }

                    // Flag Selected items on newly realized
                    ((LabelSurface)childContainer).Labels.ToList().ForEach(x =>
                        {
                            x.RestoreEntitySelectionList();
                        });
                }
            }

            if (materialized != null)
            {
                // With row copies, the spin control shows only on the first surface of each
                // display row. For example, with 3 columns it shows on surfaces 0, 3, 6 and so on.
                if (materialized.UseRowCopies)
                {
                    materialized.ShowLabelCopiesSpinControl =
                        this.LabelCopiesSpinControlVisible && ((materialized.LabelSurfaceNumber % this.DisplayColumnCount) == 0);
                }
                else
                {
                    materialized.ShowLabelCopiesSpinControl = this.LabelCopiesSpinControlVisible;
                }
            }

            return materialized;
        }

        /// <summary>
        /// Removes all visual child elements from the panel that are no longer visible.
        /// </summary>
        private void CleanUpItems(ICollection<int> listVisibleChildrenIndices)
        {
            var children = InternalChildren;
            var generator = this.ItemContainerGenerator;
            var itemsControl = ItemsControl.GetItemsOwner(this);

            // Walk children from last to first, because RemoveInternalChildRange shifts the
            // indices of later children and a forward loop would skip some.
            for (var childIndex = children.Count - 1; childIndex >= 0; childIndex--)
            {
                var generatorPosition = new GeneratorPosition(childIndex, 0);
                var itemIndex = generator.IndexFromGeneratorPosition(generatorPosition);
                var currentChild = InternalChildren[childIndex] as LabelSurface;
                // A surface is kept, even offscreen, while it is selected, holds the shape being
                // rich-text edited, has shapes in a selection group, or shows a shape preview.
                // Discarding it would lose that live state.
                if (!currentChild.IsSelected &&
                    !listVisibleChildrenIndices.Contains(itemIndex))
                {
                    if (this.RichTextEditBox.RichTextShape == null ||
                        this.RichTextEditBox.RichTextShape.OwnerLabelNumber != currentChild.LabelSurfaceNumber)
                    {
                        var labelContainsSelectionGroup = false;
                        foreach (var label in currentChild.Labels)
                        {
                            if (label.SelectionGroup.Shapes.Count != 0)
                            {
                                labelContainsSelectionGroup = true;
                            }
                        }

                        if (!labelContainsSelectionGroup)
                        {
                            var hasShapePreview = false;
                            foreach (var label in currentChild.Labels)
                            {
                                foreach (var o in label.Children)
                                {
                                    if (o is IShapePreview)
                                    {
                                        hasShapePreview = true;
                                        break;
                                    }
                                }
                            }

                            if (!hasShapePreview)
                            {
                                for (int j = 0; j < currentChild.Labels.Count; j++)
                                {
                                    foreach (var s in currentChild.Labels[j].GetShapes())
                                    {
                                        if (s != null)
                                        {
                                            currentChild.Labels[j].RemoveVisualFromLabel((UIElement)s);
                                            s.Dispose();
                                        }
                                    }

                                    // Collect the dirty bit before the children are cleared, so
                                    // unsaved changes on discarded labels are still recorded.
                                    m_offscreenLabelsDirty |= currentChild.Labels[j].DirtyBit;

                                    currentChild.Labels[j].NotifyAllShapesRemovingFromLabel();

                                    currentChild.Labels[j].Children.Clear();
                                    // Clear the static current label when it belongs to a surface
                                    // being discarded, so tools do not keep working on a disposed
                                    // label.
                                    if (currentChild.Labels[j] == ToolBase.CurrentLabel)
                                    {
                                        ToolBase.CurrentLabel = null;
                                    }
                                }

                                currentChild.Dispose();
                                // Remove the generator entry before the visual child so the
                                // generator positions and InternalChildren stay aligned.
                                generator.Remove(generatorPosition, 1);
                                RemoveInternalChildRange(childIndex, 1);

                                // this is required so when virtualization re-materializes an item, it is created again
                                itemsControl.Items[itemIndex] = null;

                                // remove the empty items from the tail end so the collection
                                // doesn't keep growing
                                for (var i = itemsControl.Items.Count - 1; i >= 0 && itemsControl.Items[i] == null; i = itemsControl.Items.Count - 1)
                                {
                                    itemsControl.Items.RemoveAt(i);
                                }
                            }
                        }
                    }
                }
            }
        }

        public Size GetChildSize()
        {
            var ret = new Size();

            var labelContents = Regions.SelectMany(x => x.LabelContents);
            // With no realized surfaces, a throwaway surface with number -1 is measured just for
            // its size plus spacing, then disposed.
            var anyExistingNumbers = InternalChildren.OfType<LabelSurface>().FirstOrDefault();
            if (anyExistingNumbers == null)
            {
                if (this.PartInfo != null)
                {
                    var label = this.View.CreateLabelSurface(this.PartInfo, this.LabelDesign, -1);
                    if (label != null)
                    {
                        // measure the label initially
                        if (!label.IsMeasureValid && label.Labels.Count > 0)
                        {
                            label.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                        }

                        ret = label.DesiredSize;
                        ret.Width += label.LabelSpacing;
                        ret.Height += label.LabelSpacing;
                    }

                    label.Dispose();
                }

                return ret;
            }

            // The measure etalon is the surface with the longest override length, because all
            // cells are laid out at one child size. Without an override, the first realized
            // surface is used.
            var labelContentWithHighestOverride = labelContents.OrderByDescending(x => x.OverrideLabelLength).FirstOrDefault();
            var maxLabelNum = labelContentWithHighestOverride?.LabelNumber ?? anyExistingNumbers.LabelSurfaceNumber;
            var anyRfidPartData = labelContents.Any(lc => lc?.RfidData != null);
            // With RFID part data present, or when the longest override is shorter than the part
            // height, the default surface (number -1) is measured instead of a specific label.
            if (anyRfidPartData)
            {
                maxLabelNum = -1;
            }

            if (!anyRfidPartData && labelContentWithHighestOverride?.OverrideLabelLength != null
                && labelContentWithHighestOverride.OverrideLabelLength < this.PartInfo.Height)
            {
                maxLabelNum = -1;
            }

            // either we don't already have a measure etalon, or it is not of the
            // longest label, so recreate it with the longest label
            if (_measureEtalon == null ||
                _measureEtalon.LabelSurfaceNumber != maxLabelNum)
            {
                // dump the old one
                if (_measureEtalon != null)
                {
                    this._measureEtalon.Dispose();
                }

                // retrieve the longest label
                this._measureEtalon = this.View.CreateLabelSurface(this.PartInfo, this.LabelDesign, maxLabelNum);
            }

            // discover the label's size
            if (this._measureEtalon.Labels.Count > 0)
            {
                // re-measure the label
                foreach (var label in this._measureEtalon.Labels)
                {
                    label.InvalidateMeasure();
                }
                this._measureEtalon.InvalidateMeasure();
                this._measureEtalon.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            }

            // The first Setter on the master style whose property type is Thickness is taken as
            // the margin. Without a style, a zero margin is used.
            var firstLabelMargin = this.MasterLabelStyle != null ? this.MasterLabelStyle.Setters.Cast<Setter>()
                                                               .FirstOrDefault(s => s.Property.PropertyType.Equals(MarginProperty.PropertyType))
                                                               : new Setter(MarginProperty, new Thickness(0, 0, 0, 0));

            // calculate the width of the label
            if (this.AllowResizeLabelOnAutoSize && this.AutoSizeLabel)
            {
                // If we have custom length on any label content use that.
                var contentLongestLength = this.LabelDesign.FirstSide.LabelContents.Max(l => l.OverrideLabelLength);
                var contentLabelLengthInDots = contentLongestLength.HasValue
                                          ? contentLongestLength.Value.PartDimensionInInches().InchesToDots()
                                          : 0.0;

                // If parts length is bigger than dots, even if retargetted, use auto label sizing
                if (this._measureEtalon.DesiredSize.Width > contentLabelLengthInDots)
                {
                    ret.Width = this._measureEtalon.DesiredSize.Width + this._measureEtalon.LabelSpacing;
                }
                else
                {
                    ret.Width = contentLabelLengthInDots + this._measureEtalon.LabelSpacing
                                + this.PartInfo.UnPrintableLeft.PartDimensionInInches().InchesToDots();
                    if (this._measureEtalon.NumberBackgroundEllipse != null)
                    {
                        ret.Width += this._measureEtalon.NumberBackgroundEllipse.DesiredSize.Width;
                    }
                }
            }
            else if (this.ChangeSingleLabelSize)
            {
                // If we have custom length on any label content use that.
                var contentLongestLength = this.LabelDesign.FirstSide.LabelContents.Max(l => l.OverrideLabelLength);
                var contentLabelLengthInDots = contentLongestLength.HasValue
                                          ? contentLongestLength.Value.PartDimensionInInches().InchesToDots()
                                          : 0.0;

                // If parts length is bigger than dots, even if retargetted, use auto label size
                if (this._measureEtalon.DesiredSize.Width > contentLabelLengthInDots)
                {
                    ret.Width = this._measureEtalon.DesiredSize.Width + this._measureEtalon.LabelSpacing;
                }
                else
                {
                    ret.Width = contentLabelLengthInDots + this._measureEtalon.LabelSpacing
                                + this.PartInfo.UnPrintableLeft.PartDimensionInInches().InchesToDots();
                    if (this._measureEtalon.NumberBackgroundEllipse != null)
                    {
                        ret.Width += this._measureEtalon.NumberBackgroundEllipse.DesiredSize.Width;
                    }
                }
            }
            else if (this.PartInfo != null && this.PartInfo.IsContinuous
                     && this.PartInfo.OutputOrientation == LabelOutputOrientation.Rotate90)
            {
                ret.Width =
                    (this.PartInfo.UnPrintableLeft + this.PartInfo.Height).PartDimensionInInches().InchesToDots()
                    + this._measureEtalon.LabelSpacing;

                if (this._measureEtalon.NumberBackgroundEllipse != null)
                {
                    ret.Width += this._measureEtalon.NumberBackgroundEllipse.DesiredSize.Width;
                }
            }
            else
            {
                ret.Width = this._measureEtalon.DesiredSize.Width + this._measureEtalon.LabelSpacing;
            }

            // Only the left margin widens the cell, and only the bottom margin adds to the height.
            ret.Width += firstLabelMargin != null ? ((Thickness)firstLabelMargin.Value).Left : 0;

            // set to the size of the longest (or the default) label - label "height" is actually the width of the label - this is confusing.
            ret.Height = this._measureEtalon.DesiredSize.Height + this._measureEtalon.LabelSpacing;
            ret.Height += firstLabelMargin != null ? ((Thickness)firstLabelMargin.Value).Bottom : 0;

            // Label content with number -1 is dropped after measuring. Only the last such content
            // found is removed.
            LabelContent contentToRemove = null;
            Region regionContainingContentToRemove = null;
            foreach (var region in this.Regions)
            {
                foreach (var labelContent in region.LabelContents)
                {
                    if (labelContent.LabelNumber == -1)
                    {
                        contentToRemove = labelContent;
                        regionContainingContentToRemove = region;
                    }
                }
            }

            if (contentToRemove != null && regionContainingContentToRemove != null)
            {
                regionContainingContentToRemove.LabelContents.Remove(contentToRemove);
            }

            return ret;
        }

        private void UpdateEtalon()
        {
            var labelContents = Regions.SelectMany(x => x.LabelContents);
            var anyExistingNumbers = InternalChildren.OfType<LabelSurface>().FirstOrDefault();
            if (anyExistingNumbers != null)
            {
                var labelContentWithHighestOverride = labelContents.OrderByDescending(x => x.OverrideLabelLength).FirstOrDefault();
                var maxLabelNum = labelContentWithHighestOverride?.LabelNumber ?? anyExistingNumbers.LabelSurfaceNumber;
                if (labelContentWithHighestOverride?.OverrideLabelLength != null
                    && labelContentWithHighestOverride.OverrideLabelLength < this.PartInfo.Height)
                {
                    maxLabelNum = -1;
                }

                if (this._measureEtalon != null)
                {
                    // dump the old one
                    this._measureEtalon.Dispose();
                }

                // retrieve the longest label
                this._measureEtalon = this.View.CreateLabelSurface(this.PartInfo, this.LabelDesign, maxLabelNum);
            }
        }

        /// <summary>
        /// Gets the largest label and copies it to all labels below (if we are working on a template).
        /// </summary>
        private void AddTemplateLabels()
        {
            if (ActiveRegion == null)
            {
                return;
            }

            // if we don't have templates, bail out - we do not want this behaviour on regular labels
            if (!IsRunningTemplate)
            {
                return;
            }

            var affectedEntities = new List<int>();

            // Start copying from the last existing content, clamped to 0 when there is none. For
            // example, 5 contents start at 4, and 0 contents start at 0.
            var startIndexOfContent = ActiveRegion.LabelContents.Count() - 1 < 0 ? 0 : ActiveRegion.LabelContents.Count() - 1;
            // The last label number on the displayed grid. For example, 3 rows by 4 columns gives
            // 11.
            var maxLabelNumber = (DisplayRowCount * DisplayColumnCount) - 1;

            var createdEntities = UdfObjectOperations.AddTemplateItemsToNewLabels(
                                                    LabelDesign, 
                                                    startIndexOfContent, 
                                                    maxLabelNumber, 
                                                    IsLineMode, 
                                                    affectedEntities)
                                                    .OfType<CreatedEntity>()
                                                    .ToList();

            var updatedDestinationLabels = createdEntities.SelectMany(x => x.LabelNumbers).Distinct();

            // Both labels changed in place and labels that received new entities are refreshed,
            // each once.
            var labelsWithUpdatedEntities = affectedEntities.Union(updatedDestinationLabels).Distinct();

            foreach (var label in labelsWithUpdatedEntities)
            {
                this.UpdateLabelsToUdf(label, label);
            }
        }

        private void OnIsLineModeChanged()
        {
            UpdateLabelsToUdf();
            if (IsLineMode)
            {
                // In line mode, the pointer tool becomes active after the labels are refreshed.
                Label.CurrentTool = ToolFactory.GetTool(PointerTool.ToolGuid);
            }
        }

        private void CopyEntities(
            int startLabel,
            int numberOfLabels,
            int everyNLabels,
            int copyLabelSurfaceNumber,
            List<EntityBase> oldLabelEntities,
            List<EntityBase> newLabelEntities,
            Label label,
            IShape shape)
        {
            // make sure we copy any text changes that are still in progress of being edited
            shape.CommitEditingChanges();

            var oldEntity = shape.LabelEntity;
            oldLabelEntities.Add(oldEntity);

            var entity = UdfObjectOperations.CopyLabelEntityToLabels(startLabel, numberOfLabels, everyNLabels, oldEntity, copyLabelSurfaceNumber, label, this.LabelDesign, this.IsLineMode);
            newLabelEntities.Add(entity);
        }

        private void CheckIfIsLockedPropertyChanged(AppChangedPropertiesEventArgs e)
        {
            foreach (var label in e.PreviousState.Keys)
            {
                var prevEntityProperties = (CompositeLabelEntityProperties)e.PreviousState[label];
                CompositeLabelEntityProperties newEntityProperties = null;
                if (e.NewState.Keys.Contains(label))
                {
                    newEntityProperties = (CompositeLabelEntityProperties)e.NewState[label];
                }

                // Open edits are closed only on a change from unlocked to locked, where both
                // states are known for the same key.
                if (prevEntityProperties != null && newEntityProperties != null)
                {
                    var prevEntityProps = (EntityProperties)prevEntityProperties.Get(typeof(EntityProperties));
                    var newEntityProps = (EntityProperties)newEntityProperties.Get(typeof(EntityProperties));

                    if (prevEntityProps != null && newEntityProps != null)
                    {
                        if (prevEntityProps.IsLocked != null)
                        {
                            if (newEntityProps.IsLocked != null)
                            {
                                if (prevEntityProps.IsLocked.Value != newEntityProps.IsLocked.Value)
                                {
                                    if (newEntityProps.IsLocked.Value)
                                    {
                                        // if we lock, close up any open editing shapes
                                        var openShapes = this.FindOpenShapes();
                                        foreach (var openShape in openShapes)
                                        {
                                            openShape.Value.CloseEditing();
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        #endregion
    }
}
