using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using PrintEngine.LabelEditor.Properties;
using PrintEngine.UDF;
using PrintEngine.Common.Framework.Extensions;

namespace PrintEngine.LabelEditor
{
	/// <summary>
	/// Implementation of the PolyPolyLine Tool.
	/// </summary>
	public class PolyPolyLineTool : ToolBaseWithShapePreview, IStickyTool, IInterruptableTool
	{
		#region ToolGuid

		/// <summary>
		/// The Tool Guid.
		/// </summary>
		public static readonly Guid ToolGuid = new Guid("3ED3AD31-8011-4d20-B127-51BC56A0BED3");

		#endregion

		#region PolyShapePreview

		private PolyPolyLineShapePreview PolyShapePreview { get; set; }

		#endregion

		#region ClosePathCursor

		private static Cursor _closePathCursor;

		#endregion

		#region IsSticky
		/// <summary>
		/// Indicates whether this tool should be kept as the default tool after it is used or whether
		/// the default tool should revert to the pointer tool.
		/// </summary>
		public bool IsSticky { get; set; }
		#endregion

		#region constructors
		/// <summary>
		/// Default Constructor.
		/// </summary>
		public PolyPolyLineTool()
		{
		}
		#endregion

		#region methods
		#region OnMouseDown
		/// <summary>
		/// Handles the MouseDown event of the Tool.  This event is raised when the mouse is
		/// clicked on the current label in the editor.
		/// </summary>
		/// <param name="e">Event Arguments containing additional information about this event.</param>
		public override void OnMouseDown(MouseButtonEventArgs e)
		{
			base.OnMouseDown(e);

			if (CurrentLabel == null) return;

			// Get the point where the mouse was down in the label's coordinate space and fix 
			// the size of this new object to the current snap if it is being used.
			AllowCurrentLabelToChange = false;
			Point startPoint = e.GetPosition(CurrentLabel);
			startPoint = CurrentLabel.SnapPointToGrid(startPoint);

			// A right click finishes the line only once more than one point exists; with fewer
			// points it falls through to the branches below.
			if (e.ChangedButton == MouseButton.Right && ShapePreview != null && ShapePreview.Points.Count() > 1)
			{
				// End the poly poly line on right click
				var shape = ShapeFactory.GetShape(ToolGuid, ShapePreview.LabelEntity, CurrentLabel.LabelNumber);
				AdjustShapeForLabelViewRotation(shape);

				using (CurrentLabel.EditorSurfaceProperties.DeclareChangeBlock())
				{
					FinishMouseUp(ShapePreview, shape, CurrentLabel);
				}

				// Clean up
				ShapePreview.Points.Clear();
				ShapePreview = null;

				// Non-sticky tools return to the pointer tool after each finished shape.
				if (!IsSticky)
				{
					Label.CurrentTool = ToolFactory.GetTool(PointerTool.ToolGuid);
					CurrentEditorSurfaceView.Cursor = Label.CurrentTool.GetToolCursor(e);
				}
				AllowCurrentLabelToChange = true;
			}
			else if (PointCloseToStart(startPoint) && ShapePreview != null && ShapePreview.Points.Count() > 2)
			{
				// Close the poly poly line
				var shape = ShapeFactory.GetShape(ToolGuid, ShapePreview.LabelEntity, CurrentLabel.LabelNumber);
				var polyPolyEntity = shape.LabelEntity as PolyPolyLineEntity;
				if (polyPolyEntity != null)
				{
					// Get rid of the last point
					if (polyPolyEntity.PolyLines != null && polyPolyEntity.PolyLines.Count == 1)
					{
						// The preview always ends with the rubber-band point sitting near the
						// start, so it is dropped before the shape is closed; otherwise the closed
						// outline would hold a near-duplicate of the first point.
						var polyLine = polyPolyEntity.PolyLines.First();
						polyLine.Points.Remove(polyLine.Points.Last());
					}

					polyPolyEntity.IsClosed = true;
				}

				CurrentLabel.EditorSurfaceProperties.DefaultProperties.Apply(polyPolyEntity);

				// Adjust points if label has been rotated
				AdjustShapeForLabelViewRotation(shape);

				using (CurrentLabel.EditorSurfaceProperties.DeclareChangeBlock())
				{
					FinishMouseUp(ShapePreview, shape, CurrentLabel);
				}

				// Clean up
				ShapePreview = null;

				if (!IsSticky)
				{
					Label.CurrentTool = ToolFactory.GetTool(PointerTool.ToolGuid);
					CurrentEditorSurfaceView.Cursor = Label.CurrentTool.GetToolCursor(e);
				}
				AllowCurrentLabelToChange = true;
			}
			else if (CurrentLabel.ZoneContains(startPoint) ||
					 !CurrentLabel.ConstrainObjectsOnLabel)
			{
				if (ShapePreview == null)
				{
					// Other open shapes are closed and the selection is cleared before a new
					// preview is started, so the new line does not join an existing edit.
					CurrentEditorSurface.CloseOpenShapes();
					CurrentEditorSurface.DeselectAllShapes();

					ShapePreview = ShapePreviewFactory.GetShape(ToolGuid);
					PolyShapePreview = ShapePreview as PolyPolyLineShapePreview;
					if (PolyShapePreview != null)
					{
						// The preview starts unrotated; the view rotation is applied only to the
						// finished shape.
						ShapePreview.Rotation = 0.0;
						ShapePreview.Points.Add(startPoint);
						// Two identical points are added: the first is the fixed start, the second
						// is the rubber-band point that OnMouseMove keeps replacing.
						ShapePreview.Points.Add(startPoint);
						ShapePreview.Position = PolyShapePreview.GetUpperLeftCornerOfAllPoints();
						ShapePreview.LabelEntity = CreatePolyPolyEntityFromPoints();
						CurrentLabel.AddPreviewShape(ShapePreview);
						ShapePreview.Draw();
					}
				}
				else
				{
					if (PolyShapePreview != null)
					{
						// The last point is the rubber-band point that follows the mouse, so it is
						// replaced by the clicked point plus a fresh rubber-band copy; the point
						// count grows by one per click.
						ShapePreview.Points.RemoveAt(ShapePreview.Points.Count - 1);
						ShapePreview.Points.Add(startPoint);
						ShapePreview.Points.Add(startPoint);
						ShapePreview.Position = GetUpperLeftCornerOfAllPoints();
					}
				}
			}
		}
		#endregion

