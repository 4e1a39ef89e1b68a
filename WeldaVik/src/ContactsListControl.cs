using System.Windows.Controls;
using TORVOVO.Presentation;

namespace TORVOVO.Shell
{
    /// <summary>The customer-service contacts of a ContactsListViewModelBase: one line per contact.</summary>
    public class ContactsListControl : ItemsControl
    {
        private ContactsListViewModelBase _viewModel;

        public ContactsListViewModelBase ViewModel
        {
            get { return _viewModel; }
            set
            {
                _viewModel = value;
                DataContext = value;
                ItemsSource = value?.ContactItems;
                DisplayMemberPath = nameof(ContactItem.ContactName);
            }
        }
    }
}
