/*
 * Draws a rounded rectangle with a fixed corner radius of 0.1 in the units of the inch bounds it
 * is built from. The drag preview uses BuildRoundedRetanglePolyline. On release,
 * CreateShapeFromPreview builds a fresh entity from the final bounds and sets the radius through
 * RoundedRectangleAdapter. It then rebuilds the outline with RoundedRectangleBuilder and returns a
 * shape that cannot be opened for editing and is counter-rotated for the label view.
 */
using System;
using System.Windows;
using PrintEngine.BuildUDF;
using PrintEngine.LabelEditor;
using PrintEngine.UDF;
using PrintEngine.Common.Framework.Extensions;

namespace LabelEditor.HotShapes
{
    public class RoundedRectangleTool : HotShapeToolBase
    {
        public static readonly Guid ToolGuid = new Guid("319EB7FC-6DF1-4B24-867E-E1A7C7209921");

        private const double DefaultCornerRadius = 0.1;

        protected override Guid HotShapeToolGuid
        {
            get
            {
                return ToolGuid;
            }
        }

        public override PolyLine CreatePolyLineFromRect(Rect bounds)
        {
            return BuildUDF.BuildRoundedRetanglePolyline(bounds, DefaultCornerRadius);
        }

        public override IShape CreateShapeFromPreview(Label label, Rect boundsInInches)
        {
            // Bounds are converted to dots because CreateLabelEntity turns them back into inches.
            var entity = (PolyPolyLineEntity)CreateLabelEntity(label, boundsInInches.InchesToDots());

            var roundedRectangle = new RoundedRectangleAdapter(entity);
            roundedRectangle.CornerRadius = DefaultCornerRadius;

            RoundedRectangleBuilder.Build(entity, boundsInInches, roundedRectangle.CornerRadius);

            IShape shape = ShapeFactory.GetShape(HotShapeToolGuid, entity, label.LabelNumber);
            shape.CanOpenForEditing = false;

            AdjustShapeForLabelViewRotation(shape);

            label.FinishShapePreview(ShapePreview, shape);

            return shape;
        }
    }
}