		#region OnMouseMove
		/// <summary>
		/// Handles the MouseMove event for the tool.  This event is raised after the mouse
		/// has been moved in the label.  If the user has pressed the mouse down, this tool
		/// has been selected and the current point is located in the label's drawable area
		/// a new shape of the specified type for this tool is created and added to the label.
		/// </summary>
		/// <param name="e">Event Arguments containing additional information about this event.</param>
		public override void OnMouseMove(MouseEventArgs e)
		{
			var currentPoint = e.GetPosition(CurrentLabel);
			currentPoint = CurrentLabel.SnapPointToGrid(currentPoint);

			PolyShapePreview = ShapePreview as PolyPolyLineShapePreview;

			if (ShapePreview != null)
			{
				// While drawing, the rubber-band point is clamped to the label, but the first
				// click is only checked against the zone.
				if (CurrentLabel.ConstrainObjectsOnLabel)
				{
					currentPoint = CurrentLabel.ConstrainPointToLabel(currentPoint);
				}

				if (ShapePreview.Points.Count() > 0)
				{
					// The last point is always the rubber-band point; it is replaced rather than
					// appended so that moving the mouse never adds vertices.
					ShapePreview.Points.RemoveAt(ShapePreview.Points.Count - 1);
					ShapePreview.Points.Add(currentPoint);
					ShapePreview.Position = GetUpperLeftCornerOfAllPoints();
					PolyShapePreview.ModifyLabelEntity();
					ShapePreview.Draw();
				}

				// The close cursor is offered under the same more-than-two-points rule that
				// OnMouseDown uses to close the shape.
				if (ShapePreview.Points.Count() > 2)
				{
					if (PointCloseToStart(currentPoint))
					{
						CurrentEditorSurfaceView.Cursor = GetClosePathCursor();
					}
					else
					{
						CurrentEditorSurfaceView.Cursor = GetToolCursor();
					}
				}

				CurrentLabel.RaiseEvent(new UpdateRulerObjectTrackLineEventArgs(Label.UpdateRulerObjectTrackLineEvent, CurrentLabel, ShapePreview.RotatedBounds,
												 true));
			}
		}
		#endregion

