/*
 * Drag handle for a magnehelic gauge preview. Pointer movement around AnchorPoint becomes an
 * angle, the builder maps that angle to a relative value, and the value is written to the adapter
 * property selected by the handle type.
 */
using System;
using PrintEngine.LabelEditor;
using System.Windows;
using PrintEngine.UDF;

namespace LabelEditor.EquipmentVisuals
{
    public class MagnehelicGaugeHandle : HandleBase
    {
        public MagnehelicGaugeHandleType MagnehelicGaugeHandleType { get; private set; }

        public MagnehelicGaugeHandle(UIElement adornedElement, MagnehelicGaugeHandleType handleType) : base(adornedElement)
        {
            MagnehelicGaugeHandleType = handleType;
        }

        public override void HandleThePreview(Point point, IShapePreview shapePreview)
        {
            var magnehelicGaugePropertyAdapter = new MagnehelicGaugePropertyAdapter(shapePreview.LabelEntity as GroupEntity);

            var builder = new MagnehelicGaugeBuilder(magnehelicGaugePropertyAdapter);
            var diffY = AnchorPoint.Y - point.Y;
            var diffX = point.X - AnchorPoint.X;
            // Screen Y grows downward, so diffY is flipped. Atan covers only -π/2 to π/2, and
            // adding π covers points left of the anchor. For example, a point level and to the
            // left gives π, and a point straight above gives π/2.
            double angle = Math.Atan(diffY / diffX);
            if (point.X < AnchorPoint.X)
                angle += Math.PI;
            var value = builder.GetRelativeValueFromAngle(angle);
            // Handle types not listed here leave the adapter unchanged.
            switch (this.MagnehelicGaugeHandleType)
            {
                case MagnehelicGaugeHandleType.FirstInRangeStart: magnehelicGaugePropertyAdapter.InRangeArea1Start = value; break;
                case MagnehelicGaugeHandleType.SecondInRangeStart: magnehelicGaugePropertyAdapter.InRangeArea2Start = value; break;
                case MagnehelicGaugeHandleType.FirstInRangeEnd: magnehelicGaugePropertyAdapter.InRangeArea1End = value; break;
                case MagnehelicGaugeHandleType.SecondInRangeEnd: magnehelicGaugePropertyAdapter.InRangeArea2End = value; break;
                case MagnehelicGaugeHandleType.FirstCautionStart: magnehelicGaugePropertyAdapter.CautionArea1StartBefore = value; break;
                case MagnehelicGaugeHandleType.FirstCautionEnd: magnehelicGaugePropertyAdapter.CautionArea1EndBefore = value; break;
                case MagnehelicGaugeHandleType.SecondCautionStart: magnehelicGaugePropertyAdapter.CautionArea1StartAfter = value; break;
                case MagnehelicGaugeHandleType.SecondCautionEnd: magnehelicGaugePropertyAdapter.CautionArea1EndAfter = value; break;
            }
            // The handle follows the pointer exactly, whatever value was stored.
            Location = new Point(point.X, point.Y);
        }
    }
}
