/*
 * Code-behind for the file mapping controls that turns UI events into calls on the
 * EditMappingsViewModel held in DataContext. Selection, text, key and focus events run its
 * commands or refresh their can-execute state, while the radio and tab button handlers only move
 * focus or switch which grid is shown. Handlers that read files or change selections then refresh
 * SaveCommand so the save button follows the new state.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace TORVOVO.DataPipeline.App.DataMapping
{
	public partial class EditMappingsFileControls : UserControl
	{
		/// <summary>
		/// Null when DataContext holds anything other than an EditMappingsViewModel, so handlers
		/// check it before use.
		/// </summary>
		public EditMappingsViewModel ViewModel
		{ 
			get => DataContext as EditMappingsViewModel; 
			set => DataContext = value; 
		}

		public EditMappingsFileControls()
		{
			
			InitializeComponent();
		}

		private void Selector_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			EditMappingsViewModel viewModel = ViewModel;
			if (viewModel == null)
				return;


			ComboBox comboBox = sender as ComboBox;
			if (comboBox != null)
			{
				if (comboBox.SelectedItem == null)
					return;

				// The command receives a two-item collection: the selected item first, then the
				// combo box name.
				ObservableCollection<object> parameters = new ObservableCollection<object>();

				parameters.Add(comboBox.SelectedItem);
				// Add comboBox name to parameters for changes computing
				parameters.Add(comboBox.Name);

				viewModel.ControlVariablesCommand.Execute(parameters);
			}
			// Also reached for senders that are not a ComboBox, so any selector change refreshes
			// whether saving is allowed.
			viewModel.SaveCommand.RaiseCanExecuteChanged();

		}

		private void TextBoxBase_OnTextChanged(object sender, TextChangedEventArgs e)
		{
			EditMappingsViewModel viewModel = ViewModel;
			if (viewModel == null)
				return;

			TextBox textBox = sender as TextBox;
			if(textBox != null)
			{
				// Text boxes are told apart by automation id rather than by Name; ids other than
				// the two below do nothing.
				var textBoxName = AutomationProperties.GetAutomationId(textBox);
				switch (textBoxName)
				{
					case "SampleFileTextbox":
						viewModel.ReadSampleFileCommand.RaiseCanExecuteChanged();
						break;
					case "TemplateTextbox":
						viewModel.ReadTemplateFileCommand.RaiseCanExecuteChanged();
						break;
				}
			}
		}
		private void SampleFileTextBox_KeyDown(object sender, KeyEventArgs e)
		{
			// Return reads the file at once and is marked handled so later handlers do not process
			// the key again.
			if (e.Key == Key.Return)
			{
				ExecuteReadFile(ViewModel?.ReadSampleFileCommand, ViewModel?.SampleFileFullPath);
				e.Handled = true;
			}
		}

		/// <summary>
		/// Leaving the box also reads the file, so a path typed without pressing Return is still
		/// loaded.
		/// </summary>
		private void SampleFileTextBox_LostFocus(object sender, RoutedEventArgs e)
		{
			ExecuteReadFile(ViewModel?.ReadSampleFileCommand, ViewModel?.SampleFileFullPath);
		}

		private void TemplateFileTextBox_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return)
			{
				ExecuteReadFile(ViewModel?.ReadTemplateFileCommand, ViewModel?.TemplateFilePath);
				e.Handled = true;
			}
		}

		private void TemplateFileTextBox_LostFocus(object sender, RoutedEventArgs e)
		{
			ExecuteReadFile(ViewModel?.ReadTemplateFileCommand, ViewModel?.TemplateFilePath);
		}
		private void ExecuteReadFile(ICommand command, string filePath)
		{
			var viewModel = ViewModel;
			// When ViewModel is null the path passed in is null too, so this early return also
			// keeps the null command and view model from being used.
			if (string.IsNullOrEmpty(filePath))
				return;

			// Execute runs only when CanExecute allows it, and only then is SaveCommand refreshed.
			if (command.CanExecute(null))
			{
				command.Execute(null);
				viewModel.SaveCommand.RaiseCanExecuteChanged();
			}
		}

		private void DelimiterOtherRadioButton_OnChecked(object sender, RoutedEventArgs e)
		{
			// Focus and selection are queued at Input priority instead of applied at once, so they
			// take effect after the checked handler has returned.
			Dispatcher.InvokeAsync(
                () =>
                {
                    CustomDelimiterTextBox.Focus();
                    CustomDelimiterTextBox.SelectAll();
                },
                DispatcherPriority.Input
            );
		}

		private void EncapsulatorOtherRadioButton_OnChecked(object sender, RoutedEventArgs e)
		{
			Dispatcher.InvokeAsync(
                () =>
                {
                    CustomEncapsulatorTextBox.Focus();
                    CustomEncapsulatorTextBox.SelectAll();
                },
                DispatcherPriority.Input
            );
		}

		private void TabButton_Click(object sender, RoutedEventArgs e)
		{
			Button tabButton = sender as Button;
			if (tabButton != null)
			{
				string btnName = tabButton.Name;
				// Only sampleFileBtn and editFileBtn are recognised; each shows its own grid and
				// marker rectangle and hides the other pair, and the edit tab switches only while
				// its button is enabled.
				if (btnName == "sampleFileBtn")
				{
					sampleFileGrid.Visibility = Visibility.Visible;
					sampleFileBtnRec.Visibility = Visibility.Visible;

					editFileGrid.Visibility = Visibility.Hidden;
					editFileBtnRec.Visibility = Visibility.Hidden;
				}

				else if (btnName == "editFileBtn" && tabButton.IsEnabled)
				{
					sampleFileGrid.Visibility = Visibility.Hidden;
					sampleFileBtnRec.Visibility = Visibility.Hidden;

					editFileGrid.Visibility = Visibility.Visible;
					editFileBtnRec.Visibility = Visibility.Visible;
				}
			}
		}
		private void TemplateOverrideListSelection_Changed(object sender, SelectionChangedEventArgs e)
		{
			TemplateOverrideViewModel selectedItem = (TemplateOverrideViewModel)TemplateOverrideFileList.SelectedItem;
			// An empty selection is ignored, so the view model keeps its previously selected
			// override.
			if (selectedItem == null)
				return;
			ViewModel.SelectedTemplateOverrideModel = selectedItem;
		}
	}
}
