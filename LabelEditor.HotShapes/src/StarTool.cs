/*
 * Draws a star whose drag is held to ProportionalShapeToolBase's 1:1 ratio, with its outline built
 * by BuildUDF.BuildStarPolyline; SealTool derives from it and replaces the guid and outline.
 */
using System;
using System.Windows;
using PrintEngine.LabelEditor;
using PrintEngine.UDF;
using PrintEngine.BuildUDF;
 

namespace LabelEditor.HotShapes
{
    public class StarTool : ProportionalShapeToolBase
    {
        public static readonly Guid ToolGuid = new Guid("91A6BE04-8A46-4D05-8F0B-D96724889881");

        protected override Guid HotShapeToolGuid
        {
            get
            {
                return ToolGuid;
            }
        }

        public override PolyLine CreatePolyLineFromRect(Rect bounds)
        {
            return BuildUDF.BuildStarPolyline(bounds);
        }

    }
}
