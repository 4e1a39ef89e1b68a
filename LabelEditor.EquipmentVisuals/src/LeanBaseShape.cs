using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using PrintEngine.LabelEditor;
using PrintEngine.UDF;

namespace LabelEditor.EquipmentVisuals
{
    /// <summary>
    /// Base of the equipment-visual shapes: a group entity whose children the shape's builder makes
    /// from the entity's own properties. A resize changes the group's size (kept at least at the
    /// shape's minimum) and rebuilds it; the shape adds its own handles to the handle layer.
    /// </summary>
    public class LeanBaseShape : GroupShape
    {
        public LeanBaseShape(EntityBase labelEntity, int labelNumber) : base(labelEntity, labelNumber)
        {
        }

        /// <summary>
        /// Set when the entity is built for printing: the builders then apply their cut offsets.
        /// </summary>
        public bool BuildForPrinting { get; set; }

        /// <summary>
        /// When false, the bounds handles are the four corners only (no handles at the side
        /// middles), so the shape keeps its proportions.
        /// </summary>
        public bool ShowSideBorderHandles { get; set; } = true;

        protected virtual double GetMinWidth()
        {
            return 0;
        }

        protected virtual double GetMinHeight()
        {
            return 0;
        }

        protected override void CreateHandles(Color handleColor, Color secondaryColor)
        {
            HandleLayer layer = HandleLayer.GetHandleLayer(this);
            if (layer == null)
            {
                return;
            }
            CreateHandles(layer, handleColor, secondaryColor);
        }

        /// <summary>
        /// Adds the bounds handles; shapes add their own handles to <paramref name="layer"/>.
        /// </summary>
        protected virtual void CreateHandles(HandleLayer layer, Color handleColor, Color secondaryColor)
        {
            base.CreateHandles(handleColor, secondaryColor);
            if (ShowSideBorderHandles)
            {
                return;
            }
            foreach (var handle in (layer.GetAdorners(this) ?? new System.Windows.Documents.Adorner[0]).OfType<HandleBase>().ToList())
            {
                if (handle.HandleType == HandleType.TopCenter || handle.HandleType == HandleType.BottomCenter ||
                    handle.HandleType == HandleType.CenterLeft || handle.HandleType == HandleType.CenterRight)
                {
                    layer.Remove(handle);
                }
            }
        }

        public override void ResizeShape(double horizontalFactor, double verticalFactor, Point anchorPoint, IShapePreview shapePreview)
        {
            if (LabelEntity == null)
            {
                return;
            }

            LabelEntity.Width = Math.Max(LabelEntity.Width * horizontalFactor, GetMinWidth());
            LabelEntity.Height = Math.Max(LabelEntity.Height * verticalFactor, GetMinHeight());
            OnLabelEntityPropertyChanged();
            InvalidateMeasure();
        }
    }
}
