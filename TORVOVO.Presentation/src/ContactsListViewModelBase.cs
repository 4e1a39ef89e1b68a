using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace TORVOVO.Presentation
{
	/// <summary>One row of a support contact list: a country or area with its phone numbers and e-mail.</summary>
	public class ContactItem
	{
		public string GroupName { get; set; }

		public string ContactName { get; set; }

		public List<string> ContactNumbers { get; set; }

		public string ContactEmail { get; set; }
	}

	/// <summary>A view model holding a list of support contacts, grouped by GroupName in the view.</summary>
	public abstract class ContactsListViewModelBase : ViewModelBase
	{
		private ObservableCollection<ContactItem> _contactItems;

		public ObservableCollection<ContactItem> ContactItems
		{
			get => _contactItems;
			set
			{
				_contactItems = value;
				OnPropertyChanged(nameof(ContactItems));
			}
		}
	}
}
