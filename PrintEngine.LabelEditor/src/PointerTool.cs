/*
 * Turns mouse input on the label editor surface into selection, in-place editing, splitting of
 * linked text, or a hand-off to another tool. OnMouseDown hit-tests the click. If nothing is hit
 * it searches the visual tree for a rich text shape, and in line mode it falls back to the nearest
 * zone container. It then either changes the selection or installs a move, vertex, resize or
 * select tool as Label.CurrentTool and forwards the same event to it. OnMouseDoubleClick stores
 * AnchorPoint and CurrentDrawObject before anything else, because the line-mode opening path reads
 * them. OnMouseMove only chooses the cursor, and OnMouseUp completes a pending rich-text close.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using PrintEngine.LabelProperties;
using PrintEngine.Logging;
using PrintEngine.UDF;
using PrintEngine.UDF.Extensions;

namespace PrintEngine.LabelEditor
{
	/// <summary>
	/// Pointer tool: it never draws a new object, and it passes drags to whichever tool the clicked
	/// shape or handle names.
	/// </summary>
	public class PointerTool : ToolBase
	{
		public PointerTool()
		{ }

		#region Member variables
		/// <summary>
		/// Identifier for this tool, of the same kind as the ToolGuid values this class passes to
		/// ToolFactory.GetTool.
		/// </summary>
		public static readonly Guid ToolGuid = new Guid("1ECE477F-33F4-4017-9BFF-B51FD0957519");
		#endregion

		#region Events
        /// <summary>
        /// Chooses what a double-click does to the shape under the pointer: open it in place, split
        /// or unlink it from its linked or data-bound source, prompt for barcode data, or only
        /// select it. A double-click on empty space or on a handle changes nothing beyond
        /// AnchorPoint and CurrentDrawObject.
        /// </summary>
        public override void OnMouseDoubleClick(MouseButtonEventArgs e)
        {
            if (CurrentLabel == null)
                return;

            //Extract shape under mouse to open as editable shape
            IShape unlinkedShape = null;
            UIElement uiElement = EditorSurfaceView.HitTestForShapeOrHandle(CurrentEditorSurfaceView, e.GetPosition(CurrentEditorSurfaceView));
            ShapeBase shape = uiElement as ShapeBase;

            // Both values are set before any early return because OpenShapeForEditingInLineMode
            // reads CurrentDrawObject to find the stacked text shape and AnchorPoint to place the
            // caret.
            this.AnchorPoint = e.GetPosition(CurrentLabel);
            this.CurrentDrawObject = shape;

            if (shape != null)
            {
                // Editing a template overrides CanSelect, so locked-down shapes can still be
                // opened there.
                if ((!shape.CanSelect) && (!CurrentLabel.EditorSurfaceProperties.IsEditingTemplate))
                    return;

                EditorSurface editorSurface = CurrentEditorSurface as EditorSurface;
                IStackedTextShape stackedTextShape = shape as IStackedTextShape;
                // A double-click that lands on a stacked text container itself does nothing; only
                // its child lines are handled by the branch below.
                if (stackedTextShape != null)
                    return;

                stackedTextShape = shape?.ParentGroup as IStackedTextShape;
                // This branch applies only to a line inside a stacked text group in wiremark mode.
                // Every path through it returns, so the barcode and link checks further down never
                // see such a line.
                if (stackedTextShape != null && stackedTextShape.IsWiremarkMode)
                {
                    if (stackedTextShape.CanSelect || CurrentLabel.EditorSurfaceProperties.IsEditingTemplate)
                    {
                        // ToList snapshots the surfaces and shapes, so each loop walks a fixed
                        // list while other open shapes are closed, leaving only the clicked shape
                        // open.
                        foreach (LabelSurface labelSurface in CurrentEditorSurface.Children.OfType<LabelSurface>().ToList())
                        {
                            foreach (Label label in labelSurface.Labels)
                            {
                                foreach (IShape openShape in label.GetShapes().ToList())
                                {
                                    if (openShape.IsOpenForEditing && openShape != shape)
                                        openShape.CloseEditing();
                                }
                            }
                        }

                        // If shape is bound, dont edit and unlink!
                        if (shape.IsLinkedObject || (shape.IsValidDataBoundObject
                                                     && !shape.IsDateTimeObject(((EditorSurface) CurrentEditorSurface)
                                                         .LabelDesign)))
                        {
                            // Date-time fields are excluded from the data-bound test, so a
                            // data-bound date line is opened directly like plain text instead of
                            // being split.
                            OpenShapeForEditingInLineMode(shape);
                            return;
                        }
                        else
                        {
                            Point pt = Mouse.GetPosition(CurrentLabel);
                            // The point is read again from Mouse in label coordinates, and
                            // data-bound text inside the stack is not opened.
                            stackedTextShape.OpenForEditing(pt, doNotOpenDataBoundText: true);
                            return;
                        }
                    }
                }

                BarcodeShape barcodeShape = shape as BarcodeShape;

                // A data-bound GS1 barcode is selected and the data prompt is raised through the
                // routed event; it is never opened or unlinked here.
                if (barcodeShape != null && shape.IsValidDataBoundObject && barcodeShape.BarcodeType.IsGs1TypeBarcode())
                {
                    CurrentLabel.SelectTheShape(shape);
                    var promptForBarcodeData = new PromptForBarcodeDataEventArgs(BarcodeShape.PromptForBarcodeDataEvent, barcodeShape, false, false);
                    barcodeShape.RaiseEvent(promptForBarcodeData);
                    return;
                }

                if ((shape.IsLinkedObject) || (shape.IsValidDataBoundObject))
                {
                    // Image and group shapes are opened inside one change block, and the label
                    // objects in the entity's range may then be copied without splitting.
                    if (editorSurface.CanEditTextEntitySet && (shape is ImageShape || shape is GroupShape))
                    {
                        using (editorSurface.DeclareChangeBlock())
                        {
                            // The image is read before opening so the check after
                            // OpenShapeForEditing can compare its state before and after the open.
                            ImageEntity udfImage = null;
                            if (shape is ImageShape)
								udfImage = ((ImageShape)shape).UdfImage;
                            // The range is taken from the first region before the shape is opened,
                            // so the copy covers the labels that held the entity at the time of
                            // the click.
                            LabelRange range = editorSurface.Regions.First().LabelContents.GetLabelRange(shape.LabelEntity);
							OpenShapeForEditing(shape);
                            if (shape is ImageShape)
                            {
                                // The copy runs only if the shape had no image before or after
                                // opening. When both references are set, nothing is copied.
                                if (((ImageShape)shape).UdfImage == null || udfImage == null)
									editorSurface.CopyObjectsNoSplit(range.Labels.ToList(), false);
                            }
                            else if (shape.LabelEntity is GroupEntity)
                            {
                                // For a group entity, the copy runs only when the group holds
                                // exactly one entity.
                                if (((GroupEntity)shape.LabelEntity).EntityList.Count == 1)
									editorSurface.CopyObjectsNoSplit(range.Labels.ToList(), false);
                            }
                            else
                            {
                                // A group shape whose entity is not a GroupEntity is always
                                // copied.
                                editorSurface.CopyObjectsNoSplit(range.Labels.ToList(), false);
                            }
                        }
                    }
                    else if (shape is PolyPolyLineShape)
                    {
                        OpenShapeForEditing(shape);
                    }
                    else if (editorSurface.CanEditTextEntitySet && shape is RichTextShape)
                    {
                        OpenShapeForEditing(shape);
                    }
                    else if (!editorSurface.CanUnlinkDataBoundObjectsOnDoubleClick)
                    {
                        // When unlinking on double-click is turned off, a linked or data-bound
                        // shape that reached this branch is only selected.
                        CurrentLabel.SelectTheShape(shape);
                        return;
                    }
                    else
                    {
                        // Line mode splits the line out of its stack instead of unlinking the
                        // whole shape.
                        if (editorSurface.IsLineMode)
                            OpenShapeForEditingInLineMode(shape);
                        else
                        {
                            // UnlinkShape returns the replacement shape; null abandons the
                            // double-click with nothing opened.
                            unlinkedShape = editorSurface.UnlinkShape(shape, CurrentLabel);
                            if (unlinkedShape == null)
                                return;

                            // The unlinked shape is deselected and then selected again, so it is
                            // selected when OpenShapeForEditing clears every other selection.
                            CurrentLabel.DeselectTheShape(unlinkedShape);
                            CurrentLabel.SelectTheShape(unlinkedShape);
                            OpenShapeForEditing(unlinkedShape as ShapeBase);
                        }
                        return;
                    }
                }
                else
                {
                    // A shape that is neither linked nor data-bound is opened only if its entity
                    // has dynamic properties, is not a placeholder and has no pick list; any other
                    // entity is ignored.
                    EntityWithDynamicProperties variableData = shape.LabelEntity as EntityWithDynamicProperties;

                    if (variableData == null || variableData.IsPlaceholder() || variableData.HasPickList())
                        return;

                    CurrentLabel.SelectTheShape(shape);
                    using (editorSurface.DeclareChangeBlock())
                    {
						OpenShapeForEditing(shape);
					}
                    return;
                }
            }
        }

        /// <summary>
        /// True when the element under the pointer is a ShapeBase or a HandleBase. Any other
        /// element, or no element, gives false. Unlike OnMouseDown, it does not check that the
        /// point lies inside the shape's geometry.
        /// </summary>
        public static bool IsOnShapeOrHandle(MouseButtonEventArgs e)
        {
            bool result = false;
            UIElement uiElement = EditorSurfaceView.HitTestForShapeOrHandle(CurrentEditorSurfaceView, e.GetPosition(CurrentEditorSurfaceView));
            if (uiElement != null)
            {
                ShapeBase shape = uiElement as ShapeBase;
                HandleBase handle = uiElement as HandleBase;
                if (shape != null 
                    || handle != null)
                {
                    result = true;
                }
            }
            return result;
        }

		/// <summary>
		/// Shared state for EnumVisual. The caller resets these fields before each search, and the
		/// search reads EnumVisualPointToLookFor and writes EnumVisualFound.
		/// </summary>
		int EnumVisualDepth;
		Point EnumVisualPointToLookFor;
		Visual EnumVisualFound;

		/// <summary>
		/// Walks the visual tree depth-first, in order, starting at the given visual, and records
		/// the first RichTextShape whose rich-text rectangle strictly contains
		/// EnumVisualPointToLookFor. EnumVisualDepth goes up on entry and down on exit, so it
		/// returns to its starting value after a full walk.
		/// </summary>
		public void EnumVisual(Visual visual)
		{
			EnumVisualDepth++;

			if (visual is RichTextShape)
			{
				RichTextShape rts = visual as RichTextShape;

				rts.UdfRichText.Position.Offset(rts.UdfRichText.Width, rts.UdfRichText.Height);

				// Strict comparisons: a point lying exactly on an edge of the rectangle is not a
				// match.
				if ((EnumVisualPointToLookFor.X > rts.UdfRichText.Position.X) && (EnumVisualPointToLookFor.Y > rts.UdfRichText.Position.Y))
				{
					if ((EnumVisualPointToLookFor.X < rts.UdfRichText.Position.X + rts.UdfRichText.Width) &&
						(EnumVisualPointToLookFor.Y < rts.UdfRichText.Position.Y + rts.UdfRichText.Height))
					{
						// Only the first match in traversal order is kept. A parent is visited
						// before its children, so an outer shape wins over a nested one.
						if (EnumVisualFound == null)
						{
							EnumVisualFound = visual;
						}
					}
				}
			}

			// Children are still visited after a match, so the walk always covers the whole tree
			// under the starting visual.
			for (int i = 0; i < VisualTreeHelper.GetChildrenCount(visual); i++)
			{
				Visual childVisual = (Visual)VisualTreeHelper.GetChild(visual, i);
				EnumVisual(childVisual);
			}

			EnumVisualDepth--;
		}

		/// <summary>
		/// Decides what a press does: toggle, add to or replace the selection, open the object, or
		/// hand the press to the shape's drag tool, a handle's vertex or resize tool, or the select
		/// tool. The chosen tool receives this same event, so a drag can begin on the first press.
		/// </summary>
		public override void OnMouseDown(MouseButtonEventArgs e)
		{
			base.OnMouseDown(e);

			if (CurrentLabel == null)
                return;

            // Get the mouse click position
            Point pt = e.GetPosition(CurrentLabel);
            // Editing of label copies is stopped before any hit test, on every press that reaches
            // here.
            CurrentEditorSurface.StopEditingLabelCopies();

			UIElement uiElement = EditorSurfaceView.HitTestForShapeOrHandle(CurrentEditorSurfaceView, e.GetPosition(CurrentEditorSurfaceView));

			// When the hit test finds nothing, the visual tree is searched for a rich text shape
			// containing the point, using the shared EnumVisual fields reset just below.
			if (uiElement == null)
			{
				EnumVisualFound = null;
				EnumVisualPointToLookFor = e.GetPosition(CurrentLabel);
				EnumVisualPointToLookFor.X /= 100.0;
				EnumVisualPointToLookFor.Y /= 100.0;
				EnumVisualDepth = 0;
				EnumVisual(CurrentLabel);

				uiElement = (UIElement)EnumVisualFound;
			}

			ShapeBase shape = uiElement as ShapeBase;

			if (shape != null)
			{
				// The hit is checked against the shape's own geometry in the shape's coordinates.
				// A shape hit outside that geometry is dropped, while a handle hit is kept.
				if (!shape.Contains(e.GetPosition(shape)))
				{
					shape = null;
				}
			}

			HandleBase handle = uiElement as HandleBase;

            // Template editing makes any hit shape selectable.
            bool canSelect = shape != null && (CurrentLabel.EditorSurfaceProperties.IsEditingTemplate || shape.CanSelect);
            bool isHandle = (handle != null);


            Point clickBoundaryPoint = e.GetPosition(CurrentLabel);
            if (!canSelect)
            {
                // In line mode, a click inside the label that misses any selectable shape selects
                // the stacked text of the nearest zone instead. A held Ctrl key turns this
                // fallback off. The selected-surface and active-region checks are needed by
                // GetClosestPrintableZoneContainerEntity, which indexes
                // SelectedLabelSurfaceNumbers[0].
                if (CurrentEditorSurface.IsLineMode 
                     && CurrentEditorSurface.SelectedLabelSurfaceNumbers.Count > 0
                     && CurrentEditorSurface.ActiveRegion!=null 
                     && CurrentLabel.Contains(clickBoundaryPoint)
                     && !IsControlButtonPressed)
                {
                    EntityBase containedZone = GetClosestPrintableZoneContainerEntity(clickBoundaryPoint);

                    // Takes the first shape that the surface returns for that zone's stacked text
                    // entity; if there is none, canSelect stays false and the press falls through
                    // to the handle and empty-space branches.
                    shape = CurrentEditorSurface.GetShapesForStackedTextEntity(containedZone).FirstOrDefault() as ShapeBase;
					canSelect = shape != null && (CurrentLabel.EditorSurfaceProperties.IsEditingTemplate || shape.CanSelect);
                }
			}

            if (canSelect)
            {

                bool performDown = false;
                // Stores the press position in the shape's own coordinates for the drag tool that
                // may follow.
                shape.SelectionPoint = e.GetPosition(shape);

                if (IsControlButtonPressed)
                {
                    // Ctrl on a selected shape removes it from the selection and leaves
                    // performDown false, so no drag starts.
                    if (shape.IsSelected)
                    {
						SelectionShape selectedShape = shape as SelectionShape;
	                    if (selectedShape != null)
	                    {
		                    // For a multi-shape selection, only the first member whose bounds
		                    // contain the label-space point is deselected.
		                    foreach (IShape s in selectedShape.Shapes)
			                    if (s.BoundsInDots.Contains(pt))
			                    {
				                    CurrentLabel.DeselectTheShape(s);
				                    break;
			                    }
	                    }
	                    else
							CurrentLabel.DeselectTheShape(shape);
                    }
                    else
                    {
                        // performDown is set before the group check, so the drag tool still starts
                        // even when the shape is refused below.
                        performDown = true;
                        //* Can't multi-label drag multi-label unique data bound shapes
                        List<IShape> oldShapeList = CurrentLabel.SelectionGroup.Shapes.ToList();
						bool okToAddToGroup = true;
						// Any other shape still open for editing is closed as the selection grows.
						foreach (IShape oldShape in oldShapeList)
						{
							if (oldShape.IsOpenForEditing && oldShape != shape)
							{
								oldShape.CloseEditing();
							}
							if (EditorSurface.IsCrossZoneNonUniqueDataBoundEntity(oldShape.LabelEntity)
							    && EditorSurface.IsCrossZoneNonUniqueDataBoundEntity(shape.LabelEntity))
							{
								IDataBoundEntity existingSingleRowEntity = oldShape.LabelEntity as IDataBoundEntity;
								IDataBoundEntity newEntity = shape.LabelEntity as IDataBoundEntity;
								// One existing shape with the same data scheme is enough to block
								// the addition.
								if (existingSingleRowEntity.DataSchemeId == newEntity.DataSchemeId)
									okToAddToGroup = false;
							}
						}
                        if (okToAddToGroup)
                        {
                            // The clicked label's surface is selected before the shape is added to
                            // its selection.
                            CurrentEditorSurface.SelectLabelSurface(CurrentLabel.LabelNumber);
                            CurrentLabel.SelectTheShape(shape);
                        }
                    }
                }
                else
                {
                    performDown = true;
                    if (!IsControlButtonPressed)
                    {
                        // A plain click replaces the whole selection on every label surface,
                        // unless the shape is already selected and does not allow reselection.
                        if (!shape.IsSelected || shape.AllowReselection)
                        {
                            int oldLabelSurfaceNum = 0;
							List<LabelSurface> labelSurfaceList = new List<LabelSurface>(CurrentLabel.EditorSurfaceProperties.Children.OfType<LabelSurface>());
							foreach (LabelSurface labelSurface in labelSurfaceList)
                            {
                                if (labelSurface.IsSelected)
                                {
                                    // Records the number of the last surface in the list that was
                                    // selected before the click, for the line-mode check below.
                                    oldLabelSurfaceNum = labelSurface.LabelSurfaceNumber;
                                }
                                foreach (Label label in labelSurface.Labels)
                                {
                                    label.DeselectAllShapes();
                                }
                            }

                            CurrentEditorSurface.SelectLabelSurface(CurrentLabel.LabelNumber);
                            CurrentLabel.SelectTheShape(shape);


                            // Surface and shape selection can change CurrentEditorSurface, so it
                            // is checked again before use.
                            if (CurrentEditorSurface == null)
                                return;

							// In line mode, moving to a different label surface refreshes every
							// printable visual.
							if (CurrentEditorSurface.IsLineMode && CurrentLabel.LabelNumber != oldLabelSurfaceNum)
                            {
                                CurrentEditorSurface.SetAllPrintableVisuals();
                            }

							// The application decides through this event whether a single click
							// opens the object instead of only selecting it.
							var shapeToHandle = new AskAppIfSingleClickSelectOrOpenObjectEventArgs(shape);
	                        CurrentEditorSurface.RaiseAskAppIfSingleClickSelectOrOpenObjectEventArgs(shapeToHandle);
                            if (shapeToHandle.OpenObject)
                            {
								foreach (LabelSurface labelSurface in labelSurfaceList)
								{
									foreach (Label label in labelSurface.Labels)
									{
										foreach (IShape shap in label.GetShapes())
										{
											if (shap.IsSelected && shap != shape)
											{
												label.DeselectTheShape(shap);
											}
										}
									}
								}

                                Point newPt = pt;
                                // The click is made relative to the shape's top-left corner: pt
                                // (120, 80) with bounds at (100, 50) opens at (20, 30). Opening
                                // the object cancels the drag.
                                newPt.Offset(-shape.BoundsInDots.X, -shape.BoundsInDots.Y);
                                shape.OpenForEditing(newPt);
                                performDown = false;
                            }
                        }
                    }
                }
                // Outside line mode, a shape that belongs to a multi-shape selection is replaced
                // by its selection group, so the drag moves every selected shape together.
                if (!CurrentEditorSurface.IsLineMode && shape.SelectionGroup != null && shape.SelectionGroup.Shapes.Count > 1)
                {
                    shape = shape.SelectionGroup;
                }
                // A locked shape is selected but not dragged. Otherwise the shape's own
                // MouseDownTool becomes the current tool, gets the anchor and draw object, and
                // receives this same event.
                if (performDown && !shape.IsLocked)
                {
                    // Found a shape, so select the current tool to be the move tool!
                    Label.CurrentTool = ToolFactory.GetTool(shape.MouseDownTool);
                    ITool tool = Label.CurrentTool;
                    if (tool != null)
                    {
                        tool.AnchorPoint = Mouse.GetPosition(CurrentLabel);
                        tool.CurrentDrawObject = shape;
                    }
                    Label.CurrentTool.OnMouseDown(e);
                }
            }
            else if (isHandle)
            {
                // A handle acts on the shape it adorns. A locked or missing shape makes the press
                // do nothing.
                shape = handle.AdornedElement as ShapeBase;
                if (shape != null && !shape.IsLocked)
                {
                    // A vertex handle always uses MoveVertexTool, and other handles are passed to
                    // their resize tool only when AllowResize is true.
                    if (handle is MoveVertex)
                    {
                        Label.CurrentTool = ToolFactory.GetTool(MoveVertexTool.ToolGuid);
                        MoveVertexTool tool = Label.CurrentTool as MoveVertexTool;
                        CurrentEditorSurfaceView.Cursor = handle.Cursor;
						tool.CurrentDrawObject = shape;
                        tool.Handle = handle;
                        Label.CurrentTool.OnMouseDown(e);
                    }
                    else if (handle.AllowResize)
                    {
                        Label.CurrentTool = ToolFactory.GetTool(handle.ResizeTool);
                        IResizeTool tool = Label.CurrentTool as IResizeTool;
                        // The anchor and handle are set only when the returned tool is an
                        // IResizeTool, but the press is forwarded either way.
                        if (tool != null)
                        {
                            CurrentEditorSurfaceView.Cursor = handle.Cursor;
                            tool.AnchorPoint = Mouse.GetPosition(CurrentLabel);
                            tool.CurrentDrawObject = shape;
                            tool.Handle = handle;
                        }
                        Label.CurrentTool.OnMouseDown(e);
                    }
                }
            }
            else
            {
                if (CurrentEditorSurface == null)
                    return;

                // A press on empty space clears the selection unless Ctrl is held. Outside line
                // mode it also starts the select tool at the current mouse position.
                if (!IsControlButtonPressed)
                    CurrentEditorSurface.DeselectAllShapes();
                if (!CurrentEditorSurface.IsLineMode)
                {
                    Label.CurrentTool = ToolFactory.GetTool(SelectTool.ToolGuid);
                    ITool tool = Label.CurrentTool;
                    if (tool != null)
                    {
                        tool.AnchorPoint = Mouse.GetPosition(CurrentLabel);
                    }
                    Label.CurrentTool.OnMouseDown(e);
                }
            }
        }

        /// <summary>
        /// Only updates the cursor; moving the pointer never changes the selection or the tool.
        /// </summary>
        public override void OnMouseMove(MouseEventArgs e)
		{
			if (CurrentEditorSurfaceView != null)
				CurrentEditorSurfaceView.Cursor = GetToolCursor(e);
		}

        public override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);

            if (CurrentLabel == null)
				return;

			// A rich-text close that is still pending when the button is released raises the end
			// event once and then clears the flag.
			if (RichTextEditClosing)
			{
                CurrentLabel.RaiseEndCloseEditingEvent();
				RichTextEditClosing = false;
			}
        }

		#endregion

		#region Methods

		/// <summary>
		/// Returns the handle's own cursor for an unlocked, resizable handle, and SizeAll over a
		/// selected shape whose selection group can move (or when editing a template) and is not
		/// locked. Every other case, including any hit in line mode, gets the arrow.
		/// </summary>
		public override Cursor GetToolCursor(MouseEventArgs e)
		{
			if (CurrentEditorSurface != null && !CurrentEditorSurface.IsLineMode)
			{
				UIElement uiElement = EditorSurfaceView.HitTestForShapeOrHandle(CurrentEditorSurfaceView, e.GetPosition(CurrentEditorSurfaceView));
				if (uiElement != null)
				{
					HandleBase handle = uiElement as HandleBase;
					if (handle != null)
					{
						if (!handle.IsLocked && handle.AllowResize)
							return handle.Cursor;
						else
							return GetToolCursor();
					}

					ShapeBase shape = uiElement as ShapeBase;
					if (shape != null)
					{
						if (shape.IsSelected)
						{
							if (shape.SelectionGroup.CanMove
                                || CurrentLabel.EditorSurfaceProperties.IsEditingTemplate)
							{
								if (!shape.SelectionGroup.IsLocked)
									return Cursors.SizeAll;
							}
						}

					}

					return GetToolCursor();
				}
				else
					return GetToolCursor();
			}

			return GetToolCursor();
		}

		public override System.Windows.Input.Cursor GetToolCursor()
		{
			return Cursors.Arrow;
		}

		public override bool IsDrawTool()
		{
			return false;
		}

		/// <summary>
		/// Picks, from the selected label surface's contents in the active region, the entity
		/// nearest to the click using CalculateShortestPointToZoneDistance. The caller guarantees
		/// an active region and at least one selected surface number. A label with a single entity
		/// returns that entity without any distance test, and a missing content returns null.
		/// </summary>
		private EntityBase GetClosestPrintableZoneContainerEntity(Point clickLocation)
		{
			LabelContent content = CurrentEditorSurface.ActiveRegion.LabelContents
				.Find(CurrentEditorSurface.SelectedLabelSurfaceNumbers[0]);
			if (content == null)
				return null;

			if (content.LabelEntities.Count == 1)
				return content.LabelEntities.First();

			double closestZoneDistance = double.MaxValue;
			double closestCornerDistance = double.MaxValue;
			EntityBase closestZoneToClick = content.LabelEntities.First();
			// A strict less-than keeps the first zone found when the edge gaps are equal, unless
			// the corner distance wins. If every zone returns MaxValue, meaning none is a
			// ZoneContainerEntity, the first entity is returned.
			foreach (EntityBase entity in content.LabelEntities)
			{
				double distanceToCorner = double.MaxValue;
				double distToClickableZone = CalculateShortestPointToZoneDistance(clickLocation, entity, out distanceToCorner);

				if (distToClickableZone < closestZoneDistance)
				{
					closestZoneDistance = distToClickableZone;
					closestZoneToClick = entity;
					closestCornerDistance = distanceToCorner;
				}
				else if (distToClickableZone == closestZoneDistance)
				{
					if (distanceToCorner < closestCornerDistance)
					{
						closestZoneToClick = entity;
						closestCornerDistance = distanceToCorner;
					}
				}
			}

			return closestZoneToClick;
		}

		/// <summary>
		/// Entities that are not zone containers get MaxValue for both distances, so they never
		/// beat a zone container. A zone is measured by its rotated bounds in dots.
		/// </summary>
		private double CalculateShortestPointToZoneDistance(Point clickLocation, EntityBase zoneEntity, out double distToCorner)
		{
			distToCorner = double.MaxValue;

			if (zoneEntity is ZoneContainerEntity == false)
				return double.MaxValue;

			return CalculateShortestPointToRectDistance(clickLocation, ZoneContainerExtension.RotatedBoundsInDots(zoneEntity as ZoneContainerEntity), out distToCorner);
		}

		/// <summary>
		/// Returns the gap from the click to the rectangle on the closest axis where the click lies
		/// outside; distanceToCorner receives the squared distance to the nearest corner, with no
		/// square root taken.
		/// </summary>
		public static double CalculateShortestPointToRectDistance(Point clickLocation, Rect rect, out double distanceToCorner)
		{
			double shortestDistanceFromBoundsToClick = Double.MaxValue;
			// The product of the distances to both edges is positive only when the coordinate lies
			// outside the rectangle. A point exactly on an edge gives zero and counts as inside.
			double xDistanceRoundtripSquared = ((clickLocation.X - rect.Left) * (clickLocation.X - rect.Right));
			double yDistanceRoundtripSquared = ((clickLocation.Y - rect.Top) * (clickLocation.Y - rect.Bottom));

			// Example: rect from (0,0) to (10,10) and click (15,5). For x, 15*5 = 75 > 0, so the
			// gap is min(15, 5) = 5. For y, 5*(-5) = -25, so no y gap. The result is 5, and the
			// nearest corner is (10,0) or (10,10), giving 25 + 25 = 50.
			if (xDistanceRoundtripSquared > 0.0)
			{
				double tempDistance = Math.Min(Math.Abs(clickLocation.X - rect.Left), Math.Abs(clickLocation.X - rect.Right));
				if (tempDistance < shortestDistanceFromBoundsToClick)
				{
					shortestDistanceFromBoundsToClick = tempDistance;
				}
			}

			// The result is the smaller of the X and Y gaps, not the Euclidean distance. A click
			// inside the rect on both axes gives 0, so a zone that contains the click is picked
			// over one that lies outside it.
			if (yDistanceRoundtripSquared > 0.0)
			{
				double tempDistance = Math.Min(Math.Abs(clickLocation.Y - rect.Top), Math.Abs(clickLocation.Y - rect.Bottom));
				if (tempDistance < shortestDistanceFromBoundsToClick)
				{
					shortestDistanceFromBoundsToClick = tempDistance;
				}
			}
			else if (xDistanceRoundtripSquared <= 0.0)
			{
				// Reached only when the click lies within the rectangle on both axes.
				shortestDistanceFromBoundsToClick = 0.0;
			}

			double shortestDistanceToCorner = Double.MaxValue;
			double topLeftCornerDistance = Math.Pow((clickLocation.X - rect.Left), 2) + Math.Pow((clickLocation.Y - rect.Top), 2);
			shortestDistanceToCorner = Math.Min(shortestDistanceToCorner, topLeftCornerDistance);
			double topRightCornerDistance = Math.Pow((clickLocation.X - rect.Right), 2) + Math.Pow((clickLocation.Y - rect.Top), 2);
			shortestDistanceToCorner = Math.Min(shortestDistanceToCorner, topRightCornerDistance);
			double botLeftCornerDistance = Math.Pow((clickLocation.X - rect.Left), 2) + Math.Pow((clickLocation.Y - rect.Bottom), 2);
			shortestDistanceToCorner = Math.Min(shortestDistanceToCorner, botLeftCornerDistance);
			double botRightCornerDistance = Math.Pow((clickLocation.X - rect.Right), 2) + Math.Pow((clickLocation.Y - rect.Bottom), 2);
			shortestDistanceToCorner = Math.Min(shortestDistanceToCorner, botRightCornerDistance);

			distanceToCorner = shortestDistanceToCorner;
			return shortestDistanceFromBoundsToClick;
		}

		/// <summary>
		/// Splits the clicked line out of its linked stacked text and opens the new line at the
		/// double-click position. It depends on CurrentDrawObject and AnchorPoint, which
		/// OnMouseDoubleClick sets.
		/// </summary>
		private void OpenShapeForEditingInLineMode(ShapeBase shape)
		{
			EditorSurface editorSurface = CurrentEditorSurface as EditorSurface;

			// The clicked object is either the stacked text shape or one of its lines, whose
			// parent group is the stacked text shape.
			StackedTextShape stackedTextShape = CurrentDrawObject as StackedTextShape ?? CurrentDrawObject.ParentGroup as StackedTextShape;

            // The anchor is moved into the stacked text shape's coordinates and then made relative
            // to its rotated bounds, so the caret position is taken before the split changes the
            // shapes.
            Point linkedPosition = CurrentLabel.TranslatePoint(AnchorPoint, stackedTextShape);
            Rect rect = stackedTextShape.RotatedBoundsInDots;
            linkedPosition.Offset(-rect.X, -rect.Y);

			// A split that gives back nothing, or anything other than a rich text entity, ends the
			// method with nothing opened.
			RichTextEntity newEntity = editorSurface.SplitLinkedShape(CurrentLabel.LabelNumber, shape.LabelEntity) as RichTextEntity;
			if (newEntity == null)
				return;

            StackedTextShape newStackedTextShape = CurrentLabel.GetShapes().First(s => s.ContainsLabelEntity(newEntity)) as StackedTextShape;

			if (newStackedTextShape != null)
			{
	            ZoneContainerEntity zeEntity = newStackedTextShape.GetZoneContainer();

				// Wire marking is started on the new stack's zone only when that zone is marked as
				// wiremarked.
				if (zeEntity.IsWiremarked)
		            zeEntity.StartWireMark();
			}
			// A new entity that no stacked text shape holds has no line to open.
			else
				return;

            // The line matching the new entity's line number is selected if needed, opened at the
            // saved position, and redrawn.
            RichTextShape textShape = newStackedTextShape.GetTextShape(newEntity.LineNumber);
            if (!textShape.IsSelected)
                CurrentLabel.SelectTheShape(textShape);
            textShape.OpenForEditing(linkedPosition);
            textShape.Draw();
        }

        /// <summary>
        /// Opens the shape without a position.
        /// </summary>
        private void OpenShapeForEditing(ShapeBase shape)
        {
            OpenShapeForEditing(shape, null);
        }

        /// <summary>
        /// Opens the shape only when CanOpenForEditing is true. Before opening, every other
        /// selected shape on every label is deselected and each label's selection handles are
        /// deleted, so the opened shape is the only selection left.
        /// </summary>
        private void OpenShapeForEditing(ShapeBase shape, Point? position)
        {
            try
            {
                if (shape.CanOpenForEditing)
                {
                    foreach (LabelSurface labelSurface in CurrentEditorSurface.Children.OfType<LabelSurface>())
                    {
                        foreach (Label label in labelSurface.Labels)
                        {
                            foreach (IShape myShape in label.GetShapes())
                            {
                                if (myShape.IsSelected && myShape != shape)
                                {
                                    label.DeselectTheShape(myShape);
                                }
                            }
                            // Handles are deleted on every label, including the one that holds the
                            // shape being opened.
                            label.SelectionGroup.DeleteHandles();
                        }
                    }
                    if (!position.HasValue)
                    {
                        shape.OpenForEditing();
                    }
			        else
			        {
				        shape.OpenForEditing(position.Value);
			        }
		        }
	        }
	        catch (Exception x)
	        {
		        // Any exception during opening is logged and then swallowed, so callers carry on
		        // with their next steps (such as the copy after opening) as if the open had
		        // returned normally.
		        ProxyLogger.Instance.Error(x);
	        }
        }

		#endregion
	}
}
