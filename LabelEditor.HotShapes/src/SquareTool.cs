/*
 * Draws a square: ProportionalShapeToolBase's default 1:1 ratio keeps the drag square, and
 * BuildUDF.BuildSquarePolyline builds the outline from the constrained bounds.
 */
using System;
using System.Windows;
using PrintEngine.UDF;
using PrintEngine.BuildUDF;

namespace LabelEditor.HotShapes
{
    public class SquareTool : ProportionalShapeToolBase
    {
        public static readonly Guid ToolGuid = new Guid("C01BD149-5545-42E4-B1BA-F1D6A3F9286B");

        protected override Guid HotShapeToolGuid
        {
            get
            {
                return ToolGuid;
            }
        }

        public override PolyLine CreatePolyLineFromRect(Rect bounds)
        {
            var polyLine = new PolyLine();

            return BuildUDF.BuildSquarePolyline(bounds);
        }
    }
}
