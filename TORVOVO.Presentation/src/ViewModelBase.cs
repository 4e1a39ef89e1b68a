using System;
using System.ComponentModel;

namespace TORVOVO.Presentation
{
	/// <summary>
	/// Base of the view models: property change notification, and messages to the other view
	/// models of the application (its colleagues) through NotifyColleagues.
	/// </summary>
	public abstract class ViewModelBase : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>Raised for every message a view model sends to its colleagues.</summary>
		public static event EventHandler<ColleagueMessageEventArgs> ColleaguesNotified;

		protected virtual void OnPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		protected void NotifyColleagues(string message, object parameter = null)
		{
			ColleaguesNotified?.Invoke(this, new ColleagueMessageEventArgs(message, parameter));
		}
	}

	public class ColleagueMessageEventArgs : EventArgs
	{
		public ColleagueMessageEventArgs(string message, object parameter)
		{
			Message = message;
			Parameter = parameter;
		}

		public string Message { get; }

		public object Parameter { get; }
	}
}
