using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace TORVOVO.Presentation
{
	/// <summary>
	/// The workspace service of an app: keeps the open items, their selection and the signed-in
	/// account, and shows them in a WorkspaceView.
	/// </summary>
	public class WorkspaceViewModel : IWorkspaceService, INotifyPropertyChanged
	{
		private readonly ObservableCollection<WorkspaceItem> _items = new ObservableCollection<WorkspaceItem>();
		private WorkspaceItem _selectedItem;
		private Visibility _showAccountControls = Visibility.Visible;
		private string _loginName;
		private string _loginEmail;
		private string _selectedCompany;

		public WorkspaceViewModel(WorkspaceView view)
		{
			if (view == null) throw new ArgumentNullException(nameof(view));
			view.DataContext = this;
			var tabs = view.TabControl;
			if (tabs != null)
			{
				tabs.ItemsSource = _items;
				tabs.SetBinding(System.Windows.Controls.Primitives.Selector.SelectedItemProperty,
					new Binding(nameof(SelectedItem)) { Source = this, Mode = BindingMode.TwoWay });
			}
		}

		public IEnumerable<WorkspaceItem> Items => _items;

		public WorkspaceItem SelectedItem
		{
			get => _selectedItem;
			set
			{
				if (ReferenceEquals(_selectedItem, value)) return;
				_selectedItem?.OnDeactivated();
				_selectedItem = value;
				_selectedItem?.OnActivated();
				OnPropertyChanged(nameof(SelectedItem));
				SelectionChanged?.Invoke(this, EventArgs.Empty);
			}
		}

		public Visibility ShowAccountControls
		{
			get => _showAccountControls;
			set { _showAccountControls = value; OnPropertyChanged(nameof(ShowAccountControls)); }
		}

		public string LoginName
		{
			get => _loginName;
			set { _loginName = value; OnPropertyChanged(nameof(LoginName)); }
		}

		public string LoginEmail
		{
			get => _loginEmail;
			set { _loginEmail = value; OnPropertyChanged(nameof(LoginEmail)); }
		}

		public ObservableCollection<string> Companies { get; } = new ObservableCollection<string>();

		public string SelectedCompany
		{
			get => _selectedCompany;
			set
			{
				if (_selectedCompany == value) return;
				_selectedCompany = value;
				OnPropertyChanged(nameof(SelectedCompany));
				SelectedCompanyChanged?.Invoke(this, EventArgs.Empty);
			}
		}

		public event EventHandler SelectionChanged;
		public event EventHandler LastItemClosed;
		public event EventHandler LogoffSelected;
		public event EventHandler SelectedCompanyChanged;
		public event PropertyChangedEventHandler PropertyChanged;

		public WorkspaceItem Add(IWorkspaceContent content)
		{
			var item = new WorkspaceItem { Content = content };
			item.Closed += OnItemClosed;
			item.ItemClosedByUser += OnItemClosedByUser;
			_items.Add(item);
			SelectedItem = item;
			return item;
		}

		/// <summary>Closes the item unless its content refuses; a closed item leaves the workspace.</summary>
		public void Close(WorkspaceItem item)
		{
			if (item == null) return;
			item.TryClose();
		}

		private void OnItemClosedByUser(object sender, EventArgs e)
		{
			Close((WorkspaceItem)sender);
		}

		private void OnItemClosed(object sender, EventArgs e)
		{
			var item = (WorkspaceItem)sender;
			item.Closed -= OnItemClosed;
			item.ItemClosedByUser -= OnItemClosedByUser;
			var index = _items.IndexOf(item);
			if (index < 0) return;
			_items.RemoveAt(index);

			if (ReferenceEquals(_selectedItem, item))
				SelectedItem = _items.Count == 0 ? null : _items[Math.Min(index, _items.Count - 1)];

			if (_items.Count == 0)
				LastItemClosed?.Invoke(this, EventArgs.Empty);
		}

		private void OnPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
