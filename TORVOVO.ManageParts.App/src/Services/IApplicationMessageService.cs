// Written for the build: the messages and file prompts that this app's view models show (no file of
// the part holds the interface). The sender is the view model that asks.
namespace TORVOVO.ManageParts.App.Services
{
    public interface IApplicationMessageService
    {
        void ShowMessage(object sender, string message);

        void ShowError(object sender, string message);

        /// <summary>Yes gives true, No false, a dismissed box null.</summary>
        bool? ShowQuestion(object sender, string message);

        /// <summary>The files the user picked; empty when the prompt is cancelled.</summary>
        string[] OpenFileDialog(string filter, bool multiselect);
    }
}
