namespace TORVOVO.Presentation
{
    using System;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;

    /// <summary>
    /// Lays the visible tab items out in one row. Each tab gets its MaxWidth when there is room,
    /// otherwise an equal share of the width.
    /// </summary>
    public class UniformTabPanel : UniformGrid
    {
        public UniformTabPanel()
        {
            this.IsItemsHost = true;
            this.Rows = 1;
            this.HorizontalAlignment = HorizontalAlignment.Left;
        }
         
        protected override Size MeasureOverride(Size constraint)
        {
            var visibleChildren = from c in this.Children.OfType<TabItem>()
                                  where c.IsVisible
                                  select c;
            var visibleChildWidthTotal = visibleChildren.Sum(tab => tab.MaxWidth);
            // If any visible tab has an infinite MaxWidth, the sum is infinite and the widths are
            // left to the base grid.
            if (!Double.IsInfinity(visibleChildWidthTotal))
            {
                // no limit of the width, so I want to occupy my imposed constraints (without taking all infinite space) 
                if (constraint.Width > visibleChildWidthTotal)
                {
                    //to cover the width, giving the maximum
                    foreach (TabItem tab in visibleChildren)
                    {
                        tab.Width = tab.MaxWidth;
                    }
                }
                else
                {
                    // I am going to fit each element respecting the width of my parent
                    double tabItemWidth = constraint.Width / visibleChildren.Count();
                    foreach (TabItem tab in visibleChildren)
                    {
                        tab.Width = tabItemWidth;
                    }
                }
            }
            return base.MeasureOverride(constraint);
        }
    }
}
