// Written for the build: a workspace tab that edits one part (general information, measurements,
// zones, settings and printers) through the create page's view model; saving goes through the app's
// file service. Id is the edited part's id; a part editor holds no label file, so LabelDesign is null.
using System;
using System.Windows.Controls;
using TORVOVO.Common.Components;
using TORVOVO.ManageParts.App.SharedControls;
using TORVOVO.ManageParts.App.ViewModels;
using TORVOVO.Presentation;

namespace TORVOVO.ManageParts.App
{
    public class LabelEditor : ContentControl, IWorkspaceContent
    {
        private string _name;

        public LabelEditor(CreatePartViewModel viewModel)
        {
            ViewModel = viewModel;
            var view = new CreatePartView { ViewModel = viewModel };
            view.ShowEditor();
            Content = view;
            _name = viewModel.DataViewModel?.PartName;
        }

        public CreatePartViewModel ViewModel { get; }

        public Guid Id => ViewModel.DataViewModel?.Id ?? Guid.Empty;

        public LabelDesignFile LabelDesign { get; set; }

        string IWorkspaceContent.Name => string.IsNullOrEmpty(_name) ? App.Resources.LocalizedResources.CreatePart_NewPart : _name;

        public event EventHandler<ValueChangedEventArgs<string>> NameChanged;

        public event EventHandler Closed;

        /// <summary>An unsaved part is kept open until the user agrees to drop the changes.</summary>
        public bool CanClose()
        {
            if (!ViewModel.IsModified)
            {
                return true;
            }
            return ManagePartsApp.Current?.MessageService.ShowQuestion(ViewModel, App.Resources.LocalizedResources.ConfirmClosingFile) ?? false;
        }

        public bool TryClose()
        {
            if (!CanClose())
            {
                return false;
            }
            ForceClose();
            return true;
        }

        public void ForceClose()
        {
            Closed?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Shows the part's name on the tab once it has been saved under it.</summary>
        public void Refresh()
        {
            var name = ViewModel.DataViewModel?.PartName;
            if (name != _name)
            {
                var old = _name;
                _name = name;
                NameChanged?.Invoke(this, new ValueChangedEventArgs<string>(old, name));
            }
        }

        public void OnActivated()
        {
        }

        public void OnDeactivated()
        {
        }
    }
}
