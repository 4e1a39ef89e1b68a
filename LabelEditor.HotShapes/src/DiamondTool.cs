/*
 * Diamond tool on the hot shape base. CreatePolyLineFromRect returns the polyline that
 * BuildDiamondPolyline builds for the dragged bounds, and HotShapeToolGuid gives the base this
 * tool's ToolGuid as its key.
 */
using System;
using System.Windows;
using PrintEngine.BuildUDF;
using PrintEngine.UDF;

namespace LabelEditor.HotShapes
{
    /// <summary>
    /// Summary description for DiamondTool.
    /// </summary>
    public class DiamondTool 
        : HotShapeToolBase
    {
        public static readonly Guid ToolGuid = new Guid("278185D4-8DD1-4630-A917-D7E67B726543");

        protected override Guid HotShapeToolGuid
        {
            get { return ToolGuid; }
        }

        public override PolyLine CreatePolyLineFromRect(System.Windows.Rect bounds)
        {
            PolyLine polyLine = new PolyLine();
            return BuildUDF.BuildDiamondPolyline(bounds);
        }
    }
}
