using System;
using System.Windows;
using PrintEngine.UDF;
using PrintEngine.Common;
using PrintEngine.Printing;

namespace PrintEngine.Printing.Direct
{
	/***********************************************************************************************
	 *
	 * Method Name      :  PolyPolyLineRenderer
	 *
	 * Description      :  This class is responsible for generating cutpaths for given PolyPolyLineEntity.
	 *                     It generates cut commands based on rotation of each PolyPolyLine line, then each 
	 *                     point in it, then adjusts the cut commands based on label location, then write 
	 *                     given commands to stream.
	 *
	 ***********************************************************************************************/
	public class DirectPolyPolyLineRenderer : IDirectLabelObjectRenderer
	{
        // This has to be unique for all entities which are instance of PolyPolyLineEntity and should be same with PolyPolyLineEntity.TypeId
        private Guid SupportedTypeId = new Guid("3ED3AD31-8011-4d20-B127-51BC56A0BED3");


        #region IDirectLabelObjectRenderer Interface Implementation

        /***********************************************************************************************
		*
		* Method Name		:	CutECommands
		*
		* Description		:	This method generate cutcommands for cutable User defined path entity.
		*
		*  Input			:	labelEntity - LabelEntity.
		*                       renderData - Includes  settings for cutting process.
		*************************************************************************************************/
        public void Render(EntityBase labelEntity, DirectRenderData renderData)
        {
            if (labelEntity == null)
            {
                throw new ArgumentNullException("LabelObject", "LabelObject cannot be null.");
            }
            if (labelEntity.TypeId != SupportedTypeId)
            {
                throw new NotSupportedException();
            }
            // Each polyline's points are offsets from the entity position and are scaled into
            // printer units.
            var polyPolyLineEntity = labelEntity as PolyPolyLineEntity;

            double entityWidth = polyPolyLineEntity.Width * renderData.xUPI;
            double entityHeight = polyPolyLineEntity.Height * renderData.yUPI;
            double entityX = renderData.Location.X + (polyPolyLineEntity.Position.X * renderData.xUPI);
            double entityY = renderData.Location.Y + (polyPolyLineEntity.Position.Y * renderData.yUPI);


            foreach (var polyLine in polyPolyLineEntity.PolyLines)
            {
                int nNoOfPoints = polyLine.Points.Count;
                // A closed polyline repeats its first point at the end so that the cut path
                // returns to the start.
                if (polyLine.Closed)
                {
                    nNoOfPoints++;
                }
                var worldCoordinates = new Point[nNoOfPoints];
                int i = 0;
                foreach (var point in polyLine.Points)
                {
                    worldCoordinates[i].X = (point.X * renderData.xUPI) + entityX;
                    worldCoordinates[i].Y = (point.Y * renderData.yUPI) + entityY;
                    i++;
                }

                if (polyLine.Closed)
                {
                    worldCoordinates[i++] = worldCoordinates[0];
                }

                // The entity rotation turns the points about the center of the entity's bounding
                // box, not each polyline's own center. The group rotation is applied after that.
                if (polyPolyLineEntity.Rotation != 0)
                {
                    Point center = new Point();
                    center.X = entityX + (entityWidth / 2);
                    center.Y = entityY + (entityHeight / 2);

                    DirectPrintUtilityFunctions.RotateEntityPoints(worldCoordinates, nNoOfPoints, polyPolyLineEntity.Rotation, center);
                }
                if (renderData.groupEntityRotationAngle != 0)
                {
                    DirectPrintUtilityFunctions.RotateEntityPoints(worldCoordinates, nNoOfPoints, renderData.groupEntityRotationAngle, renderData.groupEntityRotationAnchor);
                }
                DirectPrintUtilityFunctions.AdjustEntityPoints(worldCoordinates, nNoOfPoints, renderData);
                System.Drawing.Point[] outputPoints = new System.Drawing.Point[nNoOfPoints];
                DirectPrintUtilityFunctions.FinalizeCutPoints(worldCoordinates, nNoOfPoints, outputPoints);
                // Each polyline is sent as a separate cut path.
                renderData.CdplGenerator.CutPath(renderData, outputPoints, nNoOfPoints,false);
            }
        }

        #endregion
	}
}
