/*
 * Editor shape for a PolyPolyLineEntity that switches between two sets of handles: while selected
 * it shows the base bounds handles, and while open for editing it hides them and places one
 * MoveVertex handle on each point of the first polyline. OpenForEditing and CloseEditing flip
 * ShowBoundsHandles, which CreateHandles checks before building bounds handles. MoveAndDrawHandles
 * rebuilds the vertex handles after every move because they are not cached. Hit testing ignores
 * entities whose name marks them as a rectangle or rounded-rectangle frame.
 */
using PrintEngine.Common.Framework.Extensions;
using PrintEngine.Common.Framework.Renderers;
using PrintEngine.UDF;
using PrintEngine.UDF.Extensions;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace PrintEngine.LabelEditor
{
    public class PolyPolyLineShape : ShapeBase
    {
        #region private variables
        #endregion

        #region internal methods

        // shape the underlying entity.
        internal PolyPolyLineEntity UdfPolyPolyLine
        {
            // Null when the label entity is not a PolyPolyLineEntity.
            get { return LabelEntity as PolyPolyLineEntity; }
        }

        #endregion

        #region Constructor

        public PolyPolyLineShape(EntityBase labelEntity, int labelNumber) : base(labelEntity, labelNumber)
        {
        
            ShowBoundsHandles = true;
            CanOpenForEditing = true;
        }

        #endregion

        #region IShape methods
        
        public override void OnMovingFinished()
        {
            base.OnMovingFinished();
        }

        public override void MoveAndDrawHandles()
        {
            base.MoveAndDrawHandles();

            if (IsOpenForEditing)
            {
                // restore the handles (not cached)
                CreateOpenHandles();
            }
        }

        public override bool OpenForEditing(Point openPosition)
        {

            // A non-resizable entity is never opened, so no vertex handles appear; otherwise the
            // base result is returned after the handles are built.
            if (LabelEntity.CanResize == false)
                return false;

            bool oped = base.OpenForEditing(openPosition);

            // hide the bounds as we can't rotate anyway
            ShowBoundsHandles = false;
            
            // Runs after ShowBoundsHandles is cleared; CreateOpenHandles deletes any existing
            // handles before adding the vertex handles.
            CreateOpenHandles();
            Draw();
            return oped;
        }

        public override void CloseEditing(bool commitChanges)
        {
            base.CloseEditing(commitChanges);

            // delete the editing handles
            DeleteHandles();

            // set the flag so that we can create the bounds handles
            ShowBoundsHandles = true;

            // Bounds handles are rebuilt only for a shape that is still selected, so an unselected
            // shape is left with no handles.
            if (IsSelected)
            {
                // recreate the selected handles (cached)
                CreateHandles();
                Draw();
            }
        }

        public override void Deselect()
        {
            base.Deselect();

            // Deselecting a shape that is open for editing also ends the edit, which restores the
            // bounds-handle mode.
            if (IsOpenForEditing)
                CloseEditing();
        }

        public override void Draw(SyranexDrawingContext drawingContext)
        {
            DrawWithRenderer(drawingContext, UdfPolyPolyLine);
        }

        protected override void CreateHandles(Color handleColor, Color secondaryColor)
        {
            // ShowBoundsHandles is false while the shape is open, so no bounds handles are built
            // then.
            if (ShowBoundsHandles)
                base.CreateHandles(handleColor, secondaryColor);
        }

        protected override HitTestResult HitTestCore(PointHitTestParameters hitTestParameters)
        {
            if (LabelEntity != null)
            {
                // don't hit PolyPolyLine that are Frames as they share same IShape class
                if (LabelEntity.Name == FrameTypes.RectangleFrame.ToString() || LabelEntity.Name == FrameTypes.RoundedRectangleFrame.ToString())
                    return null;
            }
            return base.HitTestCore(hitTestParameters);
        }

        public void LoadNewPolyEntity(PolyPolyLineEntity newPolyEntity)
        {
            // we need to preserve the position!!
            var topleft = new Point(newPolyEntity.Position.X, newPolyEntity.Position.Y);
            ReplaceLabelEntity(newPolyEntity);

            // The top-left was copied into a new Point before the swap and is written back
            // afterwards, so the entity keeps the position the new entity came in with.
            LabelEntity.Position = new Point(topleft.X, topleft.Y);
        }

        #endregion // public methods

        #region private methods  
        public void CreateOpenHandles()
        {
            DeleteHandles();

            var color = HandleColor;
            color = GetSelectionDrawColor(HandleColor);

            var handleLayer = HandleLayer.GetHandleLayer(this);
            // Without a handle layer there is nowhere to put handles, so the shape is left with
            // none, since old handles were already deleted.
            if (handleLayer == null)
                return;

            var udfPolyPoly = LabelEntity as PolyPolyLineEntity;
            var boundsInDots = BoundsInDots;
            var center = boundsInDots.GetCenter();
            // Handles rotate around the bounds center unless the entity's rotation anchor is
            // Upperleft, in which case they rotate around the top-left corner.
            if (LabelEntity != null && LabelEntity.RotationAnchor == PositionPoint.Upperleft)
            {
                center = boundsInDots.TopLeft;
            }

            var rotate = new RotateTransform(Rotation, center.X, center.Y);
            var count = 0;
            foreach (var p in udfPolyPoly.PolyLines[0].Points)
            {
                // Points are stored in inches relative to the shape, so each is converted to dots,
                // offset by the bounds' top-left and rotated to reach its on-screen position.
                var point = p.InchesToDots();
                point.Offset(BoundsInDots.Left, BoundsInDots.Top);

                point = rotate.Transform(point);

                var handle = (MoveVertex)CreateHandle(point, point, HandleType.MoveVertex, Cursors.ScrollAll, color);
                // VertexNumber is the point's index within the first polyline, so each handle maps
                // to exactly one point.
                handle.VertexNumber = count;
                handleLayer.Add(handle);
                count++;
            }
        }

        #endregion // private methods
    }
}
