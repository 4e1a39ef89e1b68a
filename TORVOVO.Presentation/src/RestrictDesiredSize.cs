/*
 * Reports a desired size of zero so its child never enlarges the parent, and measures the child
 * within the last arranged size instead.
 */
namespace TORVOVO.Presentation
{
    using System;
    using System.Windows;
    using System.Windows.Controls;

    public class RestrictDesiredSize : Decorator
    {

        private System.Windows.Size lastArrangeSize = new Size(Double.PositiveInfinity, Double.PositiveInfinity);

        protected override Size MeasureOverride(Size constraint)
        {

            // The child is measured within both limits. Before any arrange the stored size is
            // infinite, so only the constraint applies; after an arrange at 300×200, a constraint
            // of 500×100 measures the child at 300×100.
            base.MeasureOverride(new Size(
                                    Math.Min(lastArrangeSize.Width, constraint.Width),
                                    Math.Min(lastArrangeSize.Height, constraint.Height)));
            return new Size(0, 0);
        }

        protected override Size ArrangeOverride(Size arrangeSize)
        {
            if (lastArrangeSize != arrangeSize)
            {
                lastArrangeSize = arrangeSize;
                // A new arrange size remeasures the child first, so the child is arranged at a
                // size it was measured for.
                base.MeasureOverride(arrangeSize);
            }
            return base.ArrangeOverride(arrangeSize);
        }
    }
}
