using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using PrintEngine.Common.Framework.Extensions;
using PrintEngine.LabelPartsDB;
using PrintEngine.UDF;
using PrintEngine.BuildUDF;

namespace PrintEngine.LabelEditor
{
	/// <summary>
	/// Draw tool that places a barcode from a dragged rectangle; after each placement it returns to
	/// the pointer tool unless IsSticky is set.
	/// </summary>
	public class BarcodeTool : ToolBaseWithShapePreview, IStickyTool
	{
		public static readonly Guid ToolGuid = new Guid("9CA4BBBE-7CF5-441b-984D-BF378F122262");
		private const double DefaultFontSize = 10;
		public bool IsSticky { get; set; }

		public override void OnMouseDown(MouseButtonEventArgs e)
		{
			base.OnMouseDown(e);

			if (CurrentLabel == null)
				return;

			// Positions are in label coordinates (dots) and are snapped to the grid before use, so
			// the anchor always sits on a grid point.
			var pPoint = e.GetPosition(CurrentLabel);
			pPoint = CurrentLabel.SnapPointToGrid(pPoint);

			// A preview starts only inside the zone, or anywhere when objects are not constrained
			// to the label; otherwise ShapePreview keeps whatever value it already had.
			if (CurrentLabel.ZoneContains(pPoint) || !CurrentLabel.ConstrainObjectsOnLabel)
			{
				CurrentEditorSurface.CloseOpenShapes();
				CurrentEditorSurface.DeselectAllShapes();
				ShapePreview = ShapePreviewFactory.GetShape(RectangleTool.ToolGuid);
			}
			if (ShapePreview != null)
			{
				ShapePreview.Position = pPoint;
				ShapePreview.Width = 0;
				ShapePreview.Height = 0;
				// The preview starts unrotated so its Position, Width and Height are read as plain
				// axis-aligned bounds on mouse up.
				ShapePreview.Rotation = 0;
				CurrentLabel.AddPreviewShape(ShapePreview);
				// The current label is locked for the length of the drag; OnMouseUp unlocks it on
				// both the valid and the invalid path.
				AllowCurrentLabelToChange = false;
				AnchorPoint = pPoint;
			}
		}

		public override void OnMouseMove(MouseEventArgs e)
		{
			var currentPoint = e.GetPosition(CurrentLabel);
			// remember Px versions of current mouse point and fixed anchor
			if (e.LeftButton == MouseButtonState.Pressed && ShapePreview != null)
			{
				currentPoint = CurrentLabel.SnapPointToGrid(currentPoint);
				if (CurrentLabel.ConstrainObjectsOnLabel)
				{
					// ConstrainRectToLabel adjusts to the border of the label but can cut off the preview
					//	rectangle
					currentPoint = CurrentLabel.ConstrainPointToLabel(currentPoint);
				}
				// Rect built from two corners normalises a drag in any direction, so Width and
				// Height are never negative.
				var bounds = new Rect(AnchorPoint, currentPoint);	// in dots
				ShapePreview.Position = bounds.TopLeft;
				ShapePreview.Width = bounds.Width;
				ShapePreview.Height = bounds.Height;
				ShapePreview.Draw();

				CurrentLabel.RaiseEvent(new UpdateRulerObjectTrackLineEventArgs(Label.UpdateRulerObjectTrackLineEvent, CurrentLabel, ShapePreview.RotatedBounds, true));
			}
		}

		public override void OnMouseUp(MouseButtonEventArgs e)
		{
			base.OnMouseUp(e);

			if (ShapePreview == null)
				return;


			if (IsShapeValid())
			{
				// At a view rotation of 90 or 270 the preview's on-screen width and height are
				// swapped relative to the label, so they are exchanged before conversion to
				// inches.
				var transposed = CurrentEditorSurface.LabelViewRotation == 90 || CurrentEditorSurface.LabelViewRotation == 270;
				var w = transposed ? ShapePreview.Height : ShapePreview.Width;
				var h = transposed ? ShapePreview.Width : ShapePreview.Height;
				var bounds = new Rect(ShapePreview.Position, new Size(w, h));    // note width and height, when rotate, may be transposed
				var shape = CreateShapeFromRect(CurrentLabel, bounds.DotsToInches());
				AdjustShapeForLabelViewRotation(shape);
			}
			else
			{
				//shape is no longer valid
				CurrentLabel.RemoveVisualFromLabel(ShapePreview as UIElement);
			}
			ShapePreview = null;
			AllowCurrentLabelToChange = true;
			// Rect.Empty with false clears the ruler track lines that OnMouseMove drew.
			CurrentLabel.RaiseEvent(new UpdateRulerObjectTrackLineEventArgs(Label.UpdateRulerObjectTrackLineEvent, CurrentLabel, Rect.Empty, false));

			// Change the current tool back to the pointer tool.
			if (!IsSticky)
			{
				Label.CurrentTool = ToolFactory.GetTool(PointerTool.ToolGuid);
				CurrentEditorSurfaceView.Cursor = Label.CurrentTool.GetToolCursor(e);
			}
		}

