/*
 * Browses files by classification and previews the selected one. A local file is deserialized and
 * shown as a design, and if that throws, the raw file is shown instead. A cloud item that is not
 * cached locally is fetched first, then previewed, and a bubbling routed event is raised with that
 * item. A double click on a file opens it, either in PrintPartner or in the normal way, depending
 * on the buttons of the enclosing user control. Initialize needs DataContext to be an
 * OpenControlsViewModel, because it dereferences ViewModel without a check.
 */
using log4net;
using TORVOVO.Common.Components.Properties;
using TORVOVO.Core;
using TORVOVO.Core.Application;
using TORVOVO.Presentation;
using System;
using System.Windows;
using System.IO;
using System.Windows.Controls;
using System.Windows.Input;

namespace TORVOVO.Common.Components.Open
{
    public partial class OpenClassifications : UserControl
    {
        private static readonly ILog _logger = BWServiceLocator.Current.GetLogger<ILog>();

        /// <summary>
        /// This CLR event wraps ClassificationItemChangedEvent, so handlers added here receive that
        /// routed event.
        /// </summary>
        public event RoutedEventHandler RecentItemChanged
        {
            add => AddHandler(ClassificationItemChangedEvent, value);
            remove => RemoveHandler(ClassificationItemChangedEvent, value);
        }

        public OpenControlsViewModel ViewModel => DataContext as OpenControlsViewModel;

        /// <summary>
        /// Bubbling routing lets ancestor elements handle the change without a direct reference to
        /// this control.
        /// </summary>
        public static readonly RoutedEvent ClassificationItemChangedEvent = EventManager.RegisterRoutedEvent(
            "ClassificationItemChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler),
            typeof(OpenClassifications));

        public delegate void MouseButtonEventHandler(object obj, MouseButtonEventArgs args);

        public OpenClassifications()
        {
            InitializeComponent();
            //To controlling orientation of button double click and open file
            classificationControl.FileListBox.MouseDoubleClick += MouseDoubleClick_Event;
            classificationControl.CategoryItemChanged += CategoriesControl_CategoryItemChanged;
        }

        internal void Initialize()
        {
            classificationControl.Initialize(ViewModel.MetadataManager, null, ViewModel.CloudMetadataManager);
        }

        void CategoriesControl_CategoryItemChanged(object sender, CategoryItemChangedEventArgs e)
        {
            // A null item clears the preview instead of showing an error.
            if (e.CategoryItem != null)
            {
                if (File.Exists(e.CategoryItem.FilePath))
                {
                    var labelDesign = DataContext as OpenControlsViewModel;
                    if (labelDesign != null)
                    {
                        try
                        {
                            LabelDesignFile designFile =
                                labelDesign.DeserializeLabelDesignFromPath(e.CategoryItem.FilePath);

                            openPreviewControl.DisplayDesign(designFile);
                        }
                        catch (Exception ex)
                        {
                            BWServiceLocator.Current?.GetLogger<ILog>()?.Error(ex);
                            openPreviewControl.DisplayFile(e.CategoryItem.FilePath,
                                ((OpenControlsViewModel)DataContext).PartsDb);
                        }
                    }
                }
                //this is required only for Cloud files which will not be available
                //on local cache
                else if (e.CategoryItem.GetType() == typeof(CloudFileMetadata))
                {
                    var labelData = e.CategoryItem as CloudFileMetadata;
                    // The wait state is disposed when the using block ends. This includes the
                    // early return from the catch block.
                    using (WaitStateManager.StartWaitState())
                    {
                        try
                        {
                            labelData.PopulateLabel(labelData.LabelId);

                        }
                        catch (Exception ex)
                        {
                            openPreviewControl.ClearLayout();
                            this.GetUiService().ShowError(
                               String.Format(Properties.Resources.Common_ErrorMessages_FileNotFound, e.CategoryItem.FileName));
                            _logger.Error(ex.ToString());
                            // After a failed fetch, this return skips the preview, the routed
                            // event and InvalidateMeasure.
                            return;
                        }
                    }
                    openPreviewControl.DisplayCloudStream(e.CategoryItem,
                        ((OpenControlsViewModel)DataContext).PartsDb);

                    // The event is raised only for cloud items, and the fetched metadata is passed
                    // as the source.
                    var newEventArgs = new RoutedEventArgs(ClassificationItemChangedEvent, labelData);
                    RaiseEvent(newEventArgs);
                }
                else
                {
                    this.GetUiService().ShowError(String.Format(Properties.Resources.Common_ErrorMessages_FileNotFound,
                        e.CategoryItem.FileName));
                }
            }
            else
            {
                openPreviewControl.ClearLayout();
            }

            // Remeasures after the preview content changes, on every path except the failed cloud
            // fetch.
            InvalidateMeasure();
        }

        private void MouseDoubleClick_Event(object sender, MouseButtonEventArgs e)
        {
            // The buttons are found by name inside the enclosing UserControl. So this code relies
            // on that control's layout.
            var userControl = this.FindAncestor<UserControl>();
            Button btnOpenPrintPartner = userControl.FindChild<Button>("btnOpenPrintPartner");
            Button btnOpen = userControl.FindChild<Button>("btnOpen");
            var listView = sender as ListView;
            if (listView != null && listView.SelectedItem is FileMetadata)
            {
                // When the PrintPartner button is visible it takes precedence over the normal
                // open. A disabled PrintPartner button shows an error instead of opening the file.
                if (btnOpenPrintPartner != null && btnOpenPrintPartner.IsVisible)
                {
                    if (!btnOpenPrintPartner.IsEnabled)
                    {
                        this.GetUiService().ShowError(Properties.Resources.OpenFile_PrintPartner, Properties.Resources.OpenFile_PrintPartner);
                    }
                    else
                        ((OpenControlsViewModel)DataContext).OpenFileInPrintPartner();
                    // This return leaves e.Handled unset, so a double click handled by the
                    // PrintPartner branch keeps routing.
                    return;
                }
                else
                {
                    if (btnOpen.IsEnabled)
                    {
                       ((OpenControlsViewModel)DataContext).OpenFile(true);
                    }

                }
            }
            // Reached by the normal open path, and also when the sender is not a ListView or the
            // selection is not FileMetadata.
            e.Handled = true;
        }
    }
}
