/*
 * A user control whose code only exposes PrintOptions as a dependency property for its XAML
 * bindings, and which has no event handlers of its own.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace TORVOVO.Common.Components
{
	/// <summary>
	/// Interaction logic for PerfCutterEndOfJobModeSelection.xaml
	/// </summary>
	public partial class PerfCutterEndOfJobModeSelection : UserControl, INotifyPropertyChanged
	{
		/// <summary>
		/// No metadata is given, so the default is null and no change callback runs.
		/// </summary>
		public static readonly DependencyProperty PrintOptionsProperty =
			DependencyProperty.Register("PrintOptions", typeof(PrintEngine.Printing.PrintOptions), typeof(PerfCutterEndOfJobModeSelection));
	
		public PerfCutterEndOfJobModeSelection()
		{
			this.InitializeComponent();
		}

		public event PropertyChangedEventHandler PropertyChanged;

		public PrintEngine.Printing.PrintOptions PrintOptions
		{
			get { return (PrintEngine.Printing.PrintOptions)this.GetValue(PrintOptionsProperty); }
			set { this.SetValue(PrintOptionsProperty, value); }
		}

	}
}
