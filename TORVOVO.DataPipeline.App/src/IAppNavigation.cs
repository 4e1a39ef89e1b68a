/*
 * Shows an error message from a title and details, and closes it again.
 */
namespace TORVOVO.DataPipeline.App;

public interface IAppNavigation
{
    void ShowErrorMessage(string title, string details);

    void CloseErrorMessage();
}
