using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices.ComTypes;
using System.Windows;
using PrintEngine.LabelEditor.CommandHistory;
using PrintEngine.UDF;

namespace PrintEngine.LabelEditor
{
    /// <summary>
    /// Creates shapes based on a constant guid.  The idea is that there are two groups of shapes.
    /// Shape associated with Labels and Shapes assocaited with Scratch (which are a special type of Label).
    /// So instead of having to write methods for each group we just pass in a label and we don't care 
    /// which group of labels the shapes belong to.
    /// </summary>
    public static class ShapeWrapper
    {
        /// <summary>
        /// Adds the one label entity to every listed label inside a single change block, pushing
        /// one undo item per label. Throws on an empty array.
        /// </summary>
        public static void AddShapeToLabels(EditorSurface editorSurface, IShape shape,
            Region region, int[] labelNumbers)
        {
            if(labelNumbers.Length == 0)
                throw new ArgumentException("labelNumbers must contain at least 1 value", "labelNumbers");

            using (editorSurface.DeclareChangeBlock())
            {
                //we will add the shape to every label in labelNumbers
                //each shape must have its own ID, but all the shapes
                //should reference the same EditableObject
                foreach (int labelNumber in labelNumbers)
                {
                    // get the udf label entity from the shape
                    var le = shape.LabelEntity;

                    // Since we are moving an elemnt to another label, we need to determine if this
                    // element already exists somewhere and use its zone ID
                    Guid? zoneId = region.LabelContents.FindZoneIdByLabelEntity(le);
                    // Reusing an existing zone ID keeps the entity in the same zone when it
                    // already appears on another label.
                    if (zoneId != null)
                    {
                        region.AddLabelEntity(le, labelNumber, zoneId.Value);
                    }
                    else
                    {
                        region.AddLabelEntity(le, labelNumber);
                    }

                    // add the undo history item
                    editorSurface.PushUndoItem(
                        new CreateShapeHistoryItem(editorSurface.IsLineMode, region, le, labelNumber,
                            zoneId, 
                            true)); // IMPORTANT: Should "onUndo" execute region.RemoveLabelEntity 

                    // Refreshes only the label just changed, once per loop pass.
                    editorSurface.UpdateLabelsToUdf(labelNumber, labelNumber);
                }
            }
        }

        /// <summary>
        /// Guid.Empty means keep the ID the tool assigned.
        /// </summary>
        public static IShape CreateShape(Label label, Guid toolId, Rect bounds)
        {
            return CreateShape(label, toolId, bounds, Guid.Empty);
        }

        public static IShape CreateShape(Label label, Guid toolId, Rect bounds, Guid uniqueId)
        {
            IShape returnShape = null;

            ITool tool = ToolFactory.GetTool(toolId);
            // Returns null for an unknown tool ID instead of throwing.
            if (tool != null)
            {
                returnShape = tool.CreateShapeFromRect(label, bounds);
                if (returnShape != null && uniqueId != Guid.Empty)
                {
                    returnShape.LabelEntity.ID = uniqueId;                    
                }
            }
            
            return returnShape;
        }

        /// <summary>
        /// Unlike the Rect overload, this does not check the tool for null.
        /// </summary>
        public static IShape CreateShape(Label label, Guid toolId, IList<Point> points)
        {
            ITool tool = ToolFactory.GetTool(toolId);

            return tool.CreateShapeFromPoints(label, points);
        }

        public static IShape CreateShape(Label label, Guid toolId, IList<Point> points, Guid uniqueId)
        {
            ITool tool = ToolFactory.GetTool(toolId);
            
            IShape newShape = tool.CreateShapeFromPoints(label, points);            
            if (newShape != null && uniqueId != Guid.Empty)
            {
                newShape.LabelEntity.ID = uniqueId;                
            }
            return newShape;
        }

        /// <summary>
        /// These helpers add the shape to the label themselves; CreateShape does not.
        /// </summary>
        public static IShape CreateRectangleOnLabel(Label label, Rect bounds)
        {
            var rectangleTool = ToolFactory.GetTool(RectangleTool.ToolGuid) as RectangleTool;
            var newRectangle = rectangleTool.CreateShapeFromRect(label, bounds);
            label.AddShapeToLabel(newRectangle);
            return newRectangle;
        }

        public static IShape CreateLine(Label label, Point startValue, Point endValue)
        {
            return CreateLine(label, startValue, endValue, Guid.Empty);
        }

        public static IShape CreateLine(Label label, Point startValue, Point endValue, Guid uniqueId)
        {
            IList<Point> points = new List<Point>(2);
            points.Add(startValue);
            points.Add(endValue);
            return CreateShape(label, LineTool.ToolGuid, points, uniqueId);            
        }

        /// <summary>
        /// Removing the shape when addToLabel is false assumes the grid tool has already added it
        /// to the label.
        /// </summary>
        public static IShape CreateGrid(Label label, Rect bounds, Guid gridToolId, bool addToLabel)
        {
            IShape newGrid = CreateShape(label, gridToolId, bounds);
            if (addToLabel == false)
            {
                label.RemoveShapeFromLabel(newGrid);
            }
            return newGrid;
        }

        public static IShape CreateTextOnLabel(Label label, Point location, string text)
        {
            var tool = ToolFactory.GetTool(FreeFormRichTextTool.ToolGuid) as FreeFormRichTextTool;
            var newText = tool.CreateShapeFromPoint(label, location, text);
                        
            label.AddShapeToLabel(newText);
            return newText;
        }

        public static IShape CreateImageOnLabel(Label label, Rect bounds,
            string imagePath, bool stretchImge)
        {
            var tool = ToolFactory.GetTool(ImageTool.ToolGuid) as ImageTool;

            var newImage = tool.CreateShapeFromRect(label, bounds, imagePath, stretchImge);

            label.AddShapeToLabel(newImage);
            return newImage;

        }

        public static IShape CreateBarcodeOnLabel(Label label, Rect bounds, string text, BarcodeType barcodeType, string fontFamily,
            double fontSize)
        {
            var tool = ToolFactory.GetTool(BarcodeTool.ToolGuid) as BarcodeTool;

            var newBarcode = tool.CreateShapeFromRect(label, bounds, text, barcodeType, fontFamily, fontSize);

            label.AddShapeToLabel(newBarcode); 

            return newBarcode;
        }
        
    }
}
