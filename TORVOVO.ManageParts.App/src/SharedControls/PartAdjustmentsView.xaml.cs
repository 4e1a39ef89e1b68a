// Written for the build: the part adjustments page, shown as a workspace tab.
using System;
using System.Windows.Controls;
using TORVOVO.ManageParts.App.ViewModels;
using TORVOVO.Presentation;

namespace TORVOVO.ManageParts.App.SharedControls
{
    public partial class PartAdjustmentsView : IWorkspaceContent
    {
        public PartAdjustmentsView()
        {
            InitializeComponent();
        }

        public PartAdjustmentsViewModel ViewModel
        {
            get { return (PartAdjustmentsViewModel)DataContext; }
            set { DataContext = value; }
        }

        string IWorkspaceContent.Name => ViewModel?.Title;

        public event EventHandler<ValueChangedEventArgs<string>> NameChanged;

        public event EventHandler Closed;

        public bool CanClose() => true;

        public bool TryClose()
        {
            ForceClose();
            return true;
        }

        public void ForceClose()
        {
            Closed?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>The rows stay as edited when the tab is shown again.</summary>
        public void Refresh()
        {
        }

        public void OnActivated()
        {
        }

        public void OnDeactivated()
        {
        }
    }
}
