/*
 * A WPF user control whose code-behind only loads its markup and exposes four dependency
 * properties for bindings: a flag for whether bundle names are enabled, the bundle names text,
 * image bytes and an application name. It has no logic of its own, so any behavior tied to these
 * values lives in the markup.
 */
namespace TORVOVO.Shell.Licensing
{
	#region Using Statements

    using TORVOVO.Common;
    using TORVOVO.Common.Utilities;
    using System.Windows;
    using System.Windows.Controls;

	#endregion

	/// <summary>
    /// Interaction logic for BundlesIncludeApp.xaml
    /// </summary>
    public partial class BundlesIncludeApp : UserControl
    {
        #region Constructor

        public BundlesIncludeApp()
        {
            // Loads the compiled markup for this control, so it must run before any named element
            // is touched.
            InitializeComponent();
        }

        #endregion

        #region DependencyProperties

        /// <summary>
        /// Defaults to true, so bundle names count as enabled unless a caller sets this to false.
        /// </summary>
        public static readonly DependencyProperty AreBundlesNamesEnabledProperty = DependencyProperty.Register(
            nameof(AreBundlesNamesEnabled), typeof(bool), typeof(BundlesIncludeApp), new PropertyMetadata(true));

        /// <summary>
        /// No default metadata is given, so the value is null until set.
        /// </summary>
        public static readonly DependencyProperty BundlesNamesProperty = DependencyProperty.Register(
            nameof(BundlesNames), typeof(string), typeof(BundlesIncludeApp));

        /// <summary>
        /// The value is a raw byte array, not a WPF ImageSource, so whatever displays it has to
        /// turn the bytes into an image.
        /// </summary>
        public static readonly DependencyProperty ImageSourceProperty = DependencyProperty.Register(
            nameof(ImageSource), typeof(byte[]), typeof(BundlesIncludeApp));

        public static readonly DependencyProperty AppNameProperty = DependencyProperty.Register(
            nameof(AppName), typeof(string), typeof(BundlesIncludeApp));

        #endregion

        #region Properties

        public bool AreBundlesNamesEnabled
        {
            // These CLR wrappers only forward to GetValue and SetValue, and bindings and styles
            // write the dependency property directly, so logic added here would be bypassed.
            get => (bool) this.GetValue(AreBundlesNamesEnabledProperty);
            set => this.SetValue(AreBundlesNamesEnabledProperty, value);
        }

        public string BundlesNames
        {
            get => (string) this.GetValue(BundlesNamesProperty);
            set => this.SetValue(BundlesNamesProperty, value);
        }

        public byte[] ImageSource
        {
            get => (byte[]) this.GetValue(ImageSourceProperty);
            set => this.SetValue(ImageSourceProperty, value);
        }

        public string AppName
        {
            get => (string) GetValue(AppNameProperty);
            set => SetValue(AppNameProperty, value);
        }
        #endregion
    }
}
