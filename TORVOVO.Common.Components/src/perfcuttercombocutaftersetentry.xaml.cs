/*
 * A user control that checks typed row counts against the cut-after-row limits of its bound
 * PrintOptions. Each text change runs the shared integer validation, which marks the text box's
 * binding invalid when the text fails.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace TORVOVO.Common.Components
{
	/// <summary>
	/// Interaction logic for PerfCutterComboCutAfterSetEntry.xaml
	/// </summary>
	public partial class PerfCutterComboCutAfterSetEntry : UserControl, INotifyPropertyChanged
	{
		public static readonly DependencyProperty PrintOptionsProperty =
			DependencyProperty.Register("PrintOptions", typeof(PrintEngine.Printing.PrintOptions), typeof(PerfCutterComboCutAfterSetEntry)); 

		public PerfCutterComboCutAfterSetEntry()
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
			// Without PrintOptions there are no limits, so validation is skipped and any earlier
			// error mark stays.
			if (PrintOptions != null)
			{
				// With limits 1 and 100, "0", "abc" and empty text are all marked invalid, while
				// "50" clears the mark.
				TextBoxValidationHelper.IsTextBoxIntegerValueValid(sender as TextBox, PrintOptions.PostPrintCutAfterRowValueMin, PrintOptions.PostPrintCutAfterRowValueMax);
			}
		}

		private void OnAfterRowTextBox_Errors(object sender, RoutedEventArgs e)
		{
			// Leaving Handled false lets the validation error event keep bubbling to parent
			// elements.
			e.Handled = false;
		}
	}
}
