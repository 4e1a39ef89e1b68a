/*
 * Code-behind for a hosted graphic-editing dialog; the two parameterized constructors build an
 * EditGraphicViewModel from an editor control or from an entity and a file path, and make it the
 * DataContext. Cancel and Create close the host window through DialogResult, and Create also sends
 * an analytics event describing the chosen settings.
 */
namespace TORVOVO.Common.Components
{
    using System.Windows;
    using System.Windows.Controls;
    using TORVOVO.Core;
    using TORVOVO.Core.Analytics;
    using PrintEngine.LabelEditor;
    using PrintEngine.UDF;
    using Prism.Events;

	public partial class EditGraphicControl : HostableControl
	{
        public EditGraphicViewModel ViewModel;

        public EditorControl editorControl { get; set; }

		public EditGraphicControl()
		{
			this.InitializeComponent();
            ViewModel = new EditGraphicViewModel(editorControl);
        }
        /// <summary>
        /// The editor control is stored before InitializeComponent so the property is set while the
        /// XAML loads.
        /// </summary>
        public EditGraphicControl(EditorControl editorControl)
        {
            this.editorControl = editorControl;
            this.InitializeComponent();
            ViewModel = new EditGraphicViewModel(editorControl);
            DataContext = ViewModel;
        }

        public EditGraphicControl(EntityBase entity, string filePath)
        {
            this.InitializeComponent();
            ViewModel = new EditGraphicViewModel(entity, filePath);
            DataContext = ViewModel;
        }
        /// <summary>
        /// Setting DialogResult on the host window closes a dialog shown with ShowDialog and
        /// reports false to its caller.
        /// </summary>
        private void Cancel_click(object obj, RoutedEventArgs e)
        {
            (Host as Window).DialogResult = false;
        }

        /// <summary>
        /// Reports true to the caller, then records the chosen mode with the slider texts, e.g.
        /// "Mode: Simple, Brightness: 10, Contrast: 5, Threshold: 128".
        /// </summary>
        private void Create_click(object obj, RoutedEventArgs e)
        {
            (Host as Window).DialogResult = true;


            // the text will be used to track the selection 
            var selectionDescription = $"Mode: {(SimpleEditModeButton.IsChecked.GetValueOrDefault(false) ? "Simple" : "Photo")}" +
                                       $", Brightness: {EditGraphicAdditionalSettingsControl.BrightnessSlider.sliderTextValue.Text}" +
                                       $", Contrast: {EditGraphicAdditionalSettingsControl.ContrastSlider.sliderTextValue.Text}";
            // The threshold is reported only in Simple mode; Photo mode sends brightness and
            // contrast alone.
            if (SimpleEditModeButton.IsChecked.GetValueOrDefault(false))
            {
                selectionDescription += $", Threshold: {EditGraphicAdditionalSettingsControl.BlackAndWhiteThresholdSlider.sliderTextValue.Text}";
            }
            BWServiceLocator
                .Current
                .GetAnalyticsService()?
                .TrackEvent("Editor. Monochromization adjusted",
                    selectionDescription);
        }
    }
}
