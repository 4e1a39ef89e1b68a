using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;

namespace TORVOVO.Presentation
{
    /// <summary>
    /// Interface for the workspace service, which manages the set of items within a workspace.
    /// The view should bind its ItemControl to the Items property of this service.
    /// </summary>
    public interface IWorkspaceService
    {
        /// <summary>
        /// Gets the workspace items.
        /// </summary>
        IEnumerable<WorkspaceItem> Items { get; }

        /// <summary>
        /// Gets or sets the selected item.
        /// </summary>
        WorkspaceItem SelectedItem { get; set; }

        /// <summary>
        /// Gets or sets whether to show the account controls such as the Help and About menus, sign in/out, etc.
        /// </summary>
        Visibility ShowAccountControls { get; set; }

        /// <summary>
        /// Gets or sets the name of the logged in user.
        /// </summary>
        string LoginName { get; set; }

        /// <summary>
        /// Gets or sets the login email address of the logged in user.
        /// </summary>
        string LoginEmail { get; set; }

        /// <summary>
        /// The companies that may be logged into.
        /// </summary>
        ObservableCollection<string> Companies { get; }

        /// <summary>
        /// The company the session is signed into; the value is expected to be one of the entries
        /// in Companies.
        /// </summary>
        string SelectedCompany { get; set; }

        /// <summary>
        /// Raised when the selected workspace item changes.
        /// </summary>
        event System.EventHandler SelectionChanged;

        /// <summary>
        /// Raised then the last item is removed from the view model.
        /// </summary>
        event System.EventHandler LastItemClosed;

        /// <summary>
        /// Raised when the logoff menu is selected.
        /// </summary>
        event System.EventHandler LogoffSelected;

        /// <summary>
        /// Raised when SelectedCompany changes, so listeners can reload data scoped to the previous
        /// company.
        /// </summary>
        event System.EventHandler SelectedCompanyChanged;

        /// <summary>
        /// Adds a content item to the workspace and selects it.
        /// </summary>
        /// <param name="content">The content to add.</param>
        WorkspaceItem Add(IWorkspaceContent content);

        /// <summary>
        /// Closes the workspace item.
        /// </summary>
        /// <param name="item">The workspace item.</param>
        void Close(WorkspaceItem item);
    }
}
