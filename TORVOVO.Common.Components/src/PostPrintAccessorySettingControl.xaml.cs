/*
 * A user control that exposes a PrintOptions dependency property for its XAML to bind against, and
 * does no work beyond loading its markup.
 */
using System.Windows;
using System.Windows.Controls;
using PrintEngine.Printing;

namespace TORVOVO.Common.Components
{
	/// <summary>
	/// Interaction logic for PostPrintAccessorySettingControl.xaml
	/// </summary>
	public partial class PostPrintAccessorySettingControl : UserControl
	{
		/// <summary>
		/// Registered without metadata, so the value starts as null and a change runs no callback
		/// in this class.
		/// </summary>
		public static readonly DependencyProperty PrintOptionsProperty =
			DependencyProperty.Register("PrintOptions", typeof(PrintEngine.Printing.PrintOptions), typeof(PostPrintAccessorySettingControl));    

		public PostPrintAccessorySettingControl()
		{
			this.InitializeComponent();
		}

		public PrintEngine.Printing.PrintOptions PrintOptions
		{
			get { return (PrintEngine.Printing.PrintOptions)this.GetValue(PrintOptionsProperty); }
			set { this.SetValue(PrintOptionsProperty, value); }
		}

	}
}