		#region OnMouseUp
		/// <summary>
		/// Handles the MouseUp event of the Tool.  This event is raised after the mouse button
		/// is released in the label.
		/// </summary>
		/// <param name="e">Event Arguments containing additional information about this event.</param>
		public override void OnMouseUp(MouseButtonEventArgs e)
		{
			base.OnMouseUp(e);

			// This tool uses the mouse up for other things besides normal operation so give back
			// control of the pointer tool on a right click here.
			if (e.ChangedButton == MouseButton.Right)
			{
				// A right click always unlocks the label here, even when the right-button down did
				// not finish a shape.
				AllowCurrentLabelToChange = true;
			}
		}
		#endregion

		#region AdjustShapeForLabelViewRotation
		/// <summary>
		/// Adjusts the shape rotation in accordance with the current label view rotation.
		/// This is needed because the shape points are calculated correctly for the rotation of the 
		/// label view, but not the displayed shape's rotation.  The next mouse move will override
		/// this adjustment.
		/// </summary>
		/// <param name="shape">The shape to adjust.</param>
		private static void AdjustShapeForLabelViewRotation(IShape shape)
		{
			var transform = CurrentLabel.LayoutTransform as TransformGroup;
			if (transform != null)
			{
				var rotationTransform = transform.Children.OfType<RotateTransform>().FirstOrDefault();
				if (rotationTransform != null)
				{
					// The shape is rotated against the view rotation; for example, a view rotated
					// 90 gives 270, and a view at 0 or 360 gives 0 and is skipped.
					double angle = (360.0 - rotationTransform.Angle) % 360;
					if (angle != 0.0)
					{
						var bounds = shape.BoundsInInches;
						double centerX = bounds.Left + bounds.Width/2;
						double centerY = bounds.Top + bounds.Height/2;

						var transform2 = new RotateTransform(angle, centerX, centerY);
						shape.Rotate(angle);

						// Force redraw if selection adorner is active to reset the rotation and transform
						if (shape.IsSelected)
							((EditorSurface)CurrentLabel.EditorSurfaceProperties).OnSelectionChanged();
					}
				}
			}
		}
		#endregion

		#region GetToolCursor
		/// <summary>
		/// Returns the cursor used when this tool is being used.
		/// </summary>
		/// <returns>The cursor.</returns>
		public override Cursor GetToolCursor()
		{
			return Cursors.Cross;
		}
		#endregion

		#region IsShapeValid
		/// <summary>
		/// Polys are always valid because the user decides when a poly is created (by right
		/// clicking or clicking near the start point).
		/// </summary>
		protected override bool IsShapeValid()
		{
			return true;
		}
		#endregion

		#region IsDrawTool
		/// <summary>
		/// Indicates whether this tool is able to draw additional shapes.
		/// </summary>
		/// <returns></returns>
		public override bool IsDrawTool()
		{
			return true;
		}
		#endregion

		#region CreateShapeFromPoints
		/// <summary>
		/// Creates a PolyLineShape from a List of Points.  This is used for undo/redo operations.
		/// </summary>
		/// <param name="label">The label the shape belongs to.</param>
		/// <param name="points">A list of Points defining the elements of the PolyLineShape.</param>
		/// <exception cref="ArgumentException">Thrown if the List contains less than 2 Points.</exception>
		/// <returns>The resulting PolyLineShape</returns>
		public override IShape CreateShapeFromPoints(Label label,
													 IList<Point> points)
		{
			// Fewer than two points cannot form a line segment.
			if (points.Count < 2)
				throw new ArgumentException(
					"Argument 'points' must contain at least 2 Point objects", "points");

			var polyLines = new List<PolyLine>(1);
			var polyLine = new PolyLine();

			for (int i = 0; i < points.Count; i++)
			{
				// Points are converted to inches but not offset, unlike the preview entity, which
				// stores them relative to its position.
				polyLine.Points.Add(points[i].DotsToInches());
			}

			polyLines.Add(polyLine);

			var entity = MakeCoreEntities.CreatePolyPoly(label.Region, polyLines);
			label.EditorSurfaceProperties.DefaultProperties.Apply(entity);

			return ShapeFactory.GetShape(ToolGuid, entity, label.LabelNumber);
		}
		#endregion

