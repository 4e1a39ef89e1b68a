/*
 * Carries a property change made to some label entities over to every entity that has to stay in
 * step with them, and acts as the WPF scrolling host for the label surfaces. UpdateRelatedEntities
 * takes the before and after property states of the changed entities, groups those entities by
 * parent region, and for each region picks sets of related entities: data-bound siblings, barcode
 * human-readable text, copies across zones, line-edit object copies, mirror-linked entities and
 * peers with dynamic properties. It pushes one source entity's state pair to each set through
 * UpdateBoundAndLinkedEntityProperties. The scrolling part shares m_extent, m_viewport, m_offset
 * and m_translateTransform: every scroll request passes through SetHorizontalOffset or
 * SetVerticalOffset, which clamp the offset, store it, notify the ScrollOwner, move the transform
 * and refresh the view. The remaining members are wrappers over dependency properties and editor
 * settings, some of which raise PropertyChanged themselves.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Linq;
using System.ComponentModel;
using System.Windows.Input;
using System.Collections.Generic;
using System.Windows.Controls.Primitives;
using System.Reflection;
using PrintEngine.LabelProperties;
using PrintEngine.BarcodeLibrary;
using PrintEngine.UDF;
using System.Collections.ObjectModel;
using PrintEngine.LabelPartsDB;
using PrintEngine.UDF.Logic;
using PrintEngine.UDF.Extensions;

namespace PrintEngine.LabelEditor
{
    /// <summary>
    /// this is main UI object, and contains every thing on a label
    /// </summary>
    public partial class EditorSurface : VirtualizingPanel, IScrollInfo, INotifyPropertyChanged, IEditorSurface, IDisposable
    {
        /// <summary>
        /// Called by the Editor when properties are changed to update any entity that share the same property
        /// </summary>
        /// <param name="e"></param>
        protected virtual void UpdateRelatedEntities(AppChangedPropertiesEventArgs e)
        {
            // The changed entities are the keys of PreviousState, grouped by ParentRegion, so each
            // pass of this loop handles one region. Every later lookup into PreviousState and
            // NewState uses an entity taken from this group or from the derived lists below, so
            // both dictionaries must hold those entities.
            foreach (var region in e.PreviousState.Keys.GroupBy(x => x.ParentRegion, x => x))
            {
                // dependentEntities keeps only the changed entities that are data-bound and not
                // unique, typed back as EntityBase so they can serve as dictionary keys and update
                // targets.
                var dependentEntities = region.OfType<EntityBase>().OfType<IDataBoundEntity>().ToArray().Where(x => !x.IsUnique).OfType<EntityBase>().ToArray();

                // Finds the entities on the same label number as the region that are related by
                // data binding to the dependents, then removes the changed entities themselves so
                // they are not updated twice.
                var groupedEntites = Region.GetAllRelatedDataBoundEntites(region.Key.GetEntitiesByLabelNumber(), dependentEntities).Except(region);

                // Fallback when no other related entity exists: the changed dependents become
                // their own targets, but only when every one of them has more than one entry in
                // Contents. A single dependent with one entry skips this branch.
                if (!groupedEntites.Any() && dependentEntities.Any())
                {
                    var allEntitiesWithAtleastOneTextLine = dependentEntities.All(x => x.Contents.Count() > 1);

                    if (allEntitiesWithAtleastOneTextLine)
                    {
                        groupedEntites = dependentEntities;

                        // All dependents receive the state pair of the first dependent, so they
                        // end up with that entity's change.
                        this.UpdateBoundAndLinkedEntityProperties(groupedEntites.ToArray(), e.PreviousState[dependentEntities.First()], e.NewState[dependentEntities.First()]);
                    }
                }

                // Targets are grouped by the ColumnFormatDescription built from each entity, and
                // each group takes its states from the first changed dependent that EqualsToEntity
                // matches. Example: if related entities X and Y match changed entity A and Z
                // matches changed entity B, X and Y get A's states and Z gets B's.
                foreach (var entities in groupedEntites.OfType<IDataBoundEntity>().Where(x => !x.IsUnique).GroupBy(ColumnFormatDescription.FromDataBoundEntity))
                {
                    var firstEntity = dependentEntities.Where(entities.Key.EqualsToEntity).FirstOrDefault();

                    // Debug.Assert only reports in debug builds; the null check below is what
                    // keeps release builds from indexing the state dictionaries with null.
                    Debug.Assert(firstEntity != null, "This can not happen");                                        

                    if (firstEntity != null)
                    {
                        this.UpdateBoundAndLinkedEntityProperties(entities.OfType<EntityBase>().ToArray(), e.PreviousState[firstEntity], e.NewState[firstEntity]);
                    }
                }

                // For each changed barcode that has human-readable entities, their values are
                // recomputed from the barcode, and only the entities that actually changed are
                // redrawn.
                foreach (var barcode in region.OfType<BarcodeEntity>())
                {
                    if (barcode.HasHumanReadableEntities())
                    {
                        IEnumerable<RichTextEntity> updatedHumanReadableEntities = BarcodeHumanReadableEntitiesHelper.UpdateValueForHumanReadableEntities(barcode);
                        if (updatedHumanReadableEntities.Count() > 0)
                        {
                            this.UpdateShapes(updatedHumanReadableEntities);
                        }
                    }
                }

                // Collects the changed entities that are copies across zones, then all copies
                // related to them. From here on groupedEntites holds that new set and no longer
                // the data-bound set built above.
                var acrossZonesObjectCopies = region.Where(se => se.IsEntityObjectCopyAcrossZones()).ToList();
                groupedEntites = acrossZonesObjectCopies.SelectMany(co => co.GetRelatedCopiedObjects()).ToList();

                var distinctObjectCopiesIds = groupedEntites.GroupBy(re => re.GetAcrossZonesObjectCopyId());
                foreach (var group in distinctObjectCopiesIds)
                {
                    // The source is the first changed copy with the same copy id. If several
                    // changed copies share an id, only the states of the first one are applied to
                    // the group.
                    var baseEntities = acrossZonesObjectCopies.Where(re => re.GetAcrossZonesObjectCopyId() == group.Key).FirstOrDefault();
                    if (baseEntities != null)
                    {
                        UpdateBoundAndLinkedEntityProperties(group.OfType<EntityBase>().ToArray(), e.PreviousState[baseEntities], e.NewState[baseEntities]);
                    }
                }

                // Line-edit rule: when non-unique data-bound entities changed, ObjectCopiesHelper
                // finds the copies of the first one in the design and they receive its states.
                // multiline is true only in line mode when that first entity is rich text.
                if (dependentEntities.Any())
                {

                    //special rule to handle line edit mode
                    groupedEntites = BuildUDF.ObjectCopiesHelper.GetRelatedEntities(this.LabelDesign, dependentEntities.FirstOrDefault());
                    if (groupedEntites != null && groupedEntites.Any())
                    {
                        RichTextEntity base_entity = dependentEntities.FirstOrDefault() as RichTextEntity;
                        var multiline = (this.IsLineMode && base_entity != null && groupedEntites.Any());
                        this.UpdateBoundAndLinkedEntityProperties(groupedEntites.ToArray(),
                                                                            e.PreviousState[dependentEntities.First()],
                                                                            e.NewState[dependentEntities.First()],
                                                                            null, multiline);
                        // After the general property update, rich text copies also take the
                        // document (cloned, so they do not share one instance) and the size,
                        // rotation, print/cut, lock and text-fit settings of the source.
                        // This copy runs only when the first dependent entity is rich text, since
                        // base_entity is null otherwise.
                        foreach (var entity in groupedEntites.OfType<RichTextEntity>().Where(x => base_entity != null))
                        {
                            var doc = base_entity.Value.Clone();
                            entity.Value = doc;
                            entity.Width = base_entity.Width;
                            entity.Height = base_entity.Height;
                            entity.Rotation = base_entity.Rotation;
                            entity.CanCut = base_entity.CanCut;
                            entity.CanPrint = base_entity.CanPrint;
                            entity.IsLocked = base_entity.IsLocked;
                            entity.Underline6And9 = base_entity.Underline6And9;
                            entity.ExpandCondensePercentage = base_entity.ExpandCondensePercentage;
                            entity.AutoFit = base_entity.AutoFit;
                        }
                    }
                }
                else if (region.Any())
                {
                    // With no non-unique data-bound entities, the first changed entity of the
                    // region is the source, and its object copies receive its state pair.
                    groupedEntites = BuildUDF.ObjectCopiesHelper.GetRelatedEntities(this.LabelDesign, region.FirstOrDefault());
                    if (groupedEntites != null && groupedEntites.Any())
                    {
                        this.UpdateBoundAndLinkedEntityProperties(groupedEntites.ToArray(),
                                                                            e.PreviousState[region.FirstOrDefault()],
                                                                            e.NewState[region.FirstOrDefault()]);

                    }
                }
                // Mirror handling covers changed entities with dynamic properties that carry a
                // mirror-linked key. The list is copied so that the ref call below can extend the
                // copy while mirrorEntities keeps the original set used for state lookup.
                var mirrorEntities = region.ToArray().OfType<EntityWithDynamicProperties>().Where(a => a.HasMirrorLinkedEntitiesKey()).ToList();
                List<EntityWithDynamicProperties> mirrorEntitiesWithRelatedEntities = new List<EntityWithDynamicProperties>(mirrorEntities);

                // With duplicate ends, a change in vertical alignment may add entities to the list
                // passed by ref. The check is skipped when mirrorEntities is empty, as there is
                // then no entity whose state can be read.
                if (this.IsDuplicateEnds && mirrorEntities.Count > 0)
                {
                    this.CheckPropertiesForVerticalAlignmentChange(ref mirrorEntitiesWithRelatedEntities,
                        e.PreviousState[mirrorEntities.FirstOrDefault()],
                        e.NewState[mirrorEntities.FirstOrDefault()]);
                }
                // For every entity in the extended list, its mirror-linked entities are looked up
                // in ActiveRegion, not in the region being grouped, and collected so they can be
                // appended after the loop. Adding them inside the loop would change the list while
                // it is being enumerated.
                List<EntityWithDynamicProperties> relatedEntities = new List<EntityWithDynamicProperties>();
                foreach (var mirrorEntity in mirrorEntitiesWithRelatedEntities)
                {
                    var _relatedEntities = this.ActiveRegion.GetAllMirrorLinkedEntities(mirrorEntity);
                    relatedEntities.AddRange(_relatedEntities);
                }
                if (relatedEntities.Count > 0)
                {
                    mirrorEntitiesWithRelatedEntities.AddRange(relatedEntities);
                }
                if (mirrorEntities.Count > 0)
                {
                    // Distinct drops entities reached more than once, for example an entity that
                    // is both changed and mirror-linked from another. All of them get the first
                    // mirror entity's states, and the labels are then pushed to the UDF.
                    UpdateBoundAndLinkedEntityProperties(mirrorEntitiesWithRelatedEntities.Distinct().ToArray(), e.PreviousState[mirrorEntities.FirstOrDefault()],
                                                        e.NewState[mirrorEntities.FirstOrDefault()]);
                    this.UpdateLabelsToUdf();
                }

                // When two or more changed entities in the region have dynamic properties, all of
                // them receive the first one's state pair. UpdateLabelsToUdf can therefore run
                // twice for one region, once here and once in the mirror branch.
                var dynamicEntities = region.OfType<EntityWithDynamicProperties>().ToList();
                if (dynamicEntities.Count > 1)
                {
                    UpdateBoundAndLinkedEntityProperties(dynamicEntities.ToArray(), e.PreviousState[dynamicEntities.FirstOrDefault()],
                                                        e.NewState[dynamicEntities.FirstOrDefault()]);
                    this.UpdateLabelsToUdf();
                }
            }
        }

        /// <summary>
        /// Event handler whose sender and arguments are ignored; any raised event recalculates the
        /// autosize positions.
        /// </summary>
        public void Label_UpdateAutoSizeLabelPositions(object sender, EventArgs e)
        {
            RecalculateAutosizePositions();
        }


        /// <summary>
        /// Returns true only when both sides have rich text properties, ExpandCondensePercentage
        /// differs, and the reflection loop finds no other property that differs.
        /// </summary>
        public bool OnlyDifferenceIsExpandCondense(CompositeLabelEntityProperties previousCLEP, CompositeLabelEntityProperties newCLEP)
        {
            // Get is asked for the RichTextProperties entry, and the `as` cast makes a missing
            // entry or one of another type null, which leads to false below.
            RichTextProperties previous = previousCLEP.Get(typeof(RichTextProperties)) as RichTextProperties;
            RichTextProperties newP = newCLEP.Get(typeof(RichTextProperties)) as RichTextProperties;

            if(previous == null || newP == null)
            {
                return false;
            }

            // If the expand/condense value did not change, it cannot be the only difference. For
            // example, 100 on both sides returns false at once.
            if(previous.ExpandCondensePercentage == newP.ExpandCondensePercentage)
            {
                return false;
            }

            // Reflection reads every public property of RichTextProperties on both objects. The
            // first property other than ExpandCondensePercentage whose values differ makes the
            // method return false. Example: expand/condense goes from 100 to 120 with everything
            // else equal, and the result is true; if the font size also changed, the result is
            // false.
            var props = typeof(RichTextProperties).GetProperties();
            foreach (PropertyInfo info in props)
            {
                object previousValue = info.GetValue(previous, null);
                object newValue = info.GetValue(newP, null);
                // object.Equals compares boxed value types by value, so two boxed 5.0 doubles
                // count as equal, and so do two nulls.
                if (!object.Equals(previousValue, newValue) && !info.Name.Equals("ExpandCondensePercentage"))
                {
                    if (previousValue != null || newValue != null)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        #region IScrollInfo Members

        /// <summary>
        /// Assigned by the hosting ScrollViewer. It can be null, so the offset setters check it
        /// before calling InvalidateScrollInfo.
        /// </summary>
        public ScrollViewer ScrollOwner
        {
            get;
            set;
        }

        /// <summary>
        /// Often, implementors of IScrollInfo are not going to support Keyboard events.  
        /// To prevent ScrollViewer from forwarding these events to other scrolling viewers
        /// up in the logical tree, IScrollInfo.CanHorizontallyScroll allows to disable such behavior.
        /// </summary>
        public bool CanHorizontallyScroll
        {
            get;
            set;
        }

        /// <summary>
        /// Often, implementors of IScrollInfo are not going to support Keyboard events.  
        /// To prevent ScrollViewer from forwarding these events to other scrolling viewers
        /// up in the logical tree, IScrollInfo.CanVerticallyScroll allows to disable such behavior.
        /// </summary>
        public bool CanVerticallyScroll
        {
            get;
            set;
        }

        #region Scrolling: Extent, Viewport, Offset

        /// <summary>
        /// Gets the vertical size of the extent.
        /// </summary>
        public double ExtentHeight
        {
            get
            {
                // m_extent is the full scrollable size, m_viewport the visible size and m_offset
                // the top-left scroll position. All six extent, viewport and offset getters only
                // read these fields.
                return m_extent.Height;
            }
        }

        /// <summary>
        /// Gets the horizontal size of the extent.
        /// </summary>
        public double ExtentWidth
        {
            get
            {
                return m_extent.Width;
            }
        }

        /// <summary>
        /// Gets the vertical size of the viewport for content.
        /// </summary>
        public double ViewportHeight
        {
            get
            {
                return m_viewport.Height;
            }
        }

        /// <summary>
        /// Gets the horizontal size of the viewport for content.
        /// </summary>
        public double ViewportWidth
        {
            get
            {
                return m_viewport.Width;
            }
        }

        /// <summary>
        /// Gets the vertical offset of the scrolled content.
        /// </summary>
        public double VerticalOffset
        {
            get
            {
                return m_offset.Y;
            }
        }

        /// <summary>
        /// Gets the horizontal offset of the scrolled content.
        /// </summary>
        public double HorizontalOffset
        {
            get
            {
                return m_offset.X;
            }
        }


        #endregion

        #region Linear Scrolling

        /// <summary>
        /// Line steps move 10 units, vertical wheel steps move 100 and horizontal wheel steps move
        /// 10. Page steps move one viewport. Every step goes through the setters, so going past
        /// either end is clamped there.
        /// </summary>
        public void LineUp() { SetVerticalOffset(this.VerticalOffset - 10); }
        public void LineDown() { SetVerticalOffset(this.VerticalOffset + 10); }
        public void PageUp() { SetVerticalOffset(this.VerticalOffset - m_viewport.Height); }
        public void PageDown() { SetVerticalOffset(this.VerticalOffset + m_viewport.Height); }
        public void MouseWheelUp() { SetVerticalOffset(this.VerticalOffset - 100); }
        public void MouseWheelDown() { SetVerticalOffset(this.VerticalOffset + 100); }

        public void LineLeft() { SetHorizontalOffset(this.HorizontalOffset - 10); }
        public void LineRight() { SetHorizontalOffset(this.HorizontalOffset + 10); }
        public void MouseWheelLeft() { SetHorizontalOffset(this.HorizontalOffset - 10); }
        public void MouseWheelRight() { SetHorizontalOffset(this.HorizontalOffset + 10); }
        public void PageLeft() { SetHorizontalOffset(this.HorizontalOffset - m_viewport.Width); }
        public void PageRight() { SetHorizontalOffset(this.HorizontalOffset + m_viewport.Width); }

        #endregion

        #region Set Scroll Offsets
        /// <summary>
        /// Set the HorizontalOffset to the passed value.
        /// </summary>
        public void SetHorizontalOffset(double offset)
        {
            // Offsets below zero, and any offset when the content fits in the viewport, become 0.
            // Otherwise an offset that would show past the end is pinned to extent minus viewport.
            // Example: extent 1000, viewport 300, requested 800 becomes 700.
            if (offset < 0 || m_viewport.Width >= m_extent.Width)
            {
                offset = 0;
            }
            else
            {
                if (offset + m_viewport.Width >= m_extent.Width)
                {
                    offset = m_extent.Width - m_viewport.Width;
                }
            }

            // Order: store the offset, have the ScrollOwner re-read the scroll data so its bars
            // update, shift the content left by the offset through the translate transform, then
            // refresh the view for the new visible area.
            m_offset.X = offset;

            if (this.ScrollOwner != null)
                this.ScrollOwner.InvalidateScrollInfo();

            m_translateTransform.X = -offset;

            RefreshView();
        }

        /// <summary>
        /// Set the VerticalOffset to the passed value.
        /// </summary>
        public void SetVerticalOffset(double offset)
        {
            // Same clamping as the horizontal setter. Example: extent 500 and viewport 600 always
            // give 0, because the content fits.
            if (offset < 0 || m_viewport.Height >= m_extent.Height)
            {
                offset = 0;
            }
            else
            {
                if (offset + m_viewport.Height >= m_extent.Height)
                {
                    offset = m_extent.Height - m_viewport.Height;
                }
            }

            m_offset.Y = offset;

            if (this.ScrollOwner != null)
                this.ScrollOwner.InvalidateScrollInfo();

            m_translateTransform.Y = -offset;

            RefreshView();
        }

        #endregion

        public Rect MakeVisible(Visual visual, Rect rectangle)
        {
            // Nothing scrolls, and Rect.Empty is returned, for an empty rectangle, a null visual,
            // the surface itself, or a visual that is not a descendant of this panel.
            if (rectangle.IsEmpty ||
                visual == null ||
                Object.ReferenceEquals(visual, this) ||
                !this.IsAncestorOf(visual))
            {
                return Rect.Empty;
            }


            // Converts the rectangle from the visual's coordinates into this panel's coordinates.
            rectangle = visual.TransformToAncestor(this).TransformBounds(rectangle);

            // The view rectangle is built from the current offset and viewport and mapped through
            // the inverse LayoutTransform, so it is in the same unscaled space as the rectangle.
            Rect viewRect = this.LayoutTransform.Inverse.TransformBounds(new Rect(m_offset, m_viewport));

            double offsetX = EditorSurface.ComputeScrollOffsetWithMinimalScroll(
                viewRect.Left,
                viewRect.Right,
                rectangle.Left,
                rectangle.Right);

            double offsetY = EditorSurface.ComputeScrollOffsetWithMinimalScroll(
                viewRect.Top,
                viewRect.Bottom,
                rectangle.Top,
                rectangle.Bottom);

            // The computed offsets are scaled by the zoom percentage before they are applied. For
            // example, at zoom 200 an offset of 150 becomes 300, and the setters then clamp it to
            // the extent.
            double ratio = (double)this.ZoomFactor / 100;
            offsetX *= ratio;
            offsetY *= ratio;
            SetHorizontalOffset(offsetX);
            SetVerticalOffset(offsetY);

            // After scrolling, the result is the part of the rectangle that overlaps the view
            // moved to the new offsets, expressed relative to the view's top-left. It is empty
            // when nothing overlaps.
            viewRect.X = offsetX;
            viewRect.Y = offsetY;
            rectangle.Intersect(viewRect);
            if (!rectangle.IsEmpty)
            {
                rectangle.X -= viewRect.X;
                rectangle.Y -= viewRect.Y;
            }

            return rectangle;
        }

        /// <summary>
        /// Looks first among the realized LabelSurface children for the matching number. If none
        /// matches, the surface is realized and laid out before the scroll. If that call returns
        /// null, the overload above returns Rect.Empty.
        /// </summary>
        public Rect MakeVisible(int labelNumber, Rect rectangle)
        {
            foreach (var child in InternalChildren.OfType<LabelSurface>())
            {
                if (child.LabelSurfaceNumber == labelNumber)
                {
                    return this.MakeVisible(child, rectangle);
                }
            }

            // Not visible, try looking for non realized elements that should be visible or hidden
            var surface = this.RealizeAndLayoutLabelSurface(labelNumber);
            return this.MakeVisible(surface, rectangle);
        }

        /// <summary>
        /// Returns the new top of the view along one axis. offBottom is true when the child lies
        /// fully above the view, offTop when it lies fully below, and smallerThanView when the
        /// child is taller than the view. Example: view 0–100 and child 150–180 give offTop true
        /// and smallerThanView false, so the result is 180-100=80 and the child's bottom lines up
        /// with the view's bottom. A child at 20–50 is in view, so the result is 0.
        /// </summary>
        internal static double ComputeScrollOffsetWithMinimalScroll(
           double topView, double bottomView, double topChild, double bottomChild)
        {
            bool offBottom = topChild < topView && bottomChild < bottomView;
            bool offTop = bottomChild > bottomView && topChild > topView;

            bool smallerThanView = (bottomChild - topChild) > (bottomView - topView);

            // If the child is bigger than the view, fill.
            if ((offBottom && !smallerThanView) ||
                 (offTop && smallerThanView))
            {
                return topChild;                     // wants to be on top
            }

            // We are already in view, do nothing.
            else if (!offBottom && !offTop)
            {
                return topView;            // Let it stay where it is
            }
            // otherwise, wants to be at the bottom
            return bottomChild - (bottomView - topView);
        }

        #endregion


        /// <summary>
        /// These wrappers read and write WPF dependency properties, so bindings, styles and any
        /// property metadata apply to them. Bindings call SetValue directly and do not go through
        /// these setters.
        /// </summary>
        public LabelSurfaceViewType LabelSurfaceViewType
        {
            get { return (LabelSurfaceViewType)GetValue(LabelSurfaceViewTypeProperty); }
            set { SetValue(LabelSurfaceViewTypeProperty, value); }
        }

        public double LabelViewRotation
        {
            get { return (double)GetValue(LabelViewRotationProperty); }
            set { SetValue(LabelViewRotationProperty, value); }
        }

        public bool ShowLiner
        {
            get { return (bool)GetValue(ShowLinerProperty); }
            set { SetValue(ShowLinerProperty, value); }
        }


        public int ZoomFactor
        {
            get { return (int)GetValue(ZoomFactorProperty); }
            set { SetValue(ZoomFactorProperty, value); }
        }

        public bool ShowGrid
        {
            get { return (bool)GetValue(ShowGridProperty); }
            set { SetValue(ShowGridProperty, value); }
        }

        public bool SnapToGrid
        {
            get { return (bool)GetValue(SnapToGridProperty); }
            set { SetValue(SnapToGridProperty, value); }
        }

        public double SnapSpacing
        {
            get { return (double)GetValue(SnapSpacingProperty); }
            set { SetValue(SnapSpacingProperty, value); }
        }

        public bool SnapToObjects
        {
            get { return (bool)GetValue(SnapToObjectsProperty); }
            set { SetValue(SnapToObjectsProperty, value); }
        }

        public EditorSurfaceViewType ViewType
        {
            get { return (EditorSurfaceViewType)GetValue(ViewTypeProperty); }
            set { SetValue(ViewTypeProperty, value); }
        }

        public int MinimumZoomFactor
        {
            get { return (int)GetValue(MinimumZoomFactorProperty); }
            set { SetValue(MinimumZoomFactorProperty, value); }
        }

        public int MaximumZoomFactor
        {
            get { return (int)GetValue(MaximumZoomFactorProperty); }
            set { SetValue(MaximumZoomFactorProperty, value); }
        }

        public PrintEngine.UDF.Databinding.DateTimeData.DateTimeExpression LastUsedDateTimeExpression
        {
            get { return (PrintEngine.UDF.Databinding.DateTimeData.DateTimeExpression)GetValue(LastUsedDateTimeExpressionProperty); }
            set { SetValue(LastUsedDateTimeExpressionProperty, value); }
        }

        public bool RefreshDateTimeBeforePrinted
        {
            get { return (bool)GetValue(RefreshDateTimeBeforePrintedProperty); }
            set { SetValue(RefreshDateTimeBeforePrintedProperty, value); }
        }

        public bool RefreshDateTimeWhenOpened
        {
            get { return (bool)GetValue(RefreshDateTimeWhenOpenedProperty); }
            set { SetValue(RefreshDateTimeWhenOpenedProperty, value); }
        }

        public bool AutoSizeLabel
        {
            get { return (bool)GetValue(AutoSizeLabelProperty); }
            // Besides setting the dependency property, this setter raises PropertyChanged on every
            // assignment, even when the value does not change. Changes made through a binding do
            // not go through it.
            set { SetValue(AutoSizeLabelProperty, value); NotifyPropertyChanged("AutoSizeLabel"); }
        }

        public bool ShowAutosizeTicks
        {
            get { return (bool)GetValue(ShowAutosizeTicksProperty); }
            set { SetValue(ShowAutosizeTicksProperty, value); NotifyPropertyChanged("ShowAutosizeTicks"); }
        }

        public Color LinerColor
        {
            get { return (Color)GetValue(LinerColorProperty); }
            set { SetValue(LinerColorProperty, value); }
        }

        public bool IsUpdatingSelectedLabelSurfaceNumbers { get; set; }

        /// <summary>
        /// OnIsLineModeChanged runs only when the value actually changes. IsLineMode also decides
        /// the multiline flag in UpdateRelatedEntities.
        /// </summary>
        public bool IsLineMode
        {
            get { return m_IsLineMode; }
            set
            {
                if (m_IsLineMode != value)
                {
                    m_IsLineMode = value;
                    OnIsLineModeChanged();
                }
            }
        }

        /// <summary>
        /// Plain stored flag with an equality guard. It raises no notification.
        /// </summary>
        public bool AutofitOnResizeRichText
        {
            get { return this.m_AutofitOnResizeRichText; }
            set
            {
                if (m_AutofitOnResizeRichText != value)
                {
                    m_AutofitOnResizeRichText = value;
                }
            }
        }

        public DefaultProperties DefaultProperties { get; set; }

        public bool AppHasCustomPaste { get; set; }
        public SelectionChangedController SelectionChangedController { get; set; }
        public bool AllowAutoSizeLabels { get; set; }

        /// <summary>
        /// PropertyChanged is raised only when the value actually changes, so assigning the current
        /// value again does nothing.
        /// </summary>
        public bool AllowResizeLabelOnAutoSize
        {
            get { return m_AllowResizeLabelOnAutoSize; }
            set
            {
                if(value == m_AllowResizeLabelOnAutoSize)
                {
                    return;
                }
                m_AllowResizeLabelOnAutoSize = value;
                NotifyPropertyChanged("AllowResizeLabelOnAutoSize");
            }
        }

        public bool ChangeSingleLabelSize
        {
            get { return m_ChangeSingleLabelSize; }
            set
            {
                if (value == m_ChangeSingleLabelSize)
                {
                    return;
                }
                m_ChangeSingleLabelSize = value;
                NotifyPropertyChanged("ChangeSingleLabelSize");
            }
        }

        public double MinLabelLength { get; set; }
        public double MaxLabelLength { get; set; }
        public double MaxCutLength { get; set; }
        public double MaxPrinterLength { get; set; }
        public double PreviousSetLength { get; set; }


        private RulerUnit _unitOfMeasure;

        /// <summary>
        /// The setter rebuilds the drawing parts of every label on every LabelSurface child on each
        /// assignment, even when the same unit is assigned again. Children of other types are
        /// skipped.
        /// </summary>
        public RulerUnit UnitOfMeasure
        {
            get { return _unitOfMeasure; }
            set
            {
                _unitOfMeasure = value;

                // regenerate drawing parts to account for changes from rounding measurements in new units vs. prior units
                foreach (var labelSurface in Children.OfType<LabelSurface>())
                {
                    foreach (var label in labelSurface.Labels)
                    {
                        label.ReCreateLabelDrawingParts();
                    }
                }
            }
        }

        public Rect WebWidthRect { get; private set; }

        public Rect PageRect { get; private set; }

        private CommandHistory.CompositeUndoHistory UndoHistory { get; set; }


        /// <summary>
        /// Exposes the current item of the composite undo history. UndoHistory must already be set,
        /// or reading this throws a NullReferenceException.
        /// </summary>
        internal CommandHistory.CompositeHistoryItem ChangeBlockHistoryItem
        {
            get { return this.UndoHistory.CurrentHistoryItem; }
        }


        /// <summary>
        /// Gets the selected label surfaces
        /// </summary>
        public IEnumerable<LabelSurface> SelectedLabelSurfaces
        {
            // Evaluated lazily: the selected numbers are read each time the sequence is
            // enumerated. Changing SelectedLabelSurfaceNumbers during an enumeration makes the
            // collection's enumerator throw.
            get
            {
                foreach (var selectedLabelNumber in this.SelectedLabelSurfaceNumbers)
                {
                    yield return this.GetLabelSurfaceFromLabelNumber(selectedLabelNumber);
                }
            }
        }

        public ObservableCollection<int> SelectedLabelSurfaceNumbers { get; private set; }

        #region Camera Support

        public Design LabelDesign { get; set; }

        public bool IsEditingTemplate
        {
            get;
            set;
        }
        private LabelPartInfo m_partInfo;
        /// <summary>
        /// This property is used for DataBinding only. Do not use this property for internal.
        /// </summary>
        public LabelPartInfo PartInfo
        {
            // The private setter raises PropertyChanged on every assignment, whether or not the
            // value changed.
            get { return m_partInfo; }
            private set { m_partInfo = value; NotifyPropertyChanged("PartInfo"); }
        }

        public IView View { get; private set; }
        #endregion
    }
}
