// Written for the build: the label navigator at the top of the GS1 builder's pages (Gs1DefineStructureControl,
// Gs1DataSourcesControl): previous and next buttons around "label N of M". The index is 0-based and
// two-way bindable; it stays within 0..LabelCount-1.
using System;
using System.Windows;
using System.Windows.Controls;

namespace TORVOVO.Common.Components
{
    public class LabelNavigateControl : UserControl
    {
        /// <summary>
        /// It binds two-way by default, so the button clicks write back to the bound source. Any
        /// change redraws the text and buttons.
        /// </summary>
        public static readonly DependencyProperty CurrentLabelIndexProperty = DependencyProperty.Register(
            nameof(CurrentLabelIndex), typeof(int), typeof(LabelNavigateControl),
            new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((LabelNavigateControl)d).Refresh()));

        /// <summary>
        /// The default of 1 makes a fresh control show "1 / 1" with both buttons disabled.
        /// </summary>
        public static readonly DependencyProperty LabelCountProperty = DependencyProperty.Register(
            nameof(LabelCount), typeof(int), typeof(LabelNavigateControl),
            new PropertyMetadata(1, (d, e) => ((LabelNavigateControl)d).Refresh()));

        private readonly Button _previousButton = new Button { Content = "<", Margin = new Thickness(0, 0, 4, 0) };
        private readonly Button _nextButton = new Button { Content = ">", Margin = new Thickness(4, 0, 0, 0) };
        private readonly TextBlock _positionText = new TextBlock { VerticalAlignment = VerticalAlignment.Center };

        public LabelNavigateControl()
        {
            _previousButton.Click += (s, e) => CurrentLabelIndex = Math.Max(0, CurrentLabelIndex - 1);
            // The index is clamped to stay within 0..LabelCount-1 at both ends.
            _nextButton.Click += (s, e) => CurrentLabelIndex = Math.Min(LabelCount - 1, CurrentLabelIndex + 1);
            var panel = new StackPanel { Orientation = Orientation.Horizontal };
            panel.Children.Add(_previousButton);
            panel.Children.Add(_positionText);
            panel.Children.Add(_nextButton);
            Content = panel;
            // Property callbacks do not run for default values, so the first display is set up
            // here.
            Refresh();
        }

        public int CurrentLabelIndex
        {
            get { return (int)GetValue(CurrentLabelIndexProperty); }
            set { SetValue(CurrentLabelIndexProperty, value); }
        }

        public int LabelCount
        {
            get { return (int)GetValue(LabelCountProperty); }
            set { SetValue(LabelCountProperty, value); }
        }

        private void Refresh()
        {
            // The text is shown 1-based: index 0 of 3 labels reads "1 / 3".
            _positionText.Text = $"{CurrentLabelIndex + 1} / {LabelCount}";
            _previousButton.IsEnabled = CurrentLabelIndex > 0;
            _nextButton.IsEnabled = CurrentLabelIndex < LabelCount - 1;
        }
    }
}
