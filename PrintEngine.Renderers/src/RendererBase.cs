using System;
using System.Windows;
using System.Windows.Media;
using PrintEngine.Common.Framework.Renderers;
using PrintEngine.UDF;

namespace PrintEngine.Renderers
{
    /// <summary>
    /// What the entity renderers share: the entity's box in drawing units, its rotation about
    /// the box centre, and the dimming of objects that will not print on the editor canvas.
    /// </summary>
    public abstract class RendererBase : IRenderer
    {
        public const double DotsPerInch = CommonTextHelper.DotsPerInch;

        /// <summary>
        /// Same as the full overload with default overrides.
        /// </summary>
        public void Render(SyranexDrawingContext drawingContext, EntityBase labelObject, DrawMode drawMode)
        {
            Render(drawingContext, labelObject, drawMode, new RenderOverride());
        }

        public void Render(SyranexDrawingContext drawingContext, EntityBase labelObject, DrawMode drawMode = DrawMode.Normal, IRenderOverrides overrides = null)
        {
            if (drawingContext == null)
                throw new ArgumentNullException(nameof(drawingContext));
            if (labelObject == null)
                throw new ArgumentNullException(nameof(labelObject));
            // A null overrides counts as the default set; the drawing code after this relies on it
            // never being null.
            overrides = overrides ?? new RenderOverride();

            // Objects that cannot print are left out of print output.
            if (drawMode.IsPrintMode() && !labelObject.CanPrint)
                return;
            // In Drawing mode, objects that cannot show on screen are skipped.
            if (drawMode == DrawMode.Drawing && !labelObject.CanShowOnScreen)
                return;

            var box = GetBox(labelObject, overrides);
            // Counts what was pushed, so the finally block pops exactly that many, even when
            // drawing throws.
            int pushed = 0;
            // Rotation is in degrees about the centre of the box, which includes any position
            // offset.
            if (labelObject.Rotation != 0)
            {
                var center = new Point(box.X + box.Width / 2, box.Y + box.Height / 2);
                drawingContext.PushTransform(new RotateTransform(labelObject.Rotation, center.X, center.Y));
                pushed++;
            }
            // In the editor, objects that will not print are drawn at half opacity. Templates are
            // too when GrayTemplateObjects is true; a null setting counts as false.
            if (drawMode.IsEditorMode() && (!labelObject.CanPrint || (labelObject.IsTemplate && overrides.GrayTemplateObjects == true)))
            {
                drawingContext.PushOpacity(0.5);
                pushed++;
            }
            try
            {
                RenderEntity(drawingContext, labelObject, box, drawMode, overrides);
            }
            finally
            {
                for (int i = 0; i < pushed; i++)
                    drawingContext.Pop();
            }
        }

        /// <summary>
        /// Draws the entity, not rotated, into its box.
        /// </summary>
        protected abstract void RenderEntity(SyranexDrawingContext drawingContext, EntityBase labelObject, Rect box, DrawMode drawMode, IRenderOverrides overrides);

        /// <summary>
        /// Entity sizes are in inches: 2 inches is 192 units.
        /// </summary>
        public virtual Size Measure(EntityBase labelObject)
        {
            return new Size(labelObject.Width * DotsPerInch, labelObject.Height * DotsPerInch);
        }

        public virtual Size Measure(EntityBase labelObject, object variableData)
        {
            return Measure(labelObject);
        }

        public Rect CalculateBounds(EntityBase labelObject)
        {
            return CalculateBounds(labelObject, true);
        }

        /// <summary>
        /// The box of the entity; with includeRotation the axis-aligned box around it turned.
        /// </summary>
        public virtual Rect CalculateBounds(EntityBase labelObject, bool includeRotation)
        {
            var size = Measure(labelObject);
            var bounds = new Rect(labelObject.Position.X * DotsPerInch, labelObject.Position.Y * DotsPerInch, size.Width, size.Height);
            return includeRotation ? Rotate(bounds, labelObject.Rotation) : bounds;
        }

        public virtual Rect CalculateBounds(EntityBase labelObject, object variableData, bool includeRotation)
        {
            return CalculateBounds(labelObject, includeRotation);
        }

        public virtual bool IsDataValid(EntityBase labelObject)
        {
            return true;
        }

        public bool IsDataValid(EntityBase labelObject, object variableData)
        {
            return IsDataValid(labelObject);
        }

        /// <summary>
        /// The axis-aligned box around the rectangle turned about its own centre. 100 by 50 turned
        /// 90 degrees gives 50 by 100 about the same centre.
        /// </summary>
        protected static Rect Rotate(Rect bounds, double angle)
        {
            if (angle == 0 || bounds.IsEmpty)
                return bounds;
            var center = new Point(bounds.X + bounds.Width / 2, bounds.Y + bounds.Height / 2);
            return new RotateTransform(angle, center.X, center.Y).TransformBounds(bounds);
        }

        protected Rect GetBox(EntityBase labelObject, IRenderOverrides overrides)
        {
            var size = new Size(labelObject.Width * DotsPerInch, labelObject.Height * DotsPerInch);
            var origin = new Point(labelObject.Position.X * DotsPerInch, labelObject.Position.Y * DotsPerInch);
            // The offset is in drawing units and is added after the inch conversion.
            if (overrides?.PositionOffset != null)
                origin.Offset(overrides.PositionOffset.Value.X, overrides.PositionOffset.Value.Y);
            return new Rect(origin, size);
        }

        protected static Color DrawColor(Color entityColor, IRenderOverrides overrides)
        {
            return overrides?.OverrideForeColor ?? entityColor;
        }

        /// <summary>
        /// A frozen brush cannot be changed afterwards; one that cannot be frozen is returned
        /// unfrozen.
        /// </summary>
        protected static Brush Freeze(Brush brush)
        {
            if (brush.CanFreeze)
                brush.Freeze();
            return brush;
        }

        /// <summary>
        /// Fills the box with the entity's back colour unless the background is to stay clear.
        /// </summary>
        protected static void DrawBackground(SyranexDrawingContext drawingContext, EntityBase labelObject, Rect box, IRenderOverrides overrides)
        {
            // overrides must not be null here.
            if (overrides.DrawTransparentBackground || labelObject.BackColor.A == 0)
                return;
            drawingContext.DrawRectangle(Freeze(new SolidColorBrush(labelObject.BackColor)), null, box);
        }
    }
}
