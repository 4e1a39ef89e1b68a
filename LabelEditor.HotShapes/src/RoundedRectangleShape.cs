/*
 * Rounded rectangle shape that keeps its polyline geometry in step with its bounds and with a
 * corner radius held by RoundedRectangleAdapter. Resizing runs the base resize, takes the radius
 * from a RoundedRectanglePreview when one is given, rebuilds the polylines and reloads the
 * selection properties. Handle creation replaces the standard corner and edge handles with ones
 * bound to RoundedRectangleResizeTool. It also adds a yellow corner-radius handle on the top edge,
 * rotated with the shape.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using PrintEngine.LabelEditor;
using PrintEngine.UDF;
using PrintEngine.UDF.Extensions;
using PrintEngine.Common.Framework.Extensions;

namespace LabelEditor.HotShapes
{
    public class RoundedRectangleShape : HotShapeBase
    {
        // ------------------------------------------------------------
        // Adapter (Polyline ↔ meaningful rounded rect data)
        // ------------------------------------------------------------
        private readonly RoundedRectangleAdapter _adapter;

        /// <summary>
        /// Null when the entity is not a PolyPolyLineEntity; the adapter and the builder receive it
        /// as is.
        /// </summary>
        private PolyPolyLineEntity PolyPolyLineEntity =>
            this.LabelEntity as PolyPolyLineEntity;

        public RoundedRectangleShape(
            EntityBase labelEntity,
            int labelNumber)
            : base(labelEntity, labelNumber)
        {
            _adapter = new RoundedRectangleAdapter(PolyPolyLineEntity);

            CanOpenForEditing = false;
        }

        public void RebuildPolylines()
        {
            // Regenerates the entity's outline from the current inch bounds and the adapter's
            // radius, so it has to run after either one changes.
            RoundedRectangleBuilder.Build(
                PolyPolyLineEntity,
                BoundsInInches,
                _adapter.CornerRadius);
        }

        public override void ResizeShape(
            double horizontalFactor,
            double verticalFactor,
            Point anchorPoint,
            IShapePreview shapePreview)
        {
            // The base resize runs first, so BoundsInInches already holds the new size when the
            // polylines are rebuilt.
            base.ResizeShape(
                horizontalFactor,
                verticalFactor,
                anchorPoint,
                shapePreview);

            // Pull the corner radius from the preview
            var preview = (RoundedRectanglePreview)shapePreview;
            // A null preview keeps the current radius; a preview of any other type makes the cast
            // above throw.
            if (preview != null)
            {
                _adapter.CornerRadius = preview.CornerRadiusInInches;
            }

            RebuildPolylines();

            ToolBase.CurrentEditorSurface.SelectionProperties.Reload();
        }

        protected override HandleBase CreateHandle(
            Point handlePoint,
            Point anchorPoint,
            HandleType handleTypeEnum,
            System.Windows.Input.Cursor cursor,
            Color handleColor)
        {
            HandleBase handle;

            // The four corners and the four edge midpoints get handles routed to
            // RoundedRectangleResizeTool; any other handle type is left to the base.
            switch (handleTypeEnum)
            {
                case HandleType.TopLeft:
                case HandleType.TopRight:
                case HandleType.BottomLeft:
                case HandleType.BottomRight:
                    handle = new Corner(this, RoundedRectangleResizeTool.ToolGuid);
                    break;

                case HandleType.TopCenter:
                case HandleType.BottomCenter:
                    handle = new Vertical(this, RoundedRectangleResizeTool.ToolGuid);
                    break;

                case HandleType.CenterLeft:
                case HandleType.CenterRight:
                    handle = new Horizontal(this, RoundedRectangleResizeTool.ToolGuid);
                    break;

                default:
                    return base.CreateHandle(
                        handlePoint,
                        anchorPoint,
                        handleTypeEnum,
                        cursor,
                        handleColor);
            }

            handle.Location = handlePoint;
            handle.AnchorPoint = anchorPoint;
            handle.HandleType = handleTypeEnum;
            handle.Cursor = cursor;
            handle.HandleColor = handleColor;
            handle.Radius = 4;
            handle.IsLocked = IsLocked;

            // A null entity, or one that cannot resize, yields a handle that cannot resize.
            if (!(LabelEntity?.CanResize == true))
                handle.AllowResize = false;

            return handle;
        }

        protected override void CreateHandles(
            Color handleColor,
            Color secondaryColor)
        {
            DeleteHandles();

            // Existing handles are removed first. No handles are added for an unselected shape, a
            // member of a group, a multiple selection, or when bounds handles are hidden.
            if (!IsSelected)
                return;
            if (ParentGroup != null)
                return;
            if (SelectionGroup != null &&
                SelectionGroup.IsMultipleShapeSelection)
                return;
            if (!ShowBoundsHandles)
                return;

            base.CreateHandles(handleColor, secondaryColor);

            var handleLayer = HandleLayer.GetHandleLayer(this);

            handleColor = Colors.Yellow;
            // The radius handle is yellow, adjusted by GetDrawColor, regardless of the color
            // passed in.
            handleColor = GetDrawColor(handleColor);

            var rotationPoint = BoundsInDots.GetCenter();
            // The handle rotates about the bounds center unless the entity anchors rotation at its
            // top-left corner.
            if (LabelEntity.RotationAnchor ==
                PositionPoint.TopLeft)
            {
                rotationPoint = BoundsInDots.TopLeft;
            }

            var xform = new RotateTransform(
                Rotation,
                rotationPoint.X,
                rotationPoint.Y);

            // Sits on the top edge, one corner radius to the right of the top-left corner; for
            // example, a radius of 20 dots with the top-left corner at (100,200) puts it at
            // (120,200) before rotation.
            Point cornerHandle = new Point(
                BoundsInDots.TopLeft.X +
                _adapter.CornerRadius.InchesToDots(),
                BoundsInDots.TopLeft.Y);

            cornerHandle = xform.Transform(cornerHandle);

            var crHandle = new CornerRadiusHandle(
                this,
                cornerHandle,
                cornerHandle,
                HandleType.TopLeft,
                Cursors.Hand,
                handleColor,
                BoundsInDots,
                RoundedRectangleResizeTool.ToolGuid)
            {
                IsLocked = IsLocked
            };

            if (!LabelEntity.CanResize)
                crHandle.AllowResize = false;

            handleLayer.Add(crHandle);
        }
    }
}
