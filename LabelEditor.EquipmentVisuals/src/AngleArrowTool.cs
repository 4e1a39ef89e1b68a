/*
 * Drawing tool that lets the user drag out a new angle arrow on the current label. Mouse down
 * snaps the point, takes a fresh preview from ShapePreviewFactory, adds it to the label and
 * records the anchor. Mouse move rebuilds the rectangle from the anchor, creates the label entity
 * on the first move, and after that derives head and stem sizes from the rectangle. Mouse up turns
 * a preview of non-zero size into a real shape, or discards it, and then returns to the pointer
 * tool. AllowCurrentLabelToChange keeps the label fixed from mouse down to mouse up.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using PrintEngine.UDF;
using PrintEngine.LabelEditor;
using PrintEngine.LabelProperties;
using PrintEngine.Common.Framework.Extensions;
using System.Linq;

namespace LabelEditor.EquipmentVisuals
{
	public class AngleArrowTool : LeanShapeToolBase
	{
        /// <summary>
        /// Backing field of ShapePreview; ClearShapePreview writes it directly so the setter's
        /// replace logic is not entered again.
        /// </summary>
        private IShapePreview shapePreview;

        public static Guid ToolGuid
        {
            // A new Guid is built on each read, but it has the same value every time, so
            // comparisons by value hold.
            get { return new Guid("{529B04D6-7588-4D84-84B7-43C8BAFF6548}"); }
        }

        protected override Guid HotShapeToolGuid
        {
            get { return ToolGuid; }
        }

        protected IShapePreview ShapePreview
        {
            get { return shapePreview; }
            set
            {
                // Replacing the preview with a different object, including null, first removes the
                // old visual from its parent Label if it still has one.
                if (this.shapePreview != value)
                {
                    ClearShapePreview();
                }
                shapePreview = value;
            }
        }

        public override IShape CreateShapeFromRect(Label label, Rect bounds)
        {
            // Unlike CreateShapeFromPreview, the entity here is built from the given bounds rather
            // than taken from the preview. The shape is told its entity properties changed before
            // the preview is finished.
            GroupEntity labelEntity = (GroupEntity)CreateLabelEntity(label, bounds);

            AngleArrowShape shape = (AngleArrowShape)ShapeFactory.GetShape(ToolGuid, labelEntity, label.LabelNumber);
            shape.OnLabelEntityPropertyChanged();

            label.FinishShapePreview(this.ShapePreview, shape);
            return shape;
        }

        /// <summary>
        /// Used to create a shape from a preview object. Use this method if the user has used the shape preview
        /// object to manage the creation of the shape. If the details of the shape being created are known then
        /// there is no need to preview the shape, just call the CreateShapeFromPoints method.
        /// </summary>
        public override IShape CreateShapeFromPreview(Label label, Rect bounds)
        {
            // ShapePreview must be set, as it is dereferenced directly. When its entity is not a
            // GroupEntity, nothing is created and null is returned.
            EntityBase entity = this.ShapePreview.LabelEntity;
            GroupEntity labelEntity = entity as GroupEntity;

            IShape shape = null;

            if (labelEntity != null)
            {
                shape = ShapeFactory.GetShape(this.HotShapeToolGuid, entity, label.LabelNumber);
                shape.SetShapeSize(bounds.Size);
                label.FinishShapePreview(this.ShapePreview, shape);
            }

            return shape;
        }

        public override void OnMouseDown(MouseButtonEventArgs e)
        {
            Point p = e.GetPosition(ToolBase.CurrentLabel);
            // The snapped point decides whether a new preview is started, and it also becomes the
            // preview position and the anchor.
            p = ToolBase.CurrentLabel.SnapPointToGrid(p);

            // A new preview starts only inside the label zone, or anywhere when objects are not
            // constrained to the label. Otherwise an existing preview, if there is one, is reused
            // below.
            if (ToolBase.CurrentLabel.ZoneContains(p) || !ToolBase.CurrentLabel.ConstrainObjectsOnLabel)
            {
                ToolBase.CurrentEditorSurface.CloseOpenShapes();
                ToolBase.CurrentEditorSurface.DeselectAllShapes();                

                this.ShapePreview = ShapePreviewFactory.GetShape(this.HotShapeToolGuid);
            }

            if (this.ShapePreview != null)
            {
                this.ShapePreview.Position = p;
                this.AdjustShapeForLabelViewRotation(this.ShapePreview);
                ToolBase.CurrentLabel.AddPreviewShape(this.ShapePreview);
                // Keeps the current label fixed until OnMouseUp releases it.
                this.AllowCurrentLabelToChange = false;
                this.AnchorPoint = p;
            }
        }

        public override void OnMouseMove(MouseEventArgs e)
        {
            Point p = e.GetPosition(ToolBase.CurrentLabel);

            if (e.LeftButton == MouseButtonState.Pressed &&
                this.ShapePreview != null)
            {
                p = ToolBase.CurrentLabel.SnapPointToGrid(p);
                if (ToolBase.CurrentLabel.ConstrainObjectsOnLabel)
                {
                    p = ToolBase.CurrentLabel.ConstrainPointToLabel(p);
                }

                // Rect normalises the two corners, so dragging up or left still gives a positive
                // width and height, with the top-left as the position.
                Rect bounds = new Rect(this.AnchorPoint, p);
                this.ShapePreview.Position = bounds.TopLeft;
                this.ShapePreview.Width = bounds.Width;
                this.ShapePreview.Height = bounds.Height;

                // The first move only creates the entity, with sizes from CreateLabelEntity and
                // the defaults. Arrow sizes are derived from the second move on.
                if (this.ShapePreview.LabelEntity == null)
                {
                    this.ShapePreview.LabelEntity = CreateLabelEntity(ToolBase.CurrentLabel, bounds);
                    this.AdjustShapeForLabelViewRotation(this.ShapePreview);
                }
                else if (this.ShapePreview.LabelEntity is GroupEntity)
                {
                    AngleArrowPropertyAdapter groupEntity = 
                        new AngleArrowPropertyAdapter(this.ShapePreview.LabelEntity as GroupEntity);

                    double _arrowHeadWidth;
                    double _arrowHeadLength;
                    double _arrowStemWidth;

                    // Sizes follow the smaller side: head width is 35%, head length 38%, and the
                    // stem 70% of the head width. Example: a 200 by 100 dot rectangle gives a head
                    // width of 35, a head length of 38 and a stem of 24.5 dots, each converted to
                    // inches for the adapter.
                    if (bounds.Width < bounds.Height)
                    {
                        _arrowHeadWidth     = bounds.Width  * 0.35;
                        _arrowHeadLength    = bounds.Width  * 0.38;
                        _arrowStemWidth     = _arrowHeadWidth * 0.7;
                    }
                    else  
                    {
                        _arrowHeadWidth     = bounds.Height * 0.35;
                        _arrowHeadLength    = bounds.Height * 0.38; 
                        _arrowStemWidth     = _arrowHeadWidth * 0.7;
                    }

                    groupEntity.ArrowHeadWidth  = _arrowHeadWidth.DotsToInches();
                    groupEntity.ArrowStemWidth  = _arrowStemWidth.DotsToInches();
                    groupEntity.ArrowHeadLength = _arrowHeadLength.DotsToInches();
                    groupEntity.Height          = bounds.Height.DotsToInches();
                    groupEntity.Width           = bounds.Width.DotsToInches();

                    this.AdjustShapeForLabelViewRotation(this.ShapePreview);
                    
                    this.ShapePreview.Position   = bounds.TopLeft;
                    this.ShapePreview.Width      = bounds.Width;
                    this.ShapePreview.Height     = bounds.Height;
                }

                this.ShapePreview.Draw();

                // Tells the rulers to show track lines for the preview bounds while dragging;
                // OnMouseUp clears them with Rect.Empty.
                ToolBase.CurrentLabel.RaiseEvent(new UpdateRulerObjectTrackLineEventArgs(Label.UpdateRulerObjectTrackLineEvent,
                    ToolBase.CurrentLabel, this.ShapePreview.Bounds, true));
            }
        }

        public override void OnMouseUp(MouseButtonEventArgs e)
        {
            if (this.ShapePreview == null)
            {
                return;
            }

            Point p = e.GetPosition(ToolBase.CurrentLabel);

            // IsShapeValid rejects a preview with zero width or height; such a preview is only
            // removed from the label, and no shape is made.
            if (IsShapeValid())
            {
                Rect bounds = new Rect(this.ShapePreview.Position, new Size(this.ShapePreview.Width, this.ShapePreview.Height));
                // The preview works in dots, while CreateShapeFromPreview receives inches.
                bounds = bounds.DotsToInches();
                this.CreateShapeFromPreview(ToolBase.CurrentLabel, bounds);
            }
            else
            {
                ToolBase.CurrentLabel.RemoveVisualFromLabel(this.ShapePreview as UIElement);
            }

            // Assigning null goes through the setter, which removes the preview visual if it is
            // still parented to a label.
            this.ShapePreview = null;
            AllowCurrentLabelToChange = true;
            ToolBase.CurrentLabel.RaiseEvent
                (new UpdateRulerObjectTrackLineEventArgs(Label.UpdateRulerObjectTrackLineEvent,
                    ToolBase.CurrentLabel, Rect.Empty, false));

            // Done creating. Switch back to the default tool
            Label.CurrentTool = ToolFactory.GetTool(PointerTool.ToolGuid);
            ToolBase.CurrentEditorSurface.Cursor = Label.CurrentTool.GetToolCursor(e);
        }

        /// <summary>
        /// Create the entity that will manage the properties of the shape being created.
        /// </summary>
        public override EntityBase CreateLabelEntity(Label label, Rect bounds)
        {
            // The entity gets its parent region before Initialize is called, and its geometry
            // afterwards, in the units of the given bounds.
            GroupEntity groupEntity = (GroupEntity)EntityFactory.GetLabelObject(ToolGuid);
            groupEntity.ParentRegion = label.Region;
            groupEntity.Initialize();
            groupEntity.IsChildDepended = false;

            groupEntity.Position    = bounds.TopLeft;
            groupEntity.Height      = bounds.Height;
            groupEntity.Width       = bounds.Width;
            groupEntity.CanCut      = true;

            // Angle-arrow defaults from the editor surface are applied only if present. The
            // poly-line and general entity defaults are applied after them in every case.
            AngleArrowProperties shapeProps =
                label.EditorSurfaceProperties.DefaultProperties.AppliableProperties.FirstOrDefault<IEntityProperties>(x => x is AngleArrowProperties)
                as AngleArrowProperties;
            if (shapeProps != null)
            {
                shapeProps.ApplyTo(groupEntity);
            }
            label.EditorSurfaceProperties.DefaultProperties.PolyLineProperties.ApplyTo(groupEntity);
            label.EditorSurfaceProperties.DefaultProperties.LabelEntityProperties.ApplyTo(groupEntity);

            return groupEntity;
        }

        protected override bool IsShapeValid()
        {
            if (this.ShapePreview == null)
            {
                return false;
            }

            return (this.ShapePreview.Height != 0 && this.ShapePreview.Width != 0);
        }

        private void ClearShapePreview()
        {            
            UIElement shape = this.shapePreview as UIElement;
            if (shape != null)
            {
                Label label = VisualTreeHelper.GetParent(shape) as Label;
                if (label != null)
                {
                    label.RemoveVisualFromLabel(shape);
                }
            }

            this.shapePreview = null;
        }

        private void AdjustShapeForLabelViewRotation(IShapePreview shape)
        {
            TransformGroup group = ToolBase.CurrentLabel.LayoutTransform as TransformGroup;

            if (group != null)
            {
                RotateTransform rotation = group.Children.OfType<RotateTransform>().FirstOrDefault();
                if (rotation != null)
                {
                    // Counter-rotates the shape against the label view. Example: a view rotated 90
                    // gives 270, and one rotated -90 gives 90. A result of 0 leaves the shape's
                    // existing rotation untouched.
                    double angle = (360 - rotation.Angle ) % 360;
                    if (angle != 0)
                    {
                        shape.Rotation = angle;
                    }
                }
            }
        }
	}
}
