namespace TORVOVO.Common.Components
{
    /// <summary>
    ///      Class that represents the control for the browse directory
    /// </summary>
    public partial class BrowseDirectoryControl 
    {
        /// <summary>Identifies the LabelText dependency property. This field is read-only.</summary>
        public static readonly System.Windows.DependencyProperty LabelTextProperty =
            System.Windows.DependencyProperty.Register(
                "LabelText",
                typeof(string),
                typeof(BrowseDirectoryControl),
                new System.Windows.FrameworkPropertyMetadata(string.Empty, OnLabelTextPropertyChanged));

        /// <summary>Identifies the WatermarkText dependency property. This field is read-only.</summary>
        public static readonly System.Windows.DependencyProperty WatermarkTextProperty =
            System.Windows.DependencyProperty.Register(
                "WatermarkText",
                typeof(string),
                typeof(BrowseDirectoryControl),
                new System.Windows.FrameworkPropertyMetadata(string.Empty, OnWatermarkTextPropertyChanged));

        /// <summary>Identifies the DirectoryText dependency property. This field is read-only.</summary>
        public static readonly System.Windows.DependencyProperty DirectoryTextProperty =
            System.Windows.DependencyProperty.Register(
                "DirectoryText",
                typeof(string),
                typeof(BrowseDirectoryControl),
                new System.Windows.FrameworkPropertyMetadata(string.Empty, OnDirectoryTextChanged));

        /// <summary>
        ///     Initializes a new instance of the <see cref="BrowseDirectoryControl"/> class.
        /// </summary>
        public BrowseDirectoryControl()
        {
            this.InitializeComponent();

            // LabelText defaults to empty, and no change callback runs for a default value, so the
            // label must start hidden here.
            this.labelText.Visibility = System.Windows.Visibility.Collapsed;
            // The text box is not bound to DirectoryText; this handler and OnDirectoryTextChanged
            // keep the two in step by hand.
            this.directoryText.TextChanged += this.DirectoryText_TextChanged;
        }
        
        /// <summary>
        ///     Gets or sets the LabelText.
        /// </summary>
        public string LabelText
        {
            get
            {
                return (string)this.GetValue(LabelTextProperty);
            }

            set
            {
                this.SetValue(LabelTextProperty, value);
            }
        }
        
        /// <summary>
        ///     Gets or sets the WatermarkText.
        /// </summary>
        public string WatermarkText
        {
            get
            {
                return (string)this.GetValue(WatermarkTextProperty);
            }

            set
            {
                this.SetValue(WatermarkTextProperty, value);
            }
        }

        /// <summary>
        ///     Gets or sets the DirectoryText.
        /// </summary>
        public string DirectoryText
        {
            get
            {
                return (string)this.GetValue(DirectoryTextProperty);
            }

            set
            {
                this.SetValue(DirectoryTextProperty, value);
            }
        }

        /// <summary>
        ///     Called when LabelText property change.
        /// </summary>
        /// <param name="sender">Changed values.</param>
        /// <param name="e">changed event param</param>
        private static void OnLabelTextPropertyChanged(System.Windows.DependencyObject sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            var thisViewModel = sender as BrowseDirectoryControl;

            if (thisViewModel == null)
            {
                return;
            }

            // The == operator on object compares references, so equal strings held in different
            // instances still pass this check.
            if (e.NewValue == e.OldValue)
            {
                return;
            }

            thisViewModel.LabelText = (string)e.NewValue;
            thisViewModel.labelText.Text = thisViewModel.LabelText;

            // Both null and empty text hide the label row.
            if (string.IsNullOrEmpty(thisViewModel.LabelText))
            {
                thisViewModel.labelText.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                thisViewModel.labelText.Visibility = System.Windows.Visibility.Visible;
            }
        }

        /// <summary>
        ///     Called when WatermarkText property 
        /// is change.
        /// </summary>
        /// <param name="sender">Changed values.</param>
        /// <param name="e">changed event param</param>
        private static void OnWatermarkTextPropertyChanged(System.Windows.DependencyObject sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            var thisViewModel = sender as BrowseDirectoryControl;

            if (thisViewModel == null)
            {
                return;
            }

            if (e.NewValue == e.OldValue)
            {
                return;
            }

            thisViewModel.directoryText.Watermark = (string)e.NewValue;
        }
        
        /// <summary>
        ///     Called when the text inside the input text control changes.
        /// </summary>
        /// <param name="sender">text control</param>
        /// <param name="e">changes of the sender</param>
        private void DirectoryText_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            var textbox = sender as System.Windows.Controls.TextBox;

            if (textbox == null)
            {
                return;
            }

            // DirectoryText's change callback writes this same string back into the text box, so
            // the two stay equal.
            this.DirectoryText = textbox.Text;
        }

        /// <summary>
        ///     Called when the text inside the input text control changes
        ///     by the DependencyProperty.
        /// </summary>
        /// <param name="sender">text control</param>
        /// <param name="e">changes of the sender</param>
        private static void OnDirectoryTextChanged(System.Windows.DependencyObject sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            var thisViewModel = sender as BrowseDirectoryControl;

            if (thisViewModel == null)
            {
                return;
            }

            if (e.NewValue == e.OldValue)
            {
                return;
            }
            
            // This also runs after a text-box edit, writing back the string that just came from
            // it.
            thisViewModel.directoryText.Text = (string)e.NewValue;
        }

        /// <summary>
        ///     Called when the user hits the Browse button.
        /// </summary>
        /// <param name="sender">button</param>
        /// <param name="e">changes of the sender</param>
        private void BrowseButtonClicked(object sender, System.Windows.RoutedEventArgs e)
        {
            var folderBrowserDialog = new FolderBrowserDialogViewModel();
            // This needs the service locator that ApplicationBase.ServiceLocatorInit sets up,
            // where IUserInteractionService is bound.
            var uiService = global::TORVOVO.Core.ServiceLocatorExtension.GetUserInteractionService(global::TORVOVO.Core.BWServiceLocator.Current);
            // With no current path, the dialog opens at its own default folder.
            if (!string.IsNullOrEmpty(this.DirectoryText))
            {
                folderBrowserDialog.SelectedPath = this.DirectoryText;
            }

            var dialogResult = uiService.Show(folderBrowserDialog, null);

            // Only a false result leaves the directory unchanged.
            if (dialogResult == false)
            {
                return;
            }

            // Through OnDirectoryTextChanged, this also updates the text box.
            this.DirectoryText = folderBrowserDialog.SelectedPath;
        }
    }
}