		/// <summary>
		/// Cancels the view rotation so the placed barcode looks unrotated on screen; returns early
		/// when the layout transform has no rotation or the angle is 0.
		/// </summary>
		private void AdjustShapeForLabelViewRotation(IShape shape)
		{
			var myTransformMatrix = CurrentLabel.LayoutTransform as TransformGroup;
			if (myTransformMatrix is null) return;
			var rotationInTransform = myTransformMatrix.Children.OfType<RotateTransform>().FirstOrDefault();
			if (rotationInTransform is null) return;
			// Converts the view angle into the opposite rotation, e.g. a view angle of 90 gives
			// labelRotation 270.
			var labelRotation = (360 - rotationInTransform.Angle) % 360;
			if (labelRotation == 0) return;

			//nominal bounds with label rotation, adjusted to position they *should* be in
			var oldBoundsWithLabelRotation = new Rect(ShapePreview.Position, new Size(ShapePreview.Width, ShapePreview.Height));
			// The preview's top-left is taken through the layout transform, and the barcode's own
			// size replaces the preview size.
			var newPositionWithLabelRotation = myTransformMatrix.TransformBounds(oldBoundsWithLabelRotation).TopLeft;
			var boundsWithLabelRotation = new Rect(newPositionWithLabelRotation, shape.BoundsInDots.Size);

			//calculate bounds with opposite of label rotation (to counteract grid rotation)
			var cx = boundsWithLabelRotation.Left + boundsWithLabelRotation.Width / 2;
			var cy = boundsWithLabelRotation.Top + boundsWithLabelRotation.Height / 2;
			var rotateAroundCenter = new RotateTransform(labelRotation, cx, cy);
			var newBoundsinDots = rotateAroundCenter.TransformBounds(boundsWithLabelRotation);
			// Turns the box about its centre, then maps it back through the inverse layout
			// transform to get the label position.
			var newBoundsInDots = myTransformMatrix.Inverse.TransformBounds(newBoundsinDots); //rotate by negative label rotation

			//set entity properties based on the bounds after inverse rotation;
			var position = newBoundsInDots.TopLeft.DotsToInches();
			shape.LabelEntity.Position = position;
			// Turning the entity by the same labelRotation makes the view rotation and the entity
			// rotation add up to zero on screen.
			shape.Rotate(labelRotation); //transform rotation by label rotation to have net effect of zero

			//in case of human readable text make sure to rotate it by the new grid rotation
			if (shape.LabelEntity is BarcodeEntity barcodeEntity)
			{
				var entities = barcodeEntity.GetAllHumanReadableEntities();
				foreach (var entity in entities)
				{
					// Free human-readable text has its own shapes and would keep the old
					// orientation unless it is turned with the barcode.
					var hrTextShapes = ((EditorSurface)CurrentLabel.EditorSurfaceProperties).GetShapesForEntity(entity).ToList();
					foreach (var textShape in hrTextShapes)
					{
						textShape.Rotate(labelRotation);
					}
				}
			}
			// Workaround: a selected shape announces the selection change once more.
			if (shape.IsSelected)
			{
				((EditorSurface)CurrentLabel.EditorSurfaceProperties).OnSelectionChanged();
			}
			// end workaround
		}

		public override Cursor GetToolCursor()
		{
			return Cursors.Cross;
		}

		public override bool IsDrawTool()
		{
			return true;
		}

		public override IShape CreateShapeFromRect(Label label, Rect bounds)
		{
			return CreateShapeFromRect(label, bounds, true);
		}

		public override IShape CreateShapeFromPoints(Label label, IList<Point> points)
		{
			return CreateShapeFromPoints(label, points, true);
		}

		/// <summary>
		/// Only the first two points are used, as opposite corners; a list with fewer than two
		/// points throws.
		/// </summary>
		public IShape CreateShapeFromPoints(Label label, IList<Point> points, bool openForEditing)
		{
			if (points.Count < 2)
				throw new ArgumentException("Argument 'points' must contain at least 2 Point objects", nameof(points));

			//calculate rect from points
			var rect = new Rect(points[0], points[1]);

			return CreateShapeFromRect(label, rect, openForEditing);
		}

