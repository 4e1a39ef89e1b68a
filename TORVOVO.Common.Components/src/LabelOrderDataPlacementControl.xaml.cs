/*
 * A UserControl that exposes two bool dependency properties, IsOverThenDownChecked and
 * IsDownThenOverChecked, for its XAML and for bindings. Both default to false and are registered
 * with AffectsRender, so changing either one triggers a re-render. The two values are stored
 * independently, and nothing in this code keeps them mutually exclusive.
 */
using System.Windows;
using System.Windows.Controls;

namespace TORVOVO.Common.Components
{
    /// <summary>
    /// Interaction logic for LabelOrderDataPlacementControl.xaml
    /// </summary>
    public partial class LabelOrderDataPlacementControl : UserControl
    {
        public LabelOrderDataPlacementControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// These CLR wrappers only forward to GetValue and SetValue. Bindings and styles set the
        /// dependency property directly without going through them, so any logic added here would
        /// be skipped.
        /// </summary>
        public bool IsOverThenDownChecked
        {
            get { return (bool)GetValue(IsOverThenDownCheckedProperty); }
            set { SetValue(IsOverThenDownCheckedProperty, value); }
        }
        public bool IsDownThenOverChecked
        {
            get { return (bool)GetValue(IsDownThenOverCheckedProperty); }
            set { SetValue(IsDownThenOverCheckedProperty, value); }
        }

        public static readonly DependencyProperty IsOverThenDownCheckedProperty = DependencyProperty.Register(
            nameof(IsOverThenDownChecked), typeof(bool), typeof(LabelOrderDataPlacementControl), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty IsDownThenOverCheckedProperty = DependencyProperty.Register(
            nameof(IsDownThenOverChecked), typeof(bool), typeof(LabelOrderDataPlacementControl), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender));
    }
}
