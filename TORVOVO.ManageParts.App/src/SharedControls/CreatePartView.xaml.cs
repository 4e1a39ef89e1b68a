// Written for the build: the create page and the part editor's content.
using System.Windows;
using TORVOVO.ManageParts.App.ViewModels;

namespace TORVOVO.ManageParts.App.SharedControls
{
    public partial class CreatePartView
    {
        public CreatePartView()
        {
            InitializeComponent();
        }

        public CreatePartViewModel ViewModel
        {
            get { return (CreatePartViewModel)DataContext; }
            set { DataContext = value; }
        }

        /// <summary>
        /// Shows the editor of the view model's part (a workspace tab) in place of the ways to start
        /// a part. Each edit is copied into the part, which its preview and rulers then draw again.
        /// </summary>
        public void ShowEditor()
        {
            CreateOptions.Visibility = Visibility.Collapsed;
            PartEditor.Visibility = Visibility.Visible;
            PreviewSurface.LabelPart = ViewModel.DataViewModel.Model;
            ViewModel.PropertyChanged += (sender, e) =>
            {
                PreviewSurface.InvalidateMeasure();
                PreviewHorizontalRuler.InvalidateVisual();
                PreviewVerticalRuler.InvalidateVisual();
            };
        }
    }
}
