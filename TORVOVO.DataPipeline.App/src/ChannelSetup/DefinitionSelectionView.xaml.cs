/*
 * Page code-behind shown as modal dialog content; it holds the hosting dialog and exposes its data
 * context as a typed view model and through IView.
 */
using TORVOVO.Presentation;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace TORVOVO.DataPipeline.App.ChannelSetup
{
    /// <summary>
    /// Interaction logic for DefinitionSelectionView.xaml
    /// </summary>
    public partial class DefinitionSelectionView : Page, IModalDialogContent, IView
    {
        public DefinitionSelectionView()
        {
            InitializeComponent();
        }

        public IModalDialog Dialog { get; set; }

        public DefinitionSelectionViewModel ViewModel
        {
            // Null when the data context holds any other type.
            get => DataContext as DefinitionSelectionViewModel;
            set => DataContext = value;
        }

        #region IView

        /// <summary>
        /// The explicit IView members forward to the page's own DataContext and IsLoaded.
        /// </summary>
        object IView.DataContext
        {
            get => DataContext;
            set => DataContext = value;
        }

        bool IView.IsLoaded => IsLoaded;
        #endregion //IView
    }
}
