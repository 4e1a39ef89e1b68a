// Written for the build: the handler of ManageFilesControl.OpenSelectedFilesEvent, which the constructor
// of MWManageFilesApp registers (the rest of the class is in MWManageFilesApp.cs).
using System.IO;
using System.Linq;
using System.Windows;
using TORVOVO.Common.Components;
using TORVOVO.Core.Application;
using TORVOVO.Core;
using TORVOVO.ShellAppCommunication.AddInView;

namespace TORVOVO.ManageFiles.App
{
    public partial class MWManageFilesApp
    {
        /// <summary>
        /// Opens each file in the application that saved it (template files in the print partner
        /// when it is there, lite files in the pro app when only that is installed; cloud labels
        /// are fetched and locked first), then shows the application that opened the last one.
        /// </summary>
        private void OnOpenSelectedFiles(object sender, RoutedEventArgs e)
        {
            e.Handled = true;

            if (e is not OpenSelectedFilesEventArgs args || args.FilesToOpen == null)
                return;

            var availableApps = _applicationManagementService.GetApplicationsProperties();
            var uniqueApplicationList = args.FilesToOpen.Select(f => f.FileMetadata.Application).Distinct().ToList();
            var replaceLiteWithPro = ShouldReplaceCustomLiteAppNameWithCustomPro(uniqueApplicationList, availableApps);

            string openedInApplication = null;
            foreach (var file in args.FilesToOpen)
            {
                var metadata = file.FileMetadata;
                var applicationName = Path.GetExtension(metadata.FilePath) == TEMPLATE_APP_EXTENSION
                    ? GetApplicationNameToOpenTemplateFiles(metadata.Application, true)
                    : GetApplicationName(metadata.Application);
                if (replaceLiteWithPro && applicationName == ApplicationConstants.CUSTOM_LITE_APP_NAME)
                    applicationName = ApplicationConstants.CUSTOM_PRO_APP_NAME;

                var fileService = ManageFilesApp.Current.Host.GetApplicationService(applicationName, nameof(IApplicationFileService)) as IApplicationFileService;
                bool opened = false;
                if (fileService != null)
                {
                    if (metadata is CloudFileMetadata cloudMetadata)
                    {
                        cloudMetadata.PopulateLabel(cloudMetadata.LabelId);
                        opened = cloudMetadata.LabelStream != null && fileService.OpenFile(cloudMetadata.LabelStream);
                    }
                    else
                    {
                        opened = fileService.OpenFile(metadata.FilePath);
                    }
                }

                if (opened)
                    openedInApplication = applicationName;
                else
                    _messageService.ShowError(string.Format(Properties.Resources.CannotOpenFile, metadata.FileName));
            }

            if (openedInApplication != null)
                _applicationManagementService.NavigateToApplication(openedInApplication);
        }
    }
}
