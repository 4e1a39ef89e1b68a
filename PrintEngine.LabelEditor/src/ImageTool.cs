/*
 * Places image shapes on a label by dragging out a rectangle, and fits an image shape to a newly
 * applied picture. OnMouseDown snaps the press point to the grid and, when the point lies inside
 * the zone or objects are not constrained, starts a rectangle preview anchored there. OnMouseMove
 * stretches that preview toward the snapped pointer. OnMouseUp turns it into an image shape in
 * inches, counter-rotates it for the label view and fits it to the bitmap's aspect ratio.
 * ShapePreview, AnchorPoint and AllowCurrentLabelToChange are shared by the three handlers, so
 * move and up do nothing until a down has created a preview.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using PrintEngine.BuildUDF;
using PrintEngine.Common.Framework.Extensions;
using PrintEngine.UDF;

namespace PrintEngine.LabelEditor
{
	/// <summary>
	/// The image tool
	/// </summary>
	public class ImageTool : ToolBaseWithShapePreview, IStickyTool
	{
		/// <summary>
		/// Identifier passed to ShapeFactory so it builds an image shape for entities made by this
		/// tool.
		/// </summary>
		public static readonly Guid ToolGuid = new Guid("006A4243-C44E-47D3-86E4-690ADD99A87E");
		/// <summary>
		/// When false, finishing a drag switches the current tool back to the pointer tool.
		/// </summary>
		public bool IsSticky { get; set; }

		public override void OnMouseDown(MouseButtonEventArgs e)
		{
			base.OnMouseDown(e);

			if (CurrentLabel == null)
				return;

			var pPoint = e.GetPosition(CurrentLabel);
			pPoint = CurrentLabel.SnapPointToGrid(pPoint);

			// If the press misses the zone while objects are constrained, no new preview is made
			// and ShapePreview keeps its prior value.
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
				ShapePreview.Rotation = 0;
				CurrentLabel.AddPreviewShape(ShapePreview);
				// Holds the current label fixed for the rest of the drag; OnMouseUp sets it back
				// to true.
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
				// Rect built from two corners normalizes itself, so dragging up or left still
				// gives a positive size: anchor (100,100) and pointer (40,60) give top-left
				// (40,60), size 60 x 40.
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

			// Nothing to finish when mouse down did not start a preview.
			if (ShapePreview == null)
				return;
			if (IsShapeValid())
			{
				var bounds = new Rect(ShapePreview.Position, new Size(ShapePreview.Width, ShapePreview.Height));	// in dots
				// A click without a drag gets a square half the label's smaller side, e.g. a 400 x
				// 300 label gives a 150 x 150 square.
				if (ShapePreview.Width == 0 && ShapePreview.Height == 0)
				{
					// figure out reasonable size to place on click if user released mouse at same point they started click
					var defaultSize = 0.5 * Math.Min(CurrentLabel.ActualWidth, CurrentLabel.ActualHeight);
					bounds = new Rect(ShapePreview.Position, new Size(defaultSize, defaultSize));		// small but visible rectangle
				}
				// The preview works in dots while entities are created in inches.
				var boundsInches = bounds.DotsToInches();
				var imageShape = CreateShapeFromRect(CurrentLabel, boundsInches);
				FinishMouseUp(ShapePreview, imageShape, CurrentLabel);
				using (CurrentLabel.EditorSurfaceProperties.DeclareChangeBlock())
				{
					AdjustShapeForLabelViewRotation(imageShape);
					imageShape.OpenForEditing();
					var ims = imageShape as ImageShape;
					// Aspect fitting runs only for a loaded image set to aspect sizing, a box at
					// least 0.05 inch each way and nonzero bitmap sides, which keeps both ratio
					// divisions away from zero.
					if (ims.UdfImage != null &&
						ims.UdfImage.IsLoaded &&
						ims.UdfImage.SizeType == SizingType.Aspect &&
						boundsInches.Width >= 0.05 &&
						boundsInches.Height >= 0.05 &&
						ims.UdfImage.OriginalBitmapHeight != 0 &&
						ims.UdfImage.OriginalBitmapWidth != 0)
					{
						// If the bitmap is relatively wider than the box, the width is kept and
						// the height derived; otherwise the height is kept. A 200 x 100 bitmap in
						// a 1 x 1 inch box becomes 1 x 0.5 inch.
						if (ims.UdfImage.OriginalBitmapHeight / ims.UdfImage.OriginalBitmapWidth < (ims.BoundsInDots.Height / ims.BoundsInDots.Width))
						{
							imageShape.SetShapeSize(new Size(boundsInches.Width, boundsInches.Width * (ims.UdfImage.OriginalBitmapHeight / ims.UdfImage.OriginalBitmapWidth)));
						}
						else
						{
							imageShape.SetShapeSize(new Size(boundsInches.Height * (ims.UdfImage.OriginalBitmapWidth / ims.UdfImage.OriginalBitmapHeight), boundsInches.Height));
						}
					}

					imageShape.Draw();
					imageShape.MoveAndDrawHandles();
					//1710: Make sure the size of Shape Property textbox boxes gets updated.
					CurrentLabel.RaiseEvent(new RoutedEventArgs(Label.ReloadPropertiesEvent, CurrentLabel));
				}
			}
			else
			{
				//shape is no longer valid
				CurrentLabel.RemoveVisualFromLabel(ShapePreview as UIElement);
			}
			// Clears the shared drag state, unlocks the label and sends an empty, inactive track
			// rectangle so the rulers clear their lines.
			ShapePreview = null;
			AllowCurrentLabelToChange = true;
			CurrentLabel.RaiseEvent(new UpdateRulerObjectTrackLineEventArgs(Label.UpdateRulerObjectTrackLineEvent, CurrentLabel, Rect.Empty, false));
			// Change the current tool back to the pointer tool.
			if (!IsSticky)
			{
				Label.CurrentTool = ToolFactory.GetTool(PointerTool.ToolGuid);
				CurrentEditorSurfaceView.Cursor = Label.CurrentTool.GetToolCursor(e);
			}
		}

		private static void AdjustShapeForLabelViewRotation(IShape shape)
		{
			// Returns without change unless the label's layout transform is a group holding a
			// rotate transform whose net rotation is nonzero.
			var myTransformMatrix = CurrentLabel.LayoutTransform as System.Windows.Media.TransformGroup;
			if (myTransformMatrix is null) return;
			var rotationInTransform = myTransformMatrix.Children.OfType<System.Windows.Media.RotateTransform>().FirstOrDefault();
			if (rotationInTransform is null) return;

			// Converts the view angle to the rotation that cancels it: a view angle of 90 gives
			// 270, and 0 or 360 give 0.
			var labelRotation = (360 - rotationInTransform.Angle) % 360;
			if (labelRotation == 0) return;

			//calculate bounds with opposite of label rotation
			var boundsInInches = shape.BoundsInInches;
			var cx = boundsInInches.Left + boundsInInches.Width / 2;
			var cy = boundsInInches.Top + boundsInInches.Height / 2;
			// TransformBounds returns the axis-aligned box of the rotated rectangle; for quarter
			// turns this swaps width and height about the same center, e.g. 2 x 1 at (0,0) becomes
			// 1 x 2 at (0.5,-0.5).
			var rotateAroundCenter = new RotateTransform(labelRotation, cx, cy);
			var newBounds = rotateAroundCenter.TransformBounds(boundsInInches);
			shape.LabelEntity.Width = newBounds.Width;
			shape.LabelEntity.Height = newBounds.Height;
			shape.LabelEntity.Position = newBounds.TopLeft;

			// Turning the shape by the same amount makes its net rotation on the rotated view
			// zero.
			shape.Rotate(labelRotation); //transform rotation by label rotation to have net effect of zero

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

		public override IShape CreateShapeFromPoints(Label label, System.Collections.Generic.IList<Point> points)
		{
			// Only the first two points are used, as opposite corners of the rectangle.
			if (points.Count < 2)
				throw new ArgumentException("Argument 'points' must contain at least 2 Point objects", nameof(points));

			//calculate rect from points
			var rect = new Rect(points[0], points[1]);

			return CreateShapeFromRect(label, rect);
		}

		public override IShape CreateShapeFromRect(Label label, Rect bounds)
		{
			// The entity starts with an empty image path; the label's default properties are
			// applied before the shape is built.
			var imageE = MakeCoreEntities.CreateImage(label.Region, bounds, string.Empty, false);
			label.EditorSurfaceProperties.DefaultProperties.Apply(imageE);
			return ShapeFactory.GetShape(ToolGuid, imageE, label.LabelNumber);
		}

		public IShape CreateShapeFromRect(Label label, Rect bounds, string imagePath, bool stretchImage)
		{
			var imageE = MakeCoreEntities.CreateImage(label.Region, bounds, imagePath, false);
			label.EditorSurfaceProperties.DefaultProperties.Apply(imageE);
			return ShapeFactory.GetShape(ToolGuid, imageE, label.LabelNumber);
		}

		/// <summary>
		/// Applies the image.
		/// </summary>
		/// <param name="args">The <see cref="PromptForImageEventArgs"/> instance containing the event data.</param>
		public static void ApplyImage(PromptForImageEventArgs args, bool setShapeSize = true)
		{
			// Returns without change when the shape is not an ImageShape.
			var shape = args.Shape;
			var imageShape = shape as ImageShape;
			if (imageShape == null)
				return;

			//Make sure the image does not open up in grey scale during an update.
			if (args.PreventBackgroundColorChanging)
				imageShape.KeepOriginalColor = true;

			// KeepOriginalColor is only set around this call and reset right after; a true result
			// closes editing on the shape.
			var calibrated = imageShape.ApplyImage(args);
			imageShape.KeepOriginalColor = false;
			if (calibrated)
			{
				imageShape.CloseEditing();
			}

			// Bounds are read after the image is applied, so the fitting below uses the shape's
			// current size.
			var boundsInches = shape.BoundsInInches;

			if (imageShape.UdfImage != null && imageShape.UdfImage.IsLoaded)
			{
				if (imageShape.UdfImage.SizeType == SizingType.Aspect &&
					boundsInches.Width >= 0.05 &&
					boundsInches.Height >= 0.05 &&
					imageShape.UdfImage.OriginalBitmapHeight != 0 &&
					imageShape.UdfImage.OriginalBitmapWidth != 0)
				{
					// Same aspect rule as OnMouseUp; the height-driven branch also copies the
					// group's monochrome setting and resizes only when setShapeSize is true.
					if (imageShape.UdfImage.OriginalBitmapHeight / imageShape.UdfImage.OriginalBitmapWidth < (imageShape.BoundsInDots.Height / imageShape.BoundsInDots.Width))
					{
						shape.SetShapeSize(new Size(boundsInches.Width, boundsInches.Width * (imageShape.UdfImage.OriginalBitmapHeight / imageShape.UdfImage.OriginalBitmapWidth)));
					}
					else
					{
						var imageE = imageShape.UdfImage;
						// The size before resizing is kept so centering can shift by half of any
						// shrink.
						var currentImageWidth = imageE.Width;
						var currentImageHeight = imageE.Height;

						//Make monochrome
						if (args.Entity is GroupEntity groupEntity)
						{
							imageE.MonochormizeImage = groupEntity.MonochormizeImage;
						}

						if (setShapeSize)
							shape.SetShapeSize(new Size(boundsInches.Height * (imageE.OriginalBitmapWidth / imageE.OriginalBitmapHeight), boundsInches.Height));

						if (imageShape.CenterImageInBoundingBox)
						{
							var newOffset = GetNewCenteredPosition(imageE, currentImageWidth, currentImageHeight);
							imageE.Position = newOffset;
						}
					}
				}
			}
			else if (imageShape.PolyPolyLineEntityVectorObject != null) //Do vector graphics centering.
			{
				// A vector image has no bitmap ratio, so the shape simply takes the group's own
				// width and height.
				var groupEntity = imageShape.PolyPolyLineEntityVectorObject;
				var currentImageWidth = groupEntity.Width;
				var currentImageHeight = groupEntity.Height;

				shape.SetShapeSize(new Size(groupEntity.Width, groupEntity.Height));

				if (imageShape.CenterImageInBoundingBox)
				{
					var newOffset = GetNewCenteredPosition(groupEntity, currentImageWidth, currentImageHeight);
					groupEntity.Position = newOffset;
				}
			}

			//Make sure if this image is handling a logo that the barcode box is updated to the proper location
			var copies = ObjectCopiesHelper.GetRelatedEntities(imageShape.LabelEntity) as System.Collections.Generic.List<EntityBase>;
			// Each related entity found by ID in the same region takes the image entity's width
			// and height; entities not found there are left alone.
			for (var i = 0; i < copies.Count; i++)
			{
				var relatedEntity = imageShape.LabelEntity.ParentRegion.LabelEntities.FirstOrDefault(x => x.ID == copies[i].ID);
				var bleParentRegion = imageShape.LabelEntity.ParentRegion;
				if (relatedEntity != null)
				{
					//make the barcode metadata box match the logo box.
					relatedEntity.Width = imageShape.LabelEntity.Width;
					relatedEntity.Height = imageShape.LabelEntity.Height;
				}
			}

		
			// Redraws, refreshes the property panel and pushes label changes to UDF last, after
			// every size and position change above.
			shape.Draw();
			shape.MoveAndDrawHandles();
			//1710: Make sure the size of Shape Property textbox boxes gets updated.
			CurrentLabel.RaiseEvent(new RoutedEventArgs(Label.ReloadPropertiesEvent, CurrentLabel));
			CurrentLabel.EditorSurfaceProperties.UpdateLabelsToUdf();
		}

		/// <summary>
		/// Shifts only along an axis that shrank, by half the loss; an axis that grew keeps its
		/// position. Old width 2 and new width 1.5 move X by 0.25.
		/// </summary>
		private static Point GetNewCenteredPosition(EntityBase entity, double oldWidth, double oldHeight)
		{
			var x = entity.Position.X;
			var y = entity.Position.Y;
			if (entity.Width < oldWidth)
			{
				var xDifference = (oldWidth - entity.Width) / 2;
				x += xDifference;
			}
			if (entity.Height < oldHeight)
			{
				var yDifference = (oldHeight - entity.Height) / 2;
				y += yDifference;
			}
			return new Point(x, y);
		}
	}
}