		/// <summary>
		/// Bounds are in inches. Defaults are applied before the value override, so Codabar and GS1
		/// types keep their required sample value.
		/// </summary>
		public IShape CreateShapeFromRect(Label label, Rect bounds, bool openForEditing)
		{
			var be = MakeCoreEntities.CreateBarcode(label.Region, bounds);

			var hrl = be.HumanReadableLocation;
			// Fix for the editor surface not showing a change after you drag a barcode shape's corner
			var editor = label.EditorSurfaceProperties as EditorSurface;

			var barcodeShape = ShapeFactory.GetShape(ToolGuid, be, label.LabelNumber);

			// For DataBar Expanded the default bearer-box setting is first synced from the new
			// entity, so applying the defaults does not overwrite it.
			if (label.EditorSurfaceProperties.DefaultProperties.BarcodeProperties.BarcodeType == BarcodeType.GS1_DataBarExpanded)
				label.EditorSurfaceProperties.DefaultProperties.BarcodeProperties.IsBearerBox = be.IsBearerBox;

			label.EditorSurfaceProperties.DefaultProperties.Apply(be);

			// Runs after the defaults are applied, so min/max truncation keys copied from the
			// defaults are removed as well.
			StripMinMaxDynamicProperties(be);

			if (be.BarcodeType == BarcodeType.Codabar)
			{
				be.Value = BarcodeEntity.CodabarBarcodeValue;
			}
			else if (be.BarcodeType.IsGs1TypeBarcode())
			{
				be.Value = BarcodeEntity.DefaultBarcodeValue;
			}

			// need to do this last because MouseUp causes editing to end (7/9/2009)
			using (CurrentLabel.EditorSurfaceProperties.DeclareChangeBlock())
			{
				FinishMouseUp(ShapePreview, barcodeShape, CurrentLabel);

				// Force HRT to redetermine its bounds:
				if (barcodeShape is IBarcodeShape barcodeShapeWithHr)
				{
					// This is only used because of a bug.  It is only a problem because
					//	the bounds of the barcode are being updated when the HRTs are modified
					//	or added.  The dirty hack is that if the barcode has data it is not updated.
					//	The real bug, where the barcode is changing its bounds, is harder to fix
					//	but when it is fixed this hack can be removed.
					barcodeShapeWithHr.HasBarcodeData = false;
				}

				if (openForEditing)
					barcodeShape.OpenForEditing();

				if (be.HumanReadableLocation.Equals(PositionPoint.Global_Free) && editor != null)
				{
					BarcodeHumanReadableEntitiesHelper.AddFreeHumanReadableText(barcodeShape as BarcodeShape, editor, hrl);
					//only look for first HRT because first link shape should have the newly associated HRT
					barcodeShape = editor.GetShapesForEntity(be).FirstOrDefault();
				}
			}

			// Fix the height if needed to keep the barcode on the part.
			var zone = editor.PartInfo.Zones.FirstOrDefault(z => z.ZoneType == ZoneType.Body);
			var partHeight = zone?.Height ?? editor.PartInfo.Height; // height in 1/10000 inch
			var partWidth = zone?.Width ?? editor.PartInfo.Width; // width in 1/10000 inch
			var labelRotatedSideways = editor.PartInfo.Rotation == 90 || editor.PartInfo.Rotation == 270;
			var isPortraitOut = editor.PartInfo.OutputOrientation == LabelOutputOrientation.Portrait;
			// Uses the part height when portrait output and a sideways label agree (both true or
			// both false), otherwise the width, so the measured side matches the barcode's height
			// direction.
			var fromHeight = (!(isPortraitOut ^ labelRotatedSideways)) ? partHeight : partWidth;
			var partDimension = fromHeight / 10000.0; // convert to inches

			// Make sure it is less than 1 inch (this method is not meant for parts much larger than that; certainly not like 5 inches).
			if (partDimension > 0 && partDimension <= 1)
			{
				be.Height = partDimension * .90; // slightly smaller than the part (where "partHeight" is)
				be.Font.Size = 11;
			}
			return barcodeShape;
		}

		public IShape CreateShapeFromRect(Label label, Rect bounds, string text, BarcodeType barcodeType, string fontFamily, double fontSize)
		{
			var be = MakeCoreEntities.CreateBarcode(label.Region, bounds, text, barcodeType, fontFamily, fontSize);

			label.EditorSurfaceProperties.DefaultProperties.Apply(be);

			return ShapeFactory.GetShape(ToolGuid, be, label.LabelNumber);
		}

		/// <summary>
		/// Removes each key only when it exists; a null entity does nothing.
		/// </summary>
		private static void StripMinMaxDynamicProperties(EntityWithDynamicProperties entity)
		{
			// remove properties used to optimize truncation for certain barcode types
			if (entity is null) return;
			if (entity.ContainsBooleanPropertyKey("UseMinMaxValues"))
			{
				entity.RemoveBoolProperty("UseMinMaxValues");
			}
			if (entity.ContainsDoublePropertyKey("BarcodeMaxWidth"))
			{
				entity.RemoveDoubleProperty("BarcodeMaxWidth");
			}
			if (entity.ContainsDoublePropertyKey("BarcodeMinXDim"))
			{
				entity.RemoveDoubleProperty("BarcodeMinXDim");
			}
			if (entity.ContainsDoublePropertyKey("BarcodeMaxXDim"))
			{
				entity.RemoveDoubleProperty("BarcodeMaxXDim");
			}
		}
	}
}