		#region PointCloseToStart
		/// <summary>
		/// Determines if a point is very close to start.
		/// </summary>
		/// <param name="point">The point to test.</param>
		/// <returns>True if within 10 pixels of start point.</returns>
		private bool PointCloseToStart(Point point)
		{
			var result = false;

			// With two points or fewer the rubber-band point is still the start itself, so every
			// position would count as close.
			if (ShapePreview != null && ShapePreview.Points.Count > 2)
			{
				var x = Math.Abs(ShapePreview.Points[0].X - point.X);
				var y = Math.Abs(ShapePreview.Points[0].Y - point.Y);

				// The distance is measured in label coordinates, so the 10-unit threshold scales
				// with them; for example, offsets of 6 and 8 give 10, which is not close.
				if (Math.Sqrt(x * x + y * y) < 10)
				{
					result = true;
				}
			}

			return result;
		}
		#endregion

		#region CreatePolyPolyEntityFromPoints
		/// <summary>
		/// Creates a PolyPolyLineEntity from the preview's list of points.
		/// </summary>
		/// <exception cref="ArgumentException">Thrown if the List contains less than 2 Points.</exception>
		/// <returns>The resulting PolyPolyLineEntity</returns>
		private PolyPolyLineEntity CreatePolyPolyEntityFromPoints()
		{
			if (ShapePreview.Points.Count < 2)
				throw new ArgumentException(
					"Argument 'points' must contain at least 2 Point objects", "points");

			var polyLines = new List<PolyLine>();
			var polyLine = new PolyLine();

			for (int i = 0; i < ShapePreview.Points.Count; i++)
			{
				// Points are stored relative to the preview position, which is the upper-left
				// corner of all points, then converted from dots to inches.
				Point p = new Point(ShapePreview.Points[i].X - ShapePreview.Position.X,
									ShapePreview.Points[i].Y - ShapePreview.Position.Y).DotsToInches();
				polyLine.Points.Add(p);
			}

			polyLines.Add(polyLine);

			var entity = MakeCoreEntities.CreatePolyPoly(CurrentLabel.Region, polyLines);
			CurrentLabel.EditorSurfaceProperties.DefaultProperties.Apply(entity);

			entity.IsClosed = false;
			// Hide the fill color, if any, until the shape is closed.

			// We need to preserve the fill color as the new Background color. Otherwise, if it is colored
			// and then closed, the entire label might be colored due to accumulated shape drawings.
			entity.BackColor = entity.ForeColor;

			return entity;
		}
		#endregion

		#region GetUpperLeftCornerOfAllPoints
		/// <summary>
		/// Gets the x,y for the upper left of the whole shape
		/// </summary>
		/// <returns></returns>
		private Point GetUpperLeftCornerOfAllPoints()
		{
			// Starting at double.MaxValue means any point lowers it; with no points the corner
			// stays at MaxValue.
			var upperLeftCorner = new Point(double.MaxValue, double.MaxValue);

			foreach (var point in ShapePreview.Points)
			{
				if (point.X < upperLeftCorner.X)
				{
					upperLeftCorner = new Point(point.X, upperLeftCorner.Y);
				}

				if (point.Y < upperLeftCorner.Y)
				{
					upperLeftCorner = new Point(upperLeftCorner.X, point.Y);
				}
			}

			return upperLeftCorner;
		}
		#endregion

		#region Interrupt
		/// <summary>
		/// Interrupts the current action.
		/// </summary>
		public void Interrupt()
		{
			if (ShapePreview != null)
			{
				// The preview visual is removed directly before the reference is cleared.
				CurrentLabel.RemoveVisualFromLabel((UIElement)ShapePreview);
				AllowCurrentLabelToChange = true;
				ShapePreview = null;
			}
		}
		#endregion

		#region GetClosePathCursor
		/// <summary>
		/// Gets the close path cursor.
		/// </summary>
		/// <returns></returns>
		private static Cursor GetClosePathCursor()
		{
			if (_closePathCursor == null)
			{
				// Get a stream from the resources.
				using (var stream = new MemoryStream(Resources.ClosePathPointer))
				{
					// Create the cursor with the specified stream.
					_closePathCursor = new Cursor(stream);
				}
			}
			return _closePathCursor;
		}
		#endregion
		#endregion
	}
}
