// Written for the build: the menu's open page; its category list is filled from the app's file metadata.
using System.Windows.Controls;
using TORVOVO.Common.Components;
using TORVOVO.Core;

namespace TORVOVO.BatchPrint.App
{
    public partial class OpenJobsView : UserControl
    {
        public OpenJobsView()
        {
            InitializeComponent();
            CategoryJobs.Initialize(BWServiceLocator.Current.GetInstance<FileMetadataManager>());
        }
    }
}
