/*
 * Handles zoom-to-fit, telling shapes about entity changes, unlinking shapes, stacked-text
 * auto-repeat lengths, syncing linked data-bound entities, find and replace, background rendering
 * and virtualized layout for the label editor surface. During layout, MeasureOverride updates the
 * scroll info, asks the current View which label surfaces are visible, drops trailing empty
 * surfaces, then realizes, measures and cleans up children. ArrangeOverride then places each
 * realized child at the offset the View computes. Edits that change the design push history items
 * through PushUndoItem so they can be undone. Work that may change the selection runs inside a
 * SelectionChangedController suppression scope.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using PrintEngine.Common.Framework.Extensions;
using PrintEngine.LabelEditor.CommandHistory;
using PrintEngine.LabelPartsDB;
using PrintEngine.LabelProperties;
using PrintEngine.Logging;
using PrintEngine.Renderers;
using PrintEngine.UDF;
using PrintEngine.UDF.Databinding;
using PrintEngine.UDF.Extensions;
using PrintEngine.UDF.Logic;
using Point = System.Windows.Point;
using Region = PrintEngine.UDF.Region;
using Size = System.Windows.Size;

namespace PrintEngine.LabelEditor
{
  /// <summary>
  /// Represents the surface that holds the labels.
  /// </summary>
  public partial class EditorSurface : VirtualizingPanel, global::System.Windows.Controls.Primitives.IScrollInfo, global::System.ComponentModel.INotifyPropertyChanged, IEditorSurface, global::System.IDisposable
  {
    /// <summary>
    /// Sets the zoom factor so that the labels grow or shrink to more closely fit the allowed space.
    /// </summary>
    /// <param name="direction">Indicates if zooming to the width or height.</param>
    public void ZoomToFitWindowExecute(ZoomToFitWindowDirection direction)
    {
      // Both axes start at 100, so an axis whose viewport or extent is zero or infinite keeps 100
      // and is then only clamped.
      var zoomVertAmount = 100;
      var zoomHorizAmount = 100;
      // get extent transformed with zoomtransform from the current factor
      var labelExtentRect = LayoutTransform.Inverse.TransformBounds(new Rect(m_extent));

      // Guards against dividing by zero and against an infinite viewport width from an unbounded
      // measure.
      if (m_viewport.Width != 0 && labelExtentRect.Width != 0 && !double.IsInfinity(m_viewport.Width))
      {
        // The cast truncates, so 800 / 300 * 100 = 266.66 becomes 266.
        zoomHorizAmount = (int)((m_viewport.Width / labelExtentRect.Width) * 100);
      }
      if (m_viewport.Height != 0 && labelExtentRect.Height != 0 && !double.IsInfinity(m_viewport.Height))
      {
        zoomVertAmount = (int)((m_viewport.Height / labelExtentRect.Height) * 100);
      }

      // Each axis is clamped to the MinimumZoomFactor..MaximumZoomFactor range before one is
      // chosen.
      if (zoomHorizAmount < MinimumZoomFactor) { zoomHorizAmount = MinimumZoomFactor; }
      if (zoomHorizAmount > MaximumZoomFactor) { zoomHorizAmount = MaximumZoomFactor; }

      if (zoomVertAmount < MinimumZoomFactor) { zoomVertAmount = MinimumZoomFactor; }
      if (zoomVertAmount > MaximumZoomFactor) { zoomVertAmount = MaximumZoomFactor; }

      // Width and Height take their own axis. Any other direction takes the smaller value so both
      // axes fit: horizontal 150 and vertical 120 gives 120.
      if (direction == ZoomToFitWindowDirection.Width)
      {
        ZoomFactor = zoomHorizAmount;
      }
      else if (direction == ZoomToFitWindowDirection.Height)
      {
        ZoomFactor = zoomVertAmount;
      }
      else if (zoomHorizAmount < zoomVertAmount)
      {
        ZoomFactor = zoomHorizAmount;
      }
      else
      {
        ZoomFactor = zoomVertAmount;
      }
      // Remeasures so the scroll extent and the realized surfaces match the new zoom.
      InvalidateMeasure();
    }

    /// <summary>
    /// Call OnLabelEntityPropertyChanged on all shapes and update all fields.
    /// </summary>
    /// <param name="labelEntities">Label Entities whose properties have been changed.</param>
    public void NotifyShapesOfPropertyChange(IEnumerable<EntityBase> labelEntities)
    {
      // Collects the shapes into a list without duplicates, so a shape found through several
      // entities is notified only once.
      var shapes = new List<IShape>();
      foreach (var labelEntity in labelEntities)
      {
        foreach (var shape in GetShapesForEntity(labelEntity))
        {
          if (!shapes.Contains(shape))
          {
            shapes.Add(shape);
          }
        }
      }

      // The shape callbacks run inside the suppression scope, which ends when the using block
      // disposes it.
      using (SelectionChangedController.SuppressSelectionChanged())
      {
        foreach (var shape in shapes)
        {
          shape.OnLabelEntityPropertyChanged();
        }
      }
    }

    /// <summary>
    /// Splits the shape's entity off for this label, then finds the label's shape whose entity is
    /// that exact new object. For rich text with a template, it pads the copy and reapplies the
    /// template formatting. Returns null when the split produces no entity.
    /// </summary>
    public IShape UnlinkShape(IShape shape, Label label)
    {
      var newEntity = SplitLinkedShape(label.LabelNumber, shape.LabelEntity);
      if (newEntity is null)
      {
        return null;
      }
      // First requires that the label already holds a shape for the new entity.
      var newShape = label.GetShapes().First(s => object.ReferenceEquals(s.LabelEntity, newEntity));
      var templateEntity = shape.LabelEntity.GetTemplateEntity<RichTextEntity>();
      if (templateEntity != null && newShape.LabelEntity is RichTextEntity labelEntity)
      {
        // Adds empty paragraphs, each with one empty run, until the counts match. A template with
        // 3 paragraphs and a copy with 1 gets 2 added, so RestoreFormatingTo has a target
        // paragraph for each template paragraph.
        while (templateEntity.Value.Paragraphs.Count > labelEntity.Value.Paragraphs.Count)
        {
          var richTextParagraph = new RichTextParagraph();
          richTextParagraph.Runs.Add(new RichTextRun());
          labelEntity.Value.Paragraphs.Add(richTextParagraph);
        }
        templateEntity.Value.RestoreFormatingTo(labelEntity.Value);
      }
      return newShape;
    }

    /// <summary>
    /// Inserts the entity into every zone container of each listed label that has content. The
    /// entity is expected to be a RichTextEntity, because its LineNumber is the insert index.
    /// </summary>
    private void AddEntityToZoneContainer(EntityBase entity, IList<int> labelNumbers)
    {
      if (entity == null)
      {
        return;
      }

      foreach (var labelNumber in labelNumbers)
      {
        // Labels with no content entry are skipped.
        var labelContent = ActiveRegion.LabelContents.Find(labelNumber);
        if (labelContent != null)
        {
          var zoneContainers = labelContent.LabelEntities.OfType<ZoneContainerEntity>();
          foreach (var zoneContainer in zoneContainers)
          {
            zoneContainer.LabelEntities.Insert((entity as RichTextEntity).LineNumber, entity);
            // Renumbering after the insert shifts the lines that follow, and only then are the
            // text items rearranged.
            zoneContainer.RenumberLines();
            zoneContainer.ArrangeTextItems();
          }
        }
      }
    }

    /// <summary>
    /// Checks if the StackedTextContainer data level auto-repeat length should be changed and updates if needed.
    /// </summary>
    /// <param name="labelNumbers">A range of labels to update, or null for updating everything</param>
    public void CheckAutoRepeatLengthForLabels(IEnumerable<int> labelNumbers = null, bool pushUndoItem = true)
    {
      if (!CanAutoUpdateRepeatLength())
      {
        return;
      }

      if (labelNumbers == null)
      {
        // Null means every label from 0 through the highest LastPrintableLabelNbr in any region. A
        // maximum of 11 gives labels 0..11.
        labelNumbers = Enumerable.Range(0, Regions.Max(x => x.LabelContents.LastPrintableLabelNbr) + 1);
      }

      foreach (var labelNumber in labelNumbers)
      {
        var helpers = new List<StackedTextHelper>();
        // DefaultIfEmpty yields one default Guid when the part has no zones, so each region still
        // gets one helper per label.
        foreach (var zoneId in PartInfo.Zones.Select(x => x.Id).DefaultIfEmpty())
        {
          foreach (var region in Regions)
          {
            helpers.Add(new StackedTextHelper(region, labelNumber, zoneId));
          }
        }

        // Takes one length, in inches, for the whole label: the largest need among all its zone
        // and region helpers, or 0 when there are none.
        var maxLengthPerZone =
          helpers.Select(x => x.GetMaxLengthNeeded().DotsToInches()).DefaultIfEmpty().Max();

        //now update the seeds of all the stacked text items
        foreach (var helper in helpers)
        {
          // When the label surface is realized and shows this zone container as a
          // StackedTextShape, the update goes through the shape with the pushUndoItem flag.
          // Otherwise the helper writes the value directly.
          StackedTextShape stackedTextShape = null;
          var labelSurface = GetLabelSurfaceFromLabelNumberInternal(labelNumber);
          if (labelSurface != null)
          {
            var label = labelSurface.GetLabelForRegion(helper.Region);
            var labelShape = label.GetShapes().FirstOrDefault(s => s.LabelEntity == helper.GetZoneContainer());
            stackedTextShape = labelShape as StackedTextShape;
          }

          if (stackedTextShape != null)
          {
            stackedTextShape.UpdateLength(maxLengthPerZone, pushUndoItem);
          }
          else
          {
            //if we need to reset it, use null so it delete the value from the zone
            helper.UpdateLength(maxLengthPerZone != 0 ? maxLengthPerZone : (double?)null);
          }
        }
      }
    }

    /// <summary>
    /// Updates all labels attached to a uniqueId to the DataSet.
    /// </summary>
    /// <param name="entity">IDataBoundEntity to copy properties from</param>
    public void UpdateUniqueIDataBoundEntityToDataSet(EntityBase entity)
    {
      // Makes a data-bound entity take the shared properties of the other non-unique entities
      // bound to the same field. If there are none, it clears its IsUnique flag instead. Either
      // way a properties-changed history item records the before and after values.
      if (entity == null)
      {
        return;
      }
      if (!(entity is IDataBoundEntity currentEntity))
      {
        return;
      }

      // A null result ends the method with no change and no undo item.
      var entitiesFromSameField = GetAllDataBoundEntitiesExceptUniqueAndCurrent(currentEntity);
      if (entitiesFromSameField == null)
      {
        return;
      }

      // Snapshot taken before any change, so the history item can restore it.
      var oldValues = GetEntityProperties(new[] { entity });

      //Update other items only if they exist. Otherwise make sure current entity is not marked unique
      if (entitiesFromSameField.Any())
      {
        var store = new PropertiesStorage();
        // LoadFrom reads the whole set of linked entities, then ApplyTo writes the result onto the
        // current entity only.
        store.LoadFrom(entitiesFromSameField);  //read from the other linked items
        store.ApplyTo(entity); //and apply to the current item
      }
      else
      {
        currentEntity.IsUnique = false;
      }

      var newValues = GetEntityProperties(new[] { entity });

      // The history item is pushed even when the old and new values are equal.
      var history = new PropertiesChangedHistoryItem(this, new[] { entity }, oldValues, newValues);
      PushUndoItem(history);
    }

    public IEnumerable<EntityBase> GetAllDataBoundEntitiesExceptUniqueAndCurrent(IDataBoundEntity currentEntity)
    {
      // Selects entities linked to the current one in one of two ways. Copy-across-zones entities
      // match on the copy id. Other entities match any bound entity that is neither unique nor the
      // current one. The filter is applied to the region's bound entities for the same scheme,
      // column and format index.
      var isCopyAcrossZones = ((EntityBase)currentEntity).IsEntityObjectCopyAcrossZones();
      var acrossZonesObjectCopyID = ((EntityBase)currentEntity).GetAcrossZonesObjectCopyId();

      Func<EntityBase, bool> filterFunc = e =>
      {
        // In copy-across-zones mode an EntityWithDynamicProperties is decided only by its copy id,
        // and IsUnique is not checked. Other entity types fall through to the second rule.
        if (isCopyAcrossZones && e is EntityWithDynamicProperties edp)
        {
          if (edp.Equals(currentEntity))
          {
            return false;
          }

          if (acrossZonesObjectCopyID == edp.GetAcrossZonesObjectCopyId())
          {
            return true;
          }

          return false;
        }

        // not a copy-across zones...
        if (!(e is IDataBoundEntity dbe) || dbe.IsUnique || e.Equals(currentEntity))
        {
          return false;
        }

        return true;
      };

      return currentEntity.ParentRegion.GetDataAllBoundEntities(currentEntity.DataSchemeId, currentEntity.DataColumn,
        currentEntity.ColumnFormatIndex, filterFunc);
    }

    public IEnumerable<FindAndReplacePosition> FindAll(string textToFind, bool matchCase)
    {
      // Find and replace go to _findAndReplaceHelper. Only ReplaceText follows up with
      // UpdateLabelsToUdf.
      return _findAndReplaceHelper.FindAll(textToFind, matchCase);
    }

    public void ReplaceAll(string textToFind, string replaceWith, bool matchCase)
    {
      _findAndReplaceHelper.ReplaceAll(textToFind, replaceWith, matchCase);
    }

    public void ReplaceText(string find, string replace, FindAndReplacePosition position, bool matchCase)
    {
      _findAndReplaceHelper.ReplaceText(find, replace, position, matchCase);
      UpdateLabelsToUdf();
    }

    private void HandleUndoHistoryChanged(object sender, HistoryChangeArgs e)
    {
      // Forwards history changes to OnChanged subscribers with the same event args.
      OnChanged?.Invoke(this, e);
    }

    private void UpdateLabelColorWithRegionBackColor()
    {
      // Only realized LabelSurface children are updated. Each label takes its region's BackColor.
      foreach (var lbl in Children.OfType<LabelSurface>())
      {
        foreach (var label in lbl.Labels)
        {
          label.LabelColor = label.Region.BackColor;
        }
      }
    }

    private void UpdateView(EditorSurfaceViewType viewType)
    {
      // The old view stores the current offset before it is replaced. The new view is told to
      // restore a scroll position before the refresh.
      if (View != null)
      {
        View.ScrollOffset = m_offset;
      }
      View = ViewFactory.GetView(viewType, this);
      View.RestoreScrollPosition = true;
      RefreshView();
    }

    protected override void OnRender(DrawingContext dc)
    {
      try
      {
        if (LabelDesign != null)
        {
          if (dc != null)
          {
            // Drawing happens under the layout transform, so sizes are divided by ZoomFactor /
            // 100. An extent of 2000 at zoom 200 becomes 1000.
            var combineWidth = m_extent.Width * 100 / ZoomFactor;
            var combineHeight = m_extent.Height * 100 / ZoomFactor;

            var vW = m_viewport.Width * 100 / ZoomFactor;
            var vH = m_viewport.Height * 100 / ZoomFactor;

            // The background covers the larger of the viewport and the extent, so a small label
            // set still fills the visible area.
            var width = Math.Max(vW, combineWidth);
            var height = Math.Max(vH, combineHeight);

            var origin = new Point(0, 0);
            var rect = new Rect(origin, new Size(width, height));
            dc.DrawRectangle(Background, null, rect);

            // The liner and page rectangle are drawn only in single view for continuous parts with
            // ShowLiner set.
            if (ViewType == EditorSurfaceViewType.Single && ShowLiner && PartInfo.IsContinuous)
            {
              WebWidthRect = GetWebWidthRect();
              dc.DrawRectangle(new SolidColorBrush(LinerColor), null, WebWidthRect);
              var label = GetLabelSurfaceFromLabelNumber(SingleViewVisibleLabelNumber.Value).Labels.First();
              PageRect = GetUnprintableRect(ActiveRegion, label.LabelNumber);
              var clr = new SolidColorBrush(label.LabelColor);
              // A gray label color (R = G = B) gets opacity 0.95 and any other color 0.9. It is
              // drawn over a black rectangle, so the page shows slightly darkened.
              if (label.LabelColor.G == label.LabelColor.R && label.LabelColor.R == label.LabelColor.B)
                clr.Opacity = 0.95;
              else
              {
                clr.Opacity = 0.9;
              }

              dc.DrawRectangle(Brushes.Black, null, PageRect);
              dc.DrawRectangle(clr, null, PageRect);
            }
            // Returning here skips the fallback square below.
            return;
          }
        }

        // With no LabelDesign only a 50 by 50 background square is drawn.
        dc.DrawRectangle(Background, null, new Rect(0, 0, 50, 50));
      }
      catch (Exception ex)
      {
        // Exceptions are logged and not rethrown, so a render failure does not leave OnRender.
        ProxyLogger.Instance.Error(ex);
      }
    }

    protected override Size ArrangeOverride(Size finalSize)
    {
      //Only process if LabelSurfaces have been generated
      if (InternalChildren.Count <= 0)
      {
        // Before any label surfaces are generated, the final size is returned unchanged.
        return finalSize;
      }
      var childSize = GetChildSize();
      for (var i = 0; i < InternalChildren.Count; i++)
      {
        // Converts the realized child position i into its item index, because virtualization keeps
        // only some surfaces as children.
        var labelSurfaceNumber = ItemContainerGenerator.IndexFromGeneratorPosition(new GeneratorPosition(i, 0));

        var offset = View.CalcLabelOffset(labelSurfaceNumber, () => childSize);

        // Children are arranged only when the child size has positive width and height. Otherwise
        // they keep their previous arrangement.
        if (childSize.Width > 0 && childSize.Height > 0)
        {
          Children[i].Arrange(new Rect(offset, childSize));
        }
      }
      return finalSize;
    }

    protected override Size MeasureOverride(Size availableSize)
    {
      // Remembers whether the design was dirty. If it was clean, the bit is cleared at the end, so
      // a measure pass leaves the flag as it found it.
      var oldDirty = IsDirty;
      
      UpdateScrollInfo(availableSize);
      var visibleItemIndices = CalculateChildrenVisibleOnScreen();

      //At this point, we know which items are onscreen and need to be realized
      if (!ShowExtraBlankRow && LabelDesign != null)
      {
        // Finds the highest label number holding entities in any region, then rounds up to the
        // last label on its surface. With 3 columns and content up to label 7: 7 / 3 = 2, then (2
        // + 1) * 3 - 1 = 8, so visible indices above 8 are removed.
        var lastLabelIndexWithContent = 0;
        foreach (var region in this.Regions)
        {
          if (region.LabelEntities.Count > 0)
          {
            // Scans label contents from the end for the last one that has entities. Regions with
            // no entities are skipped.
            var lastLabelContent = region.LabelContents.AsEnumerable().Reverse().FirstOrDefault(x => x.LabelEntities.Count > 0);
            lastLabelIndexWithContent = Math.Max(lastLabelIndexWithContent, lastLabelContent?.LabelNumber ?? 0);
          }
        }

        var lastLabelSurfaceNumber = lastLabelIndexWithContent / PartInfo.ColumnsPerSheet;
        lastLabelIndexWithContent = (lastLabelSurfaceNumber + 1) *
                                    PartInfo.ColumnsPerSheet - 1; //find last label on the surface...
        // ToList copies the matches first, so removing from visibleItemIndices does not disturb
        // the enumeration.
        visibleItemIndices.Where(x => x > lastLabelIndexWithContent)
          .ToList()
          .ForEach(x =>
          {
            visibleItemIndices.Remove(x);
          });
      }

      RealizeLabelSurfaces(visibleItemIndices);

      // Single view always needs a selected surface, so the first one is selected when none is.
      if (ViewType == EditorSurfaceViewType.Single && SelectedLabelSurfaceNumbers.Count == 0)
      {
        SelectFirstLabelSurface();
      }

      foreach (UIElement child in Children)
      {
        if (!child.IsMeasureValid)
        {
          // Label surfaces with no labels are left unmeasured. All others measure with infinite
          // space, so they report their full desired size.
          if (!((child is LabelSurface labelSurface) && labelSurface.Labels.Count == 0))
          {
            child.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
          }
        }
      }

      CleanUpItems(visibleItemIndices);
      var size = availableSize;
      // WPF does not accept an infinite size from MeasureOverride, so under an unbounded scroll
      // viewer the child size is returned instead.
      if (availableSize.Height == Double.PositiveInfinity ||
          availableSize.Width == Double.PositiveInfinity) //handle the scrollview being indefinite
      {
        size = GetChildSize();
      }

      if (!oldDirty) ClearDirtyBit();
      // Subscribers get the visible indices after trailing empty surfaces have been removed.
      if (OnVisibleLabelSurfacesChanged != null)
      {
        var args = new VisibleLabelSurfacesChangedEventArgs(visibleItemIndices);
        OnVisibleLabelSurfacesChanged(this, args);
      }
      return size;
    }

    private ICollection<int> CalculateChildrenVisibleOnScreen()
    {
      //figure out which items need to be visible, then recreate only those items
      //Get visible area of the surface
      var visibleArea = LayoutTransform.Inverse.TransformBounds(new Rect(m_offset, m_viewport));
      return View.GetVisibleChildren(visibleArea);
    }

    /// <summary>
    /// Deletes an entity from every label in the region. When deleteAllLinkedToDataItem is set, it
    /// also deletes every non-container entity bound to the same scheme, column and format. One
    /// delete history item is pushed per label that held each entity, then the data scheme is
    /// dropped if nothing uses it.
    /// </summary>
    private void DeleteShapeAtDataLevel(Region region, EntityBase labelEntity, bool deleteAllLinkedToDataItem)
    {
      // Nothing happens when the entity appears on no label.
      if (!region.LabelContents.FindLabelEntity(labelEntity).Labels.Any())
      {
        return;
      }

      var selectedEntities = new List<EntityBase> { labelEntity };
      if (deleteAllLinkedToDataItem && labelEntity is IDataBoundEntity dataBoundEntity && dataBoundEntity.IsDataBound)
      {
        foreach (var labelContent in region.LabelContents)
        {
          foreach (var otherBoundEntity in labelContent.LabelEntities.GetNonContainerEntities<IDataBoundEntity>())
            if (otherBoundEntity.DataSchemeId == dataBoundEntity.DataSchemeId &&
                otherBoundEntity.DataColumn == dataBoundEntity.DataColumn &&
                otherBoundEntity.ColumnFormatIndex == dataBoundEntity.ColumnFormatIndex &&
                otherBoundEntity is EntityBase &&
                !selectedEntities.Contains(otherBoundEntity as EntityBase)
                )
            {
              selectedEntities.Add(otherBoundEntity as EntityBase);
            }
        }
      }

      using (SelectionChangedController.SuppressSelectionChanged())
      {
        foreach (var entity in selectedEntities)
        {
          var labelsWithSelectedEntity = region.LabelContents.Where(c => c.LabelEntities.GetNonContainerEntities().Contains(entity)).ToList();

          //If it's not present anywhere, we shouldn't delete it.  Otherwise, we'll remove it from all labels that it's in.
          if (labelsWithSelectedEntity.Count == 0)
          {
            continue;
          }

          // An entity inside a zone is removed through its zone id. Otherwise it is removed from
          // the region directly.
          var zoneId = region.LabelContents.FindZoneIdByLabelEntity(entity);
          if (zoneId != null)
          {
            region.RemoveLabelEntity(entity, (Guid)zoneId, true);
          }
          else
          {
            region.RemoveLabelEntity(entity);
          }

          //clean up selection
          if (SelectionManager.IsEntitySelectedOnAnyLabels(entity, region))
          {
            SelectionManager.DeselectEntityOnAllLabels(entity, region);
            OnSelectionChanged();
          }

          foreach (var content in labelsWithSelectedEntity)
          {
            int? lastOriginalLineNumber = null;

            ZoneContainerEntity parentZone = null;
            // A single-label range lets each history item restore the entity on exactly that
            // label.
            var range = new LabelRange();
            range.AddLabel(content.LabelNumber);

            if (zoneId != null)
            {
              parentZone = content.LabelEntities.FindZoneContainer((Guid)zoneId);
            }
            if (parentZone != null && parentZone.IsWiremarked)
            {
              var originalItems = content.LabelEntities.GetNonContainerEntities().ToArray();
              foreach (var item in originalItems)
              {
                if (item is RichTextEntity rItem)
                {
                  if (rItem.LineNumber > parentZone.LineNumberOfLastOriginalText)
                  {
                    region.RemoveLabelEntity(rItem, content.LabelNumber, (Guid)zoneId, true);
                  }
                }
              }
            }
            if (parentZone != null && parentZone.IsWiremarked)
            {
              lastOriginalLineNumber = parentZone.LineNumberOfLastOriginalText;
            }

            //push a history item for each time we find the item
            //we do this inside the loop instead of after so that our history is keeping track of the actual labelnumber for each PushDeleteSelectionHistoryItem
            var undoItem = new DeleteSelectionHistoryItem(new DeletedEntity(entity, region, range, zoneId, lastOriginalLineNumber));

            PushUndoItem(undoItem);
          }
        }

        // get the design for label entity
        if (labelEntity.SupportsDataBinding && ((IDataBoundEntity)labelEntity).IsDataBound)
        {
          var dbe = (IDataBoundEntity)labelEntity;
          var design = labelEntity.ParentRegion.OwnerDesign;
          if (design.GetDataScheme(dbe.DataSchemeId) is UdfDataScheme info)
          {
            design.RemoveSchemeIfNotUsed(info.SchemeId);

            //does sub-call above remove DbDataSchemeInfo, aka is bound to DB
            if (design.GetDataScheme(info.SchemeId) == null)
            {
              this.PushUndoItem(new RemoveDbDataSourceHistoryItem(design, info));
            }
          }
        }
      }
    }
  }
}
