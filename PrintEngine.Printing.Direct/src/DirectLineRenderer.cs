using System;
using System.Windows;
using PrintEngine.UDF;
using PrintEngine.Common;
using PrintEngine.Printing;
using Point = System.Drawing.Point;

namespace PrintEngine.Printing.Direct
{
	/***********************************************************************************************
	 *
	 * Method Name      :  LineRenderer
	 *
	 * Description      :  This class is responsible for generating cutpaths for given LineEntity.
	 *                     It generates cut commands based on rotation of each vector,then  adjusts 
	 *                     the cut commands based on label location, then write given commands to stream.
	 *
	 ***********************************************************************************************/
	public class DirectLineRenderer : IDirectLabelObjectRenderer
	{
        // This has to be unique for all entities which are instance of LineEntity and should be same with LineEntity.TypeId
        private Guid SupportedTypeId = new Guid("013E87E5-604E-4e45-A7A4-F12DCC08DCA3");


        #region IDirectLabelObjectRenderer Interface Implementation

        /***********************************************************************************************
     *
     * Method Name		:	CutECommands
     *
     * Description		:	This method generate cutcommands for cutable line entity.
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
            // Each cut renderer accepts only the one entity type id it was registered for.
            if (labelEntity.TypeId != SupportedTypeId)
            {
                throw new NotSupportedException();
            }
            // Both points are converted to printer units and offset by the label location that the
            // label renderer set for cutting.
            var lineEntity = labelEntity as LineEntity;
            var worldCoordinates = new System.Windows.Point[2];
            worldCoordinates[0].X = renderData.Location.X + (lineEntity.Point1.X * renderData.xUPI);
            worldCoordinates[0].Y = renderData.Location.Y + (lineEntity.Point1.Y * renderData.yUPI);
            worldCoordinates[1].X = renderData.Location.X + (lineEntity.Point2.X * renderData.xUPI);
            worldCoordinates[1].Y = renderData.Location.Y + (lineEntity.Point2.Y * renderData.yUPI);

            // The line's own rotation turns it about its midpoint. The group rotation is applied
            // after that, about the group anchor, so the order of the two matters.
            if (labelEntity.Rotation != 0)
            {
                DirectPrintUtilityFunctions.RotateEntityPoints(worldCoordinates, 2, lineEntity.Rotation, new System.Windows.Point((worldCoordinates[0].X + worldCoordinates[1].X) / 2.0, (worldCoordinates[0].Y + worldCoordinates[1].Y) / 2.0));
            }
            if (renderData.groupEntityRotationAngle != 0)
            {
                DirectPrintUtilityFunctions.RotateEntityPoints(worldCoordinates, 2, renderData.groupEntityRotationAngle, renderData.groupEntityRotationAnchor);
            }
            // The points are adjusted and converted to integer cut points, then sent as one
            // two-point open path. The false flag is passed the same way as in the polyline
            // renderer.
            DirectPrintUtilityFunctions.AdjustEntityPoints(worldCoordinates, 2, renderData);
            Point[] cutPoints = new Point[2];
            DirectPrintUtilityFunctions.FinalizeCutPoints(worldCoordinates, 2, cutPoints);
            renderData.CdplGenerator.CutPath(renderData, cutPoints, 2,false);
        }

	    #endregion
	}
}
