/*
 * Hosts a side panel next to static content and slides it open or closed by animating its width
 * when a toggle button changes state. The content slots, the icon and IsExpanded are dependency
 * properties for the XAML to bind. IsExpanded binds two-way by default and pushes each change to
 * its source at once.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace TORVOVO.Common.Components.Controls.SlidingSidebarControl
{
    /// <summary>
    /// Interaction logic for SlidingSidebarControl.xaml
    /// </summary>
    public partial class SlidingSidebarControl : UserControl
    {
        #region Constructor

        public SlidingSidebarControl()
        {
            InitializeComponent();
        }
        #endregion

        #region Dependency Properties

        public static readonly DependencyProperty SlidingContentProperty = DependencyProperty.Register("SlidingContent", typeof(object), typeof(SlidingSidebarControl));

        public object SlidingContent
        {
            get { return GetValue(SlidingContentProperty); }
            set { SetValue(SlidingContentProperty, value); }
        }


        public static readonly DependencyProperty StaticContentProperty = DependencyProperty.Register("StaticContent", typeof(object), typeof(SlidingSidebarControl));

        public object StaticContent
        {
            get { return GetValue(StaticContentProperty); }
            set { SetValue(StaticContentProperty, value); }
        }


        public static readonly DependencyProperty IsExpandedProperty = DependencyProperty.Register("IsExpanded", typeof(bool), typeof(SlidingSidebarControl), new FrameworkPropertyMetadata{BindsTwoWayByDefault = true, DefaultUpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged});

        public bool IsExpanded
        {
            get { return (bool)GetValue(IsExpandedProperty); }
            set { SetValue(IsExpandedProperty, value); }
        }


        public static readonly DependencyProperty SliderIconProperty = DependencyProperty.Register("SliderIcon", typeof(ImageSource), typeof(SlidingSidebarControl));

        public ImageSource SliderIcon
        {
            get { return (ImageSource)GetValue(SliderIconProperty); }
            set { SetValue(SliderIconProperty, value); }
        }
        #endregion

        #region Event Handlers

        private void ToggleButton_OnCheckedOrUnchecked(object sender, RoutedEventArgs e)
        {
            Double endValue;
            // The target widths come from this control's resources by key; the unboxing cast
            // throws if a key is missing or holds something other than a double.
            if ((sender as System.Windows.Controls.Primitives.ToggleButton).IsChecked == true)
                endValue = (Double)this.Resources["OpenedHelperPanelWidth"];
            else
                endValue = (Double)this.Resources["ClosedHelperPanelWidth"];
            Duration duration = new Duration(new TimeSpan(0, 0, 0, 0, 300));
            // With only an end value, the animation starts from the panel's current width, so
            // toggling mid-slide reverses from where the panel is. BeginAnimation replaces any
            // running width animation. The animation then holds the final width, so a local Width
            // set later does not show.
            DoubleAnimation sizeAnimation = new DoubleAnimation(endValue, duration);
            this.SlidingHelperPanel.BeginAnimation(FrameworkElement.WidthProperty, sizeAnimation);
        }

        #endregion

    }
}
