/*
 * Forwards category selections from the embedded categoryControl to the IFilesSetter found in
 * DataContext, by running its SetFilesByCategoryCommand with the chosen category. Initialize must
 * be called with a FileMetadataManager to hook the event and set up the category control. The
 * visibility handler then attaches the event while the control is shown and detaches it while
 * hidden.
 */
using System.Windows;
using System.Windows.Controls;
using TORVOVO.Common.Components;

namespace TORVOVO.BatchPrint.App
{
    public partial class CategoryFilesUserControl : UserControl
    {
		
		/// <summary>
		/// Casts DataContext on every read. A null DataContext yields null.
		/// </summary>
		public IFilesSetter FileSetter => (IFilesSetter)this.DataContext;
        public CategoryFilesUserControl()
        {
            this.InitializeComponent();
        }

        public void Initialize(FileMetadataManager fileMetadataManager)
        {
            // Subscribing before categoryControl.Initialize means any CategoryChanged raised
            // during that initialization is already handled.
            categoryControl.CategoryChanged += CategoryChanged;
            categoryControl.Initialize(fileMetadataManager);
        }
		
		/// <summary>
		/// Handles visibility changes. While visible, category changes reach the files setter;
		/// while hidden, they do not.
		/// </summary>
		private void ControlVisibilityChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.IsVisible)
            {
                //unsubscribing before subscribe to make shure that handler subscribe only one time
                categoryControl.CategoryChanged -= CategoryChanged;
                categoryControl.CategoryChanged += CategoryChanged;
            }
            else
            {
                categoryControl.CategoryChanged -= CategoryChanged;
            }
        }
		
		private void CategoryChanged(object sender, CategoryChangedEventArgs e)
        {
            this.FileSetter.SetFilesByCategoryCommand.Execute(e.Category);
        }
    }
}
