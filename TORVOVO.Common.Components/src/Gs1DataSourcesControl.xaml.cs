using System.Windows;

namespace TORVOVO.Common.Components
{
    /// <summary>
    /// Interaction logic for Gs1DataSourcesControl.xaml
    /// </summary>
    public partial class Gs1DataSourcesControl : VELMENIXUserControl
    {
        #region Constructor

        public Gs1DataSourcesControl()
        {
            InitializeComponent();

            IsVisibleChanged += OnIsVisibleChanged;
        }

        /// <summary>
        /// Scrolls up the element strings when the data sources tab is clicked.
        /// </summary>
        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Only the transition to visible triggers the scroll; hiding the control does nothing.
            if (!(e.NewValue is bool visible && visible))
            {
                return;
            }
            
            DataSourceElementStringsControl?.ScrollToTop();
        }

        #endregion
    }
}
