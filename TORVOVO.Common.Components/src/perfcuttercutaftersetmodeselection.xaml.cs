/*
 * A user control that validates row-count text against the cut-after-row limits of its bound
 * PrintOptions. Each text change clears the old error mark and sets a new one when the value is
 * out of range or not an integer.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace TORVOVO.Common.Components
{
	/// <summary>
	/// Interaction logic for PerfCutterCutAfterSetModeSelection.xaml
	/// </summary>
	public partial class PerfCutterAfterSetModeSelection : UserControl, INotifyPropertyChanged
	{
		public static readonly DependencyProperty PrintOptionsProperty =
			DependencyProperty.Register("PrintOptions", typeof(PrintEngine.Printing.PrintOptions), typeof(PerfCutterAfterSetModeSelection));
		

		public PerfCutterAfterSetModeSelection()
		{
			this.InitializeComponent();
		}

		public event PropertyChangedEventHandler PropertyChanged;

		public PrintEngine.Printing.PrintOptions PrintOptions
		{
			get { return (PrintEngine.Printing.PrintOptions)this.GetValue(PrintOptionsProperty); }
			set { this.SetValue(PrintOptionsProperty, value); }
		}

		private void OnAfterRowTextChanged(object sender, EventArgs args)
		{
			if(PrintOptions != null)
			{
				// With limits 1 to 100, "101" fails the range check and "12a" fails to parse, and
				// both mark the binding invalid.
				TextBoxValidationHelper.IsTextBoxIntegerValueValid(sender as TextBox, PrintOptions.PostPrintCutAfterRowValueMin, PrintOptions.PostPrintCutAfterRowValueMax);
			}
		}

		private void OnAfterRowTextBox_Errors(object sender, RoutedEventArgs e)
		{
			// Not handling the error event lets ancestor elements see it too.
			e.Handled = false;
		}
	}
}
