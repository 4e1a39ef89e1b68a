using System;
using PdfSharp.Drawing;
using PrintEngine.UDF;
using PrintEngine.UDF.Extensions;
using System.Diagnostics.CodeAnalysis;
using System.Windows;

namespace ExportUDF
{
    /// <summary>
    /// This method is responsible for the group label print/export. This is a demo which only covers the following scenario.
    /// </summary>
    public class PDFGroupEntityRenderer : IPDFRenderer
    {
        /// <summary>
        /// Renders the specified group object in the graphics
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="labelObject">The entity.</param>
        /// <exception cref="System.InvalidCastException">
        /// labelObject is not a GroupEntity.
        /// </exception>
        /// <exception cref="System.ArgumentNullException">
        /// XGraphics;XGraphics cannot be null.
        /// </exception>
        [SuppressMessage("Design", "CA1062:Validate arguments of public methods")]
        // ReSharper disable once SuggestBaseTypeForParameter
        public void Render(XGraphics context, EntityBase labelObject)
        {
            if (context == null)
            {
                throw new ArgumentNullException("XGraphics", "XGraphics cannot be null.");
            }
            // ReSharper disable once MergeConditionalExpression
            // ReSharper disable once PossibleNullReferenceException
            var group = labelObject as GroupEntity;
            if (group == null)
            {
                throw new InvalidCastException("labelObject should be a GroupEntity.");
            }

            if (group.CanShowOnScreen == false) 
            {
                return;
            }
            XGraphicsState xGraphicsState = null;
            // Children are drawn inside the group's rotation, so each child's own rotation is
            // added on top of it.
            if (group.Rotation != 0)
            {
                xGraphicsState = context.Save();
                if (group.Rotation != 0)
                {
                    // The rotation center comes from the group's bounds; for example Position (0,
                    // 0) with size 100 x 50 turns about (50, 25).
                    context.RotateAtTransform(group.Rotation,
                        new Rect(group.Position, new Size(group.Width, group.Height)).GetCenter());
                }
            }

            // Children are drawn in list order, so later entities paint over earlier ones.
            foreach (EntityBase entity in group.EntityList)
            {
                // A child whose type has no configured renderer is skipped instead of failing the
                // whole group.
                var renderer = PDFRendererFactory.GetRenderer(entity.TypeId);
                if (renderer != null)
                {
                    renderer.Render(context, entity);
                }
            }
            if (xGraphicsState != null)
            {
                context.Restore(xGraphicsState);
            }
        }
    }
}
