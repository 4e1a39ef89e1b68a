/*
 * Connects an embedded categoryControl to the IFilesSetter held in DataContext. Each
 * CategoryChanged event runs SetFilesByCategoryCommand with the selected category. Initialize has
 * to be called first: it subscribes to the event and then initializes the category control with
 * the given FileMetadataManager. After that, the visibility handler keeps the subscription active
 * only while the control is visible, and removes it before re-adding it so that only one
 * subscription exists. Two bool dependency properties, CanSelectCategoryItem and
 * CanAddCategoryItem, are exposed for XAML binding. Neither is read by this code.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.TextFormatting;
using TORVOVO.Common.Components;
using TORVOVO.Presentation;
using PrintEngine.LabelEditor;

namespace TORVOVO.BatchPrint.App
{
    /// <summary>
    /// Interaction logic for CategoryJobsUserControl.xaml
    /// </summary>
    public partial class CategoryJobsUserControl : UserControl
    {
        /// <summary>
        /// Cast on each access, so it follows DataContext changes. A null DataContext gives null,
        /// which CategoryChanged checks for.
        /// </summary>
        public IFilesSetter FileSetter => (IFilesSetter)this.DataContext;
        
        public CategoryJobsUserControl()
        {
            this.InitializeComponent();
        }
        
        public void Initialize(FileMetadataManager fileMetadataManager)
        {
            // Subscribed before categoryControl.Initialize, so a category change raised during
            // initialization is already forwarded.
            categoryControl.CategoryChanged += CategoryChanged;
            categoryControl.Initialize(fileMetadataManager);
        }
        
        /// <summary>
        /// Handles visibility changes. When the control is hidden, category changes stop reaching
        /// the files setter until it is shown again.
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
            // With no DataContext there is no command to run, so the event is ignored rather than
            // causing a null dereference.
            if (this.FileSetter == null)
            {
                return;
            }
            this.FileSetter.SetFilesByCategoryCommand.Execute(e.Category);
        }
                
        /// <summary>
        /// Dependency-property wrapper, so the value can be bound or styled in XAML. Its default is
        /// false because no metadata is given.
        /// </summary>
        public bool CanSelectCategoryItem
        {
            get
            {
                return (bool)this.GetValue(CanSelectCategoryItemProperty);
            }
            set
            {
                this.SetValue(CanSelectCategoryItemProperty, value);
            }
        }

        public bool CanAddCategoryItem
        {
            get
            {
                return (bool)this.GetValue(CanAddCategoryItemProperty);
            }
            set
            {
                this.SetValue(CanAddCategoryItemProperty, value);
            }
        }
        
        /// <summary>
        /// Registered without metadata, so the default is false and no change callback runs.
        /// </summary>
        private static readonly DependencyProperty CanSelectCategoryItemProperty = 
            DependencyProperty.Register(nameof(CanSelectCategoryItem), typeof(bool), typeof(CategoryJobsUserControl));
        
        private static readonly DependencyProperty CanAddCategoryItemProperty = 
            DependencyProperty.Register(nameof(CanAddCategoryItem), typeof(bool), typeof(CategoryJobsUserControl));       
    }
}
