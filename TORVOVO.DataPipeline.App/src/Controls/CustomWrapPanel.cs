/*
 * A WrapPanel that resizes its item slots before each measure pass, so the items stretch to fill
 * the available width (horizontal) or height (vertical). It measures every child against the full
 * constraint and takes the largest desired size. It then works out how many slots of that size fit
 * and spreads the whole extent over that many slots, or over fewer slots when there are fewer
 * children.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace TORVOVO.DataPipeline.App.Controls
{
    public class CustomWrapPanel : WrapPanel
    {
        protected override Size MeasureOverride(Size constraint)
        {
            if (Children.Count > 0)
            {
                switch (Orientation)
                {
                    case Orientation.Horizontal:
                        CalculateItemWidth(constraint);
                        break;
                    case Orientation.Vertical:
                        CalculateItemHeight(constraint);
                        break;
                }
            }

            // The base WrapPanel then lays the children out with the ItemWidth or ItemHeight just
            // set.
            return base.MeasureOverride(constraint);
        }

        private void CalculateItemHeight(Size constraint)
        {
            if (Children.Count == 0)
            {
                return;
            }

            ItemHeight = Children.Cast<UIElement>().Select(element =>
            {
                element.Measure(constraint);

                var size = element.DesiredSize;
                if (double.IsInfinity(size.Height) || double.IsNaN(size.Height))
                {
                    return 0;
                }
                return size.Height;
            }).Max();

            // If even the tallest child is taller than the constraint, the count is 0 and
            // ItemHeight keeps that child's height.
            var numVisibleRows = (int)(constraint.Height / ItemHeight);
            if (numVisibleRows > 0)
            {
                var viewableItemCount = ((Children.Count >= numVisibleRows) ? numVisibleRows : Children.Count);
                ItemHeight = constraint.Height / viewableItemCount;
            }
        }

        private void CalculateItemWidth(Size constraint)
        {
            if (Children.Count == 0)
            {
                return;
            }

            // Each child is measured against the whole constraint, and an infinite or NaN desired
            // width counts as 0 so it cannot win the Max.
            ItemWidth = Children.Cast<UIElement>().Select(element =>
            {
                element.Measure(constraint);

                var size = element.DesiredSize;
                if (double.IsInfinity(size.Width) || double.IsNaN(size.Width))
                {
                    return 0;
                }
                return size.Width;
            }).Max();

            // Example: a width of 500 with a widest child of 120 gives 4 columns (4.16 truncated).
            // With 10 children ItemWidth becomes 125; with 2 children it becomes 250, so those two
            // fill the row.
            var numVisibleColumns = (int)(constraint.Width / ItemWidth);
            if (numVisibleColumns > 0)
            {
                var viewableItemCount = ((Children.Count >= numVisibleColumns) ? numVisibleColumns : Children.Count);
                ItemWidth = constraint.Width / viewableItemCount;
            }
        }
    }
}
