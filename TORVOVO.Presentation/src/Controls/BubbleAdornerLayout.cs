/*
 * Builds a 3×3 grid whose middle cell covers the adorned element plus a border, and places the tip
 * text and a "got it" button in an outer cell chosen by LayoutType. The grid is this adorner's
 * single visual child. It is measured and arranged at its own size, then shifted up and left by a
 * render transform so the middle cell sits over the element. Clicking the button removes every
 * adorner on the element that carries the same id. It then reports the dismissal to analytics and
 * stores false under that id in the tip settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using TORVOVO.Common;
using TORVOVO.Core;
using TORVOVO.Core.Application;
using TORVOVO.Presentation.Properties;
using TORVOVO.Core.Model;
using PrintEngine.UI.Common;

namespace TORVOVO.Presentation.Controls
{
    public class BubbleAdornerLayout : Adorner
    {
        Grid _child;
        int _minCellWidthHeight;

        readonly string _id;
        readonly InAppTipSettings _tipSettings;
        TORVOVO.Core.Application.IAnalyticsService _analyticsService;

        /// <summary>
        /// Selects the outer cell that holds the text and button. Split puts the text above the
        /// element and the button below it.
        /// </summary>
        public enum LayoutType
        {
            Left,
            Above,
            Right,
            Below,
            Split
        }

        public BubbleAdornerLayout(UIElement adornedElement, string text, int borderThickness, LayoutType layoutType, string id, int minCellWidthHeight) : base(adornedElement)
        {
            _id = id;
            _tipSettings = BWServiceLocator.Current.GetInstance<InAppTipSettings>();
            // Must be set before AddControls, which sizes the outer rows and columns from it.
            _minCellWidthHeight = minCellWidthHeight;
            AddControls(text, borderThickness, layoutType);
            _analyticsService = BWServiceLocator.Current.GetAnalyticsService();
        }

        void AddControls(string text, int borderThickness, LayoutType layoutType)
        {
            var grid = new Grid();

            var column0 = new ColumnDefinition() { Width = new GridLength(_minCellWidthHeight) };
            // The middle column and row equal the element size plus the border on both sides,
            // matching the cut-out drawn by BubbleAdorner.
            var column1 = new ColumnDefinition() { Width = new GridLength(AdornedElement.RenderSize.Width + (2 * borderThickness)) };
            var column2 = new ColumnDefinition() { Width = new GridLength(_minCellWidthHeight) };

            var row0 = new RowDefinition() { Height = new GridLength(_minCellWidthHeight) };
            var row1 = new RowDefinition() { Height = new GridLength(AdornedElement.RenderSize.Height + (2 * borderThickness)) };
            var row2 = new RowDefinition() { Height = new GridLength(_minCellWidthHeight) };

            grid.ColumnDefinitions.Add(column0);
            grid.ColumnDefinitions.Add(column1);
            grid.ColumnDefinitions.Add(column2);
            grid.RowDefinitions.Add(row0);
            grid.RowDefinitions.Add(row1);
            grid.RowDefinitions.Add(row2);
            
            // Shifts the grid so the middle cell starts one border width before the element's
            // origin. For example, with a minimum of 200 and a border of 6, X = Y = -206, so
            // column 1 starts at -206 + 200 = -6.
            grid.RenderTransform = new TranslateTransform {X = -(column0.Width.Value + borderThickness), Y = -(row0.Height.Value + borderThickness)};

            var button = new Button { Content = Properties.Resources.InAppTips_GotIt, Background = Brushes.White, Foreground = Brushes.Black, HorizontalAlignment = HorizontalAlignment.Left, Command = new RelayCommand(RemoveBubbleAdorner)};
            var textBlock = new TextBlock { TextWrapping = TextWrapping.Wrap, FontFamily = new FontFamily("Segoe UI"), HorizontalAlignment = HorizontalAlignment.Left, Foreground = Brushes.White, FontSize = 12 };

            // Text containing "<Run" is passed as markup to TextBlockBehavior.SetFormattedText;
            // anything else is set as plain text.
            if (!text.Contains("<Run"))
            {
                textBlock.Text = text;
            }
            else
            {
                TextBlockBehavior.SetFormattedText(textBlock, text);
            }

            AutomationProperties.SetAutomationId(button, "GotItButton");
            AutomationProperties.SetAutomationId(textBlock, "GotItText");

            LayoutElements(grid, textBlock, button, layoutType);

            Child = grid;
        }

        void LayoutElements(Grid grid, TextBlock textBlock, Button btnGotIt, LayoutType layoutType)
        {
            // Every case except Split puts text then button into this stack panel and places it in
            // one outer cell. In Split the two elements go straight into the grid and the panel
            // stays empty.
            var stackPanel = new StackPanel();
            switch (layoutType)
            {
                case LayoutType.Left:
                    textBlock.Margin = new Thickness(0, 0, 12, 0);
                    btnGotIt.Margin = new Thickness(0, 12, 12, 0);

                    stackPanel.Children.Add(textBlock);
                    stackPanel.Children.Add(btnGotIt);

                    Grid.SetRow(stackPanel, 1);
                    Grid.SetColumn(stackPanel, 0);

                    // Keeps the side cell at least _minCellWidthHeight tall, so a short element
                    // still leaves room for wrapped text.
                    grid.RowDefinitions[1].MinHeight = _minCellWidthHeight;

                    break;
                case LayoutType.Above:
                    // Bottom alignment keeps the content against the element's top edge, 12 units
                    // above it.
                    textBlock.VerticalAlignment = VerticalAlignment.Bottom;
                    textBlock.Margin = new Thickness(0, 0, 0, 12);

                    btnGotIt.VerticalAlignment = VerticalAlignment.Bottom;
                    btnGotIt.Margin = new Thickness(0, 0, 0, 12);

                    stackPanel.VerticalAlignment = VerticalAlignment.Bottom;
                    stackPanel.Children.Add(textBlock);
                    stackPanel.Children.Add(btnGotIt);

                    Grid.SetRow(stackPanel, 0);
                    Grid.SetColumn(stackPanel, 1);

                    // Widens only the middle column. Column 0 is unchanged, so the translate
                    // offset computed from it still lines the grid up with the element.
                    grid.ColumnDefinitions[1].MinWidth = _minCellWidthHeight;
                    break;
                case LayoutType.Right:
                    textBlock.Margin = new Thickness(12, 0, 0, 0);
                    btnGotIt.Margin = new Thickness(12, 12, 0, 0);

                    stackPanel.Children.Add(textBlock);
                    stackPanel.Children.Add(btnGotIt);

                    Grid.SetRow(stackPanel, 1);
                    Grid.SetColumn(stackPanel, 2);
                    grid.RowDefinitions[1].MinHeight = _minCellWidthHeight;
                    break;
                case LayoutType.Below:
                    textBlock.Margin = new Thickness(0, 12, 0, 12);
                    btnGotIt.Margin = new Thickness(0, 12, 0, 12);
                    stackPanel.Children.Add(textBlock);
                    stackPanel.Children.Add(btnGotIt);

                    Grid.SetRow(stackPanel, 2);
                    Grid.SetColumn(stackPanel, 1);

                    grid.ColumnDefinitions[1].MinWidth = _minCellWidthHeight;
                    // Auto height lets the bottom row grow to fit the wrapped text and button
                    // instead of a fixed minimum.
                    grid.RowDefinitions[2].Height = GridLength.Auto;
                    break;
                case LayoutType.Split:
                    textBlock.VerticalAlignment = VerticalAlignment.Bottom;
                    textBlock.Margin = new Thickness(0, 0, 0, 12);

                    Grid.SetRow(textBlock, 0);
                    Grid.SetColumn(textBlock, 1);

                    btnGotIt.VerticalAlignment = VerticalAlignment.Top;
                    btnGotIt.Margin = new Thickness(0, 12, 0, 0);

                    Grid.SetRow(btnGotIt, 2);
                    Grid.SetColumn(btnGotIt, 1);

                    grid.ColumnDefinitions[1].MinWidth = _minCellWidthHeight;

                    grid.Children.Add(textBlock);
                    grid.Children.Add(btnGotIt);
                    break;
            }

            // Added for every layout type; in Split it is empty and sits at the default row 0,
            // column 0.
            grid.Children.Add(stackPanel);
        }

        void RemoveBubbleAdorner(object obj)
        {
            var layer = AdornerLayer.GetAdornerLayer(AdornedElement);

            // Matches by Id across both adorner types. The BubbleAdorner and this layout for the
            // same tip are removed together, and other adorners on the element stay.
            foreach (var adorner in layer.GetAdorners(AdornedElement)
                .Where(a =>
                    (a as BubbleAdorner)?.Id == _id ||
                    (a as BubbleAdornerLayout)?._id == _id))
            {
                layer.Remove(adorner);
            }


            // For example, an id of "InAppTips_Print" is reported with the label "Print".
            var eventLabel = this._id.Replace("InAppTips_", "");
            _analyticsService.TrackEvent("In-App Tip Dismissed", eventLabel);

            // The value is set before SaveToStorage so the saved settings include it.
            _tipSettings.SetValue(_id, false);
            _tipSettings.SaveToStorage();
        }

        protected override int VisualChildrenCount => 1;

        protected override Visual GetVisualChild(int index)
        {
            if (index != 0) throw new ArgumentOutOfRangeException();
            return _child;
        }

        public Grid Child
        {
            get => _child;
            set
            {
                // Detaches the old grid before replacing it; a null value leaves the adorner
                // without a visual child.
                if (_child != null)
                {
                    RemoveVisualChild(_child);
                }
                _child = value;
                if (_child != null)
                {
                    AddVisualChild(_child);
                }
            }
        }

        protected override Size MeasureOverride(Size constraint)
        {
            // The adorner takes the grid's desired size; the render transform changes where the
            // grid is drawn, not how it is measured.
            _child.Measure(constraint);
            return _child.DesiredSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            // Arranged at the origin; the visible up-left offset comes only from RenderTransform,
            // which is applied after arrange.
            _child.Arrange(new Rect(new Point(0, 0), finalSize));
            return new Size(_child.ActualWidth, _child.ActualHeight);
        }
    }
}
