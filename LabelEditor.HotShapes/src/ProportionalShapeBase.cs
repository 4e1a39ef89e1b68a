/*
 * Base for shapes that keep their aspect ratio while resized. The constructor records how much
 * longer the longer side is, and Constrain projects a dragged handle onto that proportion.
 * CreateHandles turns off resizing where the proportion cannot be kept.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using PrintEngine.LabelEditor;
using PrintEngine.UDF;

namespace LabelEditor.HotShapes
{
	public class ProportionalShapeBase :  HotShapeBase
	{
		#region Member Variables

		private double _widthRatio = 1.0;
		private double _heightRatio = 1.0;

		#endregion

		#region Properties

		protected double WidthRatio
		{
			get { return _widthRatio; }
			set { _widthRatio = value; }
		}

		protected double HeightRatio
		{
			get { return _heightRatio; }
			set { _heightRatio = value; }
		}

	 #endregion


		#region Constructor

		public ProportionalShapeBase(EntityBase labelEntity, int labelNumber) : base(labelEntity, labelNumber)
		{
			// Only the longer side's ratio rises above 1: a 200 by 100 entity gives WidthRatio 2
			// and HeightRatio 1.
			_heightRatio = ( labelEntity.Height > labelEntity.Width ) ? labelEntity.Height / labelEntity.Width : 1.0;
			_widthRatio = ( labelEntity.Width > labelEntity.Height ) ? labelEntity.Width / labelEntity.Height : 1.0;
		}

		#endregion


    public override Point Constrain(Point point, Point previousPoint, HandleBase handle)
    {
        double handleX;
        double handleY;

        var xDistance = point.X - handle.Location.X;
        var yDistance = point.Y - handle.Location.Y;

        // The axis with the smaller ratio-weighted movement follows the pointer, and the other
        // axis is derived from it. Example: with ratios 2 and 1, a BottomRight handle at (0,0) and
        // the pointer at (10,30), 20 < 30, so X is 10 and Y is 10 * 1 / 2 = 5.
        if ( ( Math.Abs(xDistance) * WidthRatio ) < ( Math.Abs(yDistance) * HeightRatio ) )
        {
            handleX = point.X;

            // TopRight and BottomLeft lie on the diagonal where X and Y move in opposite
            // directions, so the derived offset is negated.
            if ( handle.HandleType == HandleType.TopRight || handle.HandleType == HandleType.BottomLeft )
                handleY = handle.Location.Y - ( ( xDistance * HeightRatio ) / WidthRatio );
            else
                handleY = handle.Location.Y + ( ( xDistance * HeightRatio ) / WidthRatio );
        }
        else
        {
            handleY = point.Y;

            if ( handle.HandleType == HandleType.TopRight || handle.HandleType == HandleType.BottomLeft )
                handleX = handle.Location.X - ( ( yDistance * WidthRatio ) / HeightRatio );
            else
                handleX = handle.Location.X + ( ( yDistance * WidthRatio ) / HeightRatio );
        }

        return new Point(handleX, handleY);
    }


    protected override void CreateHandles(Color handleColor, Color secondaryHandleColor)
    {
        base.CreateHandles(handleColor, secondaryHandleColor);
        var handles = HandleLayer.GetHandleLayer(this)?.GetAdorners(this);

        if ( handles != null )
        {
            foreach ( var handle in handles.Cast<HandleBase>() )
            {
                // Check to see if the Shape can be able to move first
                if ( !CanMove )
                {
                    handle.AllowResize = false;
                    continue;
                }

                if ( handle is Horizontal || handle is Vertical )
                    handle.AllowResize = false;

                // Rotation must equal one of these four values exactly, so 45 or 360 also disables
                // resizing.
                if ( !new[] {0.0, 90.0, 180.0, 270.0}.Contains(Rotation) )
                    handle.AllowResize = false;
            }
        }
    }
	}
}
