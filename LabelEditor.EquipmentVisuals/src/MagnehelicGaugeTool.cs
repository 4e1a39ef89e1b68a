/*
 * Drawing tool that creates a magnehelic gauge by dragging a rectangle on the label. Mouse down
 * starts a preview at the snapped point, and mouse move stretches it from that anchor. Mouse up
 * turns a valid preview into a label entity and shape, then removes the preview and switches back
 * to the pointer tool. Creation asks the new shape to open for editing and discards it if that is
 * cancelled. CreateLabelEntity sets up the entity with label defaults, gauge properties and fixed
 * range colours.
 */
using PrintEngine.Common.Framework.Extensions;
using PrintEngine.Common.Framework.Renderers;
using PrintEngine.LabelEditor;
using PrintEngine.LabelProperties;
using PrintEngine.UDF;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace LabelEditor.EquipmentVisuals
{
    public class MagnehelicGaugeTool : ToolBase
    {
        /// <summary>
        /// A new Guid is built on each access, but always with the same value. It keys the entity
        /// and shape factory lookups below.
        /// </summary>
        public static Guid ToolGuid => new Guid("2CD5A5D9-B305-4907-B23B-BB9AFF92DFCE");
        protected IShapePreview ShapePreview { get; set; }
        /// <summary>
        /// A preview with zero or negative height or width is rejected, even when the base check
        /// passes.
        /// </summary>
        protected override bool IsShapeValid()
        {
            bool isValid = base.IsShapeValid();
            if (isValid)
            {
                if (this.ShapePreview.Height <= 0.0)
                {
                    return false;
                }
                if (this.ShapePreview.Width <= 0.0)
                {
                    return false;
                }
            }
            return isValid;
        }
        public override Cursor GetToolCursor()
        {
            return Cursors.Cross;
        }
        public override bool IsDrawTool()
        {
            return true;
        }
        public override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            Point position = e.GetPosition(ToolBase.CurrentLabel);
            position = ToolBase.CurrentLabel.SnapPointToGrid(position);
            // A new preview starts only inside the label's zone, unless objects are not
            // constrained to the label. The preview used is the one the factory returns for the
            // rectangle tool's id.
            if (ToolBase.CurrentLabel.ZoneContains(position) || !ToolBase.CurrentLabel.ConstrainObjectsOnLabel)
            {
                ToolBase.CurrentEditorSurface.CloseOpenShapes();
                ToolBase.CurrentEditorSurface.DeselectAllShapes();
                this.ShapePreview = ShapePreviewFactory.GetShape(RectangleTool.ToolGuid);
            }
            if (this.ShapePreview != null)
            {
                this.ShapePreview.Position = position;
                ToolBase.CurrentLabel.AddPreviewShape(this.ShapePreview);
                // This keeps the current label fixed for the rest of the drag; mouse up releases
                // it.
                this.AllowCurrentLabelToChange = false;
                base.AnchorPoint = position;
            }
        }
        public override void OnMouseMove(MouseEventArgs e)
        {
            Point p = e.GetPosition(ToolBase.CurrentLabel);
            if (e.LeftButton == MouseButtonState.Pressed && this.ShapePreview != null)
            {
                p = ToolBase.CurrentLabel.SnapPointToGrid(p);
                // Shift forces a square: the shorter offset takes the longer one's length but
                // keeps its own sign, with zero counting as positive. Example: with anchor (10,10)
                // and pointer (40,20), dx is 30 and dy is 10, so the pointer becomes (40,40).
                if (ToolBase.IsShiftButtonPressed)
                {
                    double dx = p.X - base.AnchorPoint.X;
                    double dy = p.Y - base.AnchorPoint.Y;
                    if (Math.Abs(dx) > Math.Abs(dy))
                    {
                        p.Y = base.AnchorPoint.Y + (dy < 0 ? -1 : 1) * Math.Abs(dx);
                    }
                    else
                    {
                        p.X = base.AnchorPoint.X + (dx < 0 ? -1 : 1) * Math.Abs(dy);
                    }
                }
                p = ToolBase.CurrentLabel.ConstrainPointToLabel(p);
                // Building the Rect from two corners handles any drag direction, so the top-left
                // corner and positive sizes hold whichever way the user drags.
                Rect rect = new Rect(base.AnchorPoint, p);
                this.ShapePreview.Position = rect.TopLeft;
                this.ShapePreview.Width = rect.Width;
                this.ShapePreview.Height = rect.Height;
                // The position and size are then replaced with the preview's rotated bounds before
                // it is drawn and reported to the rulers.
                Rect rotatedBounds = this.ShapePreview.RotatedBounds;
                this.ShapePreview.Position = rotatedBounds.TopLeft;
                this.ShapePreview.Width = rotatedBounds.Width;
                this.ShapePreview.Height = rotatedBounds.Height;
                rotatedBounds = rotatedBounds.DotsToInches();
                this.ShapePreview.Draw();
                ToolBase.CurrentLabel.RaiseEvent(new UpdateRulerObjectTrackLineEventArgs(Label.UpdateRulerObjectTrackLineEvent, ToolBase.CurrentLabel, this.ShapePreview.Bounds, true));
            }
        }
        public override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);
            Point position = e.GetPosition(ToolBase.CurrentLabel);
            if (this.ShapePreview != null)
            {
                if (this.IsShapeValid())
                {
                    // Shape creation works in inches, so the preview's rectangle in dots is
                    // converted first.
                    Rect rectInDots = new Rect(this.ShapePreview.Position, new Size(this.ShapePreview.Width, this.ShapePreview.Height));
                    Rect bounds = rectInDots.DotsToInches();
                    this.CreateShapeFromRect(ToolBase.CurrentLabel, bounds);
                }
                // Cleanup runs whether or not a shape was made. The preview is removed, the label
                // may change again, ruler tracking is cleared and the pointer tool becomes
                // current.
                ToolBase.CurrentLabel.RemoveVisualFromLabel(this.ShapePreview as UIElement);
                this.ShapePreview = null;
                this.AllowCurrentLabelToChange = true;
                ToolBase.CurrentLabel.RaiseEvent(new UpdateRulerObjectTrackLineEventArgs(Label.UpdateRulerObjectTrackLineEvent, ToolBase.CurrentLabel, Rect.Empty, false));
                Label.CurrentTool = ToolFactory.GetTool(PointerTool.ToolGuid);
                ToolBase.CurrentEditorSurface.Cursor = Label.CurrentTool.GetToolCursor(e);
            }
        }
        public override IShape CreateShapeFromRect(Label label, Rect bounds)
        {
            GroupEntity labelObject = (GroupEntity)this.CreateLabelEntity(label, bounds);
            // The factory result is cast directly, so a shape of another type for this id would
            // throw.
            MagnehelicGaugeShape magnehelicGaugeShape = (MagnehelicGaugeShape)ShapeFactory.GetShape(ToolGuid, labelObject, label.LabelNumber);
            label.FinishShapePreview(this.ShapePreview, magnehelicGaugeShape);
            // If the editing prompt is cancelled, the new shape is removed and null is returned.
            // Otherwise the entity is rebuilt from its current properties before the preview is
            // finished.
            if (!magnehelicGaugeShape.OpenForEditing())
            {
                label.RemoveShapeFromLabel(magnehelicGaugeShape);
                return null;
            }
            magnehelicGaugeShape.OnLabelEntityPropertyChanged();
            label.FinishShapePreview(this.ShapePreview, magnehelicGaugeShape);
            
            return magnehelicGaugeShape;
        }
        public override IShape CreateShapeFromPoints(Label label, IList<Point> points)
        {
            // Only the first two points are used, as opposite corners of the bounds.
            if (points.Count < 2)
            {
                throw new ArgumentException("Argument 'points' must contain at least 2 Point objects", nameof(points));
            }
            Rect bounds = new Rect(points[0], points[1]);
            return this.CreateShapeFromRect(label, bounds);
        }
        public EntityBase CreateLabelEntity(Label label, Rect bounds)
        {
            GroupEntity labelObject = (GroupEntity)EntityFactory.GetLabelObject(ToolGuid);
            // The parent region is set before Initialize. DrawBorder is forced off after the label
            // defaults are applied, so those defaults cannot turn the border on.
            labelObject.ParentRegion = label.Region;
            labelObject.Initialize();
            labelObject.IsChildDepended = false;
            labelObject.Position = bounds.TopLeft;
            labelObject.Height = bounds.Height;
            labelObject.Width = bounds.Width;
            label.EditorSurfaceProperties.DefaultProperties.Apply(labelObject);
            labelObject.DrawBorder = false;
            // apply equipment visuals properties
            IEntityProperties properties = label.EditorSurfaceProperties.DefaultProperties.AppliableProperties.FirstOrDefault(x => x is MagnehelicGaugeProperties);
            if (properties != null)
            {
                ((MagnehelicGaugeProperties)properties).ApplyTo(labelObject);
            }

            // These colours are written after the default properties, so they win over any colour
            // the defaults set.
            MagnehelicGaugePropertyAdapter magnehelicGaugePropertyAdapter = new MagnehelicGaugePropertyAdapter(labelObject);
            magnehelicGaugePropertyAdapter.CanCut = true;
            magnehelicGaugePropertyAdapter.InRangeAreaColor = LeanVisualDefaultColorsShapes.GREEN_COLOR;
            magnehelicGaugePropertyAdapter.OutOfRangeAreaColor = LeanVisualDefaultColorsShapes.RED_COLOR;
            magnehelicGaugePropertyAdapter.CautionAreaColor = LeanVisualDefaultColorsShapes.YELLOW_COLOR;
            return labelObject;
        }
    }
}
