/*
 * Cross tool on the hot shape base. CreatePolyLineFromRect returns the polyline that
 * BuildCrossPolyline builds for the dragged bounds, and HotShapeToolGuid gives the base this
 * tool's ToolGuid as its key.
 */
using System;
using System.Windows;
using PrintEngine.BuildUDF;
using PrintEngine.UDF;

namespace LabelEditor.HotShapes
{
    /// <summary>
    /// Summary description for CrossTool.
    /// </summary>
    public class CrossTool 
        : HotShapeToolBase
    {
        public static readonly Guid ToolGuid = new Guid("E1C551BA-305D-4561-8DED-171ECCD97F23");

        protected override Guid HotShapeToolGuid
        {
            get { return ToolGuid; }
        }

        public override PolyLine CreatePolyLineFromRect(System.Windows.Rect bounds)
        {
            PolyLine polyLine = new PolyLine();
            return BuildUDF.BuildCrossPolyline(bounds);
        }
    }
}
