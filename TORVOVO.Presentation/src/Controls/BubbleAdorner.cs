/*
 * Draws a filled circle centred on the adorned element, shifted by the two offsets, with the
 * element's padded bounds cut out so the element stays uncovered. The adorner fades in once. The
 * first successful render also adds a BubbleAdornerLayout with the tip text and button to the same
 * adorner layer. Id is passed through to that layout, which uses it to remove both adorners
 * together.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;
using TORVOVO.Core;
using TORVOVO.Core.Application;
using TORVOVO.Core.Model;
using TORVOVO.Presentation.Properties;
using PrintEngine.UI.Common;

namespace TORVOVO.Presentation.Controls
{
    public class BubbleAdorner : Adorner
    {
        Color _fillColor;
        int _minCellWidthHeight;
        double _radius;
        double _xOffset, _yOffset;
        string _tipText;
        BubbleAdornerLayout.LayoutType _layoutType;

        public readonly string Id;
        private bool _layoutAdded=false;
        /// <summary>
        /// Limits the fade to the first IsVisibleChanged event, whichever way visibility changed.
        /// </summary>
        bool _hasAnimatedOnce = false;

        public BubbleAdorner(UIElement adornedElement, Color fillColor, double radius, double xOffset, double yOffset, string tipText, BubbleAdornerLayout.LayoutType layoutType, string id,int minCellWidthHeight)
            : base(adornedElement)
        {
            _fillColor = fillColor;
            _radius = radius;
            _xOffset = xOffset;
            _yOffset = yOffset;
            _tipText = tipText;
            _layoutType = layoutType;
            _minCellWidthHeight = minCellWidthHeight;
            Id = id;

            this.IsVisibleChanged += BubbleAdorner_IsVisibleChanged;
        }

        void BubbleAdorner_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!_hasAnimatedOnce)
            {
                var fadeIn = new DoubleAnimation
                {
                    From = 0,
                    To = 1,
                    Duration = new Duration(TimeSpan.FromSeconds(1)),
                };

                var storyboard = new Storyboard();
                storyboard.Children.Add(fadeIn);

                // The storyboard targets this adorner's Opacity and animates it from 0 to 1 over
                // one second.
                Storyboard.SetTarget(storyboard, this);
                Storyboard.SetTargetProperty(fadeIn, new PropertyPath(OpacityProperty));

                storyboard.Begin();
                _hasAnimatedOnce = true;
            }
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            try
            {
                // The same 6-unit border is handed to the layout so its middle grid cell lines up
                // with this cut-out.
                int borderThickness = 6;
                var outerRectangle = new RectangleGeometry(new Rect(new Point(-borderThickness, -borderThickness),
                    new Size(AdornedElement.RenderSize.Width + (2 * borderThickness),
                        AdornedElement.RenderSize.Height + (2 * borderThickness))));

                var circle = new EllipseGeometry(
                    new Point(AdornedElement.RenderSize.Width / 2 + _xOffset,
                        AdornedElement.RenderSize.Height / 2 + _yOffset), _radius, _radius);

                // Exclude subtracts the second geometry from the first, so only the parts of the
                // circle outside the padded rectangle are filled. For example, a 100×40 element
                // gives a rectangle from (-6,-6) sized 112×52 and a circle centred at (50+xOffset,
                // 20+yOffset).
                drawingContext.DrawGeometry(new SolidColorBrush(_fillColor), null,
                    new CombinedGeometry(GeometryCombineMode.Exclude, circle, outerRectangle));

                // OnRender can run many times, so _layoutAdded keeps the layout from being added
                // more than once.
                if (!_layoutAdded)
                {
                    // The layout's grid sizes are read from AdornedElement.RenderSize at this
                    // moment, so later size changes of the element are not reflected in it.
                    var layout = new BubbleAdornerLayout(AdornedElement, _tipText, borderThickness,
                        _layoutType, Id,_minCellWidthHeight);
                    AdornerLayer.GetAdornerLayer(AdornedElement).Add(layout);

                    var button = layout.GetChild<Button>();
                    // TryFindResource returns null when the style is not found, which leaves the
                    // button with no explicit Style.
                    button.Style = this.TryFindResource("SecondaryActionButtonStyle") as Style;
                    _layoutAdded = true;
                }
            }
            catch (Exception) { }
        }
    }
}
