/*
 * Tool for drawing a rotational arrow by dragging on a label. A mouse down on the label, or
 * anywhere when objects are not constrained to the label, starts a preview at the snapped point.
 * Moves resize the preview from that anchor and set the arrow's proportions. A mouse up turns a
 * non-empty preview into a shape, then switches to the pointer tool. Assigning a different
 * ShapePreview removes the old preview's visual from its label first. CreateShapeFromRect builds a
 * shape directly without a preview.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using PrintEngine.Common.Framework.Extensions;
using PrintEngine.LabelEditor;
using PrintEngine.UDF;
using PrintEngine.LabelProperties;

namespace LabelEditor.EquipmentVisuals
{
	public class RotationalArrowTool : LeanShapeToolBase
	{
		public static Guid ToolGuid
		{
			// The same GUID is returned on every get and keys this tool in the entity, shape and
			// preview factories.
			get { return new Guid("31B691BD-BD4F-4CE1-AA47-A19C9B1EF576"); }
		}

		private IShapePreview shapePreview;

		protected override Guid HotShapeToolGuid
		{
			get { return ToolGuid; }
		}

		protected IShapePreview ShapePreview
		{
			get
			{
				return shapePreview;
			}

			// Setting the preview to null after a mouse up removes any visual still attached to a
			// label.
			set
			{
				if (shapePreview != value)
				{
					ClearShapePreview();
				}
				shapePreview = value;
			}
		}

		public override IShape CreateShapeFromRect(Label label, Rect bounds)
		{
			var labelEntity = (GroupEntity) CreateLabelEntity(label, bounds);
			var shape = (RotationalArrowShape) ShapeFactory.GetShape(ToolGuid, labelEntity, label.LabelNumber);
			shape.OnLabelEntityPropertyChanged();
			label.FinishShapePreview(null, shape);
			return shape;
		}

		public override IShape CreateShapeFromPreview(Label label, Rect bounds)
		{
			// If the mouse never moved, LabelEntity is still null and no shape is created.
			var labelEntity = ShapePreview.LabelEntity;
			var gaugeEntity = labelEntity as GroupEntity;
			IShape shape = null;
			if (gaugeEntity != null)
			{
				shape = ShapeFactory.GetShape(HotShapeToolGuid, labelEntity, label.LabelNumber);
				shape.SetShapeSize(bounds.Size);
				label.FinishShapePreview(ShapePreview, shape);
			}
			return shape;
		}

		public override EntityBase CreateLabelEntity(Label label, Rect bounds)
		{
			// Rotational arrow defaults are applied if present, then polyline defaults, then
			// general entity defaults, in that order.
			var labelEntity = (GroupEntity)EntityFactory.GetLabelObject(ToolGuid);
			labelEntity.ParentRegion = label.Region;
			labelEntity.Initialize();
			labelEntity.IsChildDepended = false;
			labelEntity.CanCut = true;
			var rotaionalArrowProperties = label.EditorSurfaceProperties.DefaultProperties.AppliableProperties.FirstOrDefault(x => x is RotationalArrowProperties) as RotationalArrowProperties;
			if (rotaionalArrowProperties != null)
			{
				rotaionalArrowProperties.ApplyTo(labelEntity);
			}
			label.EditorSurfaceProperties.DefaultProperties.PolyLineProperties.ApplyTo(labelEntity);
			label.EditorSurfaceProperties.DefaultProperties.LabelEntityProperties.ApplyTo(labelEntity);
			return labelEntity;
		}

		public override void OnMouseDown(MouseButtonEventArgs e)
		{
			Point mouseDownPoint = e.GetPosition(CurrentLabel);
			mouseDownPoint = CurrentLabel.SnapPointToGrid(mouseDownPoint);
			bool isPointOnLabel = CurrentLabel.ZoneContains(mouseDownPoint);
			if (isPointOnLabel || !CurrentLabel.ConstrainObjectsOnLabel)
			{
				CurrentEditorSurface.CloseOpenShapes();
				CurrentEditorSurface.DeselectAllShapes();
				ShapePreview = ShapePreviewFactory.GetShape(HotShapeToolGuid);
			}
			if (ShapePreview != null)
			{
				ShapePreview.Position = mouseDownPoint;
				AdjustShapeForLabelViewRotation(ShapePreview);
				CurrentLabel.AddPreviewShape(ShapePreview);
				// The current label stays pinned for the whole drag; OnMouseUp releases it.
				AllowCurrentLabelToChange = false;
				AnchorPoint = mouseDownPoint;
			}
		}

		public override void OnMouseMove(MouseEventArgs e)
		{
			Point mouseLocationPoint = e.GetPosition(CurrentLabel);

			if (e.LeftButton == MouseButtonState.Pressed && ShapePreview != null)
			{
				mouseLocationPoint = CurrentLabel.SnapPointToGrid(mouseLocationPoint);
				if (CurrentLabel.ConstrainObjectsOnLabel)
				{
					mouseLocationPoint = CurrentLabel.ConstrainPointToLabel(mouseLocationPoint);
				}

				// A Rect built from two corners is normalised. Example: anchor (100,100) and
				// pointer (60,140) give TopLeft (60,100) with size 40 by 40.
				var rect = new Rect(AnchorPoint, mouseLocationPoint);
				ShapePreview.Position = rect.TopLeft;
				ShapePreview.Width = rect.Width;
				ShapePreview.Height = rect.Height;

				if (ShapePreview.LabelEntity == null)
				{
					// The first move only creates the entity; arrow proportions are set from the
					// next move on.
					ShapePreview.LabelEntity = CreateLabelEntity(CurrentLabel, rect);
					AdjustShapeForLabelViewRotation(ShapePreview);
				}
				else if (ShapePreview.LabelEntity is GroupEntity)
				{
					var adapter = new RotationalArrowPropertyAdapter(ShapePreview.LabelEntity as GroupEntity);
					// Example: a rect 200 wide and 100 tall in dots gives 40 from 0.4 of the
					// height, 40 from 0.2 of the width, and a stem of 100 minus 80, which is 20.
					// All three are converted to inches.
					double correctArrowHeadLength = rect.Height * 0.4;
					double correctArrowHeadWidth = rect.Width * 0.2;
					double correctArrowStemWidth = rect.Height - (2 * correctArrowHeadLength);
					adapter.ArrowHeadWidth = correctArrowHeadLength.DotsToInches();
					adapter.ArrowStemWidth = correctArrowStemWidth.DotsToInches();
					adapter.ArrowHeadLength = correctArrowHeadWidth.DotsToInches();
					// Both height and width take the rectangle's width, so the arrow and its
					// preview are sized as a square.
					adapter.Height = rect.Width.DotsToInches();
					adapter.Width = rect.Width.DotsToInches();
					AdjustShapeForLabelViewRotation(ShapePreview);
					ShapePreview.Position = rect.TopLeft;
					ShapePreview.Width = rect.Width;
					ShapePreview.Height = rect.Width;
				}
				ShapePreview.Draw();
				CurrentLabel.RaiseEvent(new UpdateRulerObjectTrackLineEventArgs(Label.UpdateRulerObjectTrackLineEvent, CurrentLabel, ShapePreview.Bounds, true));
			}
		}

		public override void OnMouseUp(MouseButtonEventArgs e)
		{
			if (ShapePreview == null)
			{
				return;
			}
			Point mouseLocationPoint = e.GetPosition(CurrentLabel);
			// A click without a drag leaves a zero width or height, so the preview is discarded.
			if (IsShapeValid())
			{
				var bounds = new Rect(ShapePreview.Position, new Size(ShapePreview.Width, ShapePreview.Height));
				// Bounds are converted from dots to inches before the shape is created.
				bounds = bounds.DotsToInches();
				CreateShapeFromPreview(CurrentLabel, bounds);
			}
			else
			{
				CurrentLabel.RemoveVisualFromLabel(ShapePreview as UIElement);
			}
			ShapePreview = null;
			AllowCurrentLabelToChange = true;
			CurrentLabel.RaiseEvent(new UpdateRulerObjectTrackLineEventArgs(Label.UpdateRulerObjectTrackLineEvent, CurrentLabel, Rect.Empty, false));
			// After each shape, whether created or discarded, the editor returns to the pointer
			// tool.
			Label.CurrentTool = ToolFactory.GetTool(PointerTool.ToolGuid);
			CurrentEditorSurface.Cursor = Label.CurrentTool.GetToolCursor(e);
		}

		protected override bool IsShapeValid()
		{
			if (ShapePreview == null)
			{
				return false;
			}
			return ShapePreview.Height != 0 && ShapePreview.Width != 0 ? true : false;
		}

		private void ClearShapePreview()
		{
			var visualElement = shapePreview as UIElement;
			if (visualElement != null)
			{
				var label = VisualTreeHelper.GetParent(visualElement) as Label;
				if (label != null)
				{
					label.RemoveVisualFromLabel(visualElement);
				}
			}
			shapePreview = null;
		}

        private void AdjustShapeForLabelViewRotation(IShapePreview shape)
        {
            var adjustedLayoutTransform = CurrentLabel.LayoutTransform as TransformGroup;
            if (adjustedLayoutTransform != null)
            {
                var labelViewRotTransform = adjustedLayoutTransform.Children
                                                                 .OfType<RotateTransform>()
                                                                 .FirstOrDefault();

                if (labelViewRotTransform != null)
                {
                    // Example: a label view rotated 90 degrees gives a shape rotation of 270. An
                    // angle of 0 or 360 gives 0 and leaves the rotation untouched. Only the first
                    // RotateTransform in the group is used, and nothing changes without a
                    // TransformGroup.
                    double relativeRotation = (360 - labelViewRotTransform.Angle) % 360;

                    // Adjust Shape Rotation to appear correct in label view.
                    if (relativeRotation != 0.0)
                        shape.Rotation = relativeRotation;
                }
            }
        }
    }
}
