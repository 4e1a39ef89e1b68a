// Written for the build: saving the part of the active editor tab (the app's "file" is a part in the
// custom parts database).
using TORVOVO.ManageParts.App.Services;
using System.Linq;
using TORVOVO.Core.Application;
using TORVOVO.ManageParts.App.SharedControls;
using TORVOVO.Presentation;
using TORVOVO.ShellAppCommunication.AddInView;

namespace TORVOVO.ManageParts.App
{
    public class ApplicationFileService
    {
        private readonly IApplicationMessageService _messageService;
        private LabelEditor _activeEditor;

        public ApplicationFileService(ManagePartsApp application, ApplicationSettings settings, IHostFileService hostFileService,
            IApplicationMessageService messageService, IAnalyticsService analyticsService)
        {
            _messageService = messageService;
        }

        public IWorkspaceService WorkspaceService { get; set; }

        /// <summary>Takes note of the editor tab that is selected.</summary>
        public void OnSelectedTabChanged()
        {
            _activeEditor = WorkspaceService?.SelectedItem?.Content as LabelEditor;
        }

        /// <summary>Checks the active part and saves it; a part with missing information is not saved.</summary>
        public bool SaveActiveFile()
        {
            OnSelectedTabChanged();
            if (_activeEditor == null)
            {
                return false;
            }

            var viewModel = _activeEditor.ViewModel;
            var errors = viewModel.Validate();
            if (errors.Any())
            {
                _messageService.ShowError(viewModel, string.Join(System.Environment.NewLine, errors));
                return false;
            }

            viewModel.Save();
            viewModel.MarkAsSaved();
            _activeEditor.Refresh();
            return true;
        }

        /// <summary>Saves the active part (a part is stored by its id; there is no other file to save it to).</summary>
        public bool SaveAs()
        {
            return SaveActiveFile();
        }
    }
}
