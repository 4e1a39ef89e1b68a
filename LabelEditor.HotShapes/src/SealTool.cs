/*
 * Draws a seal, inheriting StarTool's proportional 1:1 drag but registering under its own ToolGuid
 * and building its outline with BuildUDF.BuildSealPolyline.
 */
using System;
using System.Windows;
using PrintEngine.UDF;

using PrintEngine.BuildUDF;

namespace LabelEditor.HotShapes
{
    public class SealTool : StarTool
    {
        public static readonly Guid ToolGuid = new Guid("7876E665-BDC8-402B-956E-E7C2B93F08B7");

        public static int SealPoints { get; set; }

        protected override Guid HotShapeToolGuid
        {
            get
            {
                return ToolGuid;
            }
        }

        public override PolyLine CreatePolyLineFromRect(Rect bounds)
        {
            return BuildUDF.BuildSealPolyline(bounds);
        }
    }
}
