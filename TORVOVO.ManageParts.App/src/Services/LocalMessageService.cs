// Written for the build: IApplicationMessageService through the presentation library's MessageService
// (owned by the shell's main window, titled with the app's title).
using Microsoft.Win32;
using TORVOVO.Presentation;

namespace TORVOVO.ManageParts.App.Services
{
    public class LocalMessageService : IApplicationMessageService
    {
        private readonly MessageService _messageService;

        public LocalMessageService(MessageService messageService)
        {
            _messageService = messageService;
        }

        public void ShowMessage(object sender, string message)
        {
            _messageService.ShowMessage(null, message);
        }

        public void ShowError(object sender, string message)
        {
            _messageService.ShowError(null, message);
        }

        public bool? ShowQuestion(object sender, string message)
        {
            return _messageService.ShowQuestion(null, message);
        }

        public string[] OpenFileDialog(string filter, bool multiselect)
        {
            var dialog = new OpenFileDialog { Filter = filter, Multiselect = multiselect };
            return dialog.ShowDialog() == true ? dialog.FileNames : new string[0];
        }
    }
}
