using System;
using System.Globalization;
using System.Windows.Input;
using Prism.Commands;
using Prism.Events;

namespace TORVOVO.Licensing.Presentation
{
    /// <summary>
    /// A dialog's view model: the window sets CloseAction, and the view model calls it to close the
    /// window. Escape in a modal window runs BackCommand; every close of the window calls CloseNotify.
    /// </summary>
    public interface IDialogActions
    {
        EventHandler CloseAction { get; set; }

        ICommand BackCommand { get; }

        /// <summary>Tells the view model that its window has closed (raises its Closed event).</summary>
        void CloseNotify();
    }

    /// <summary>The messages the licensing view models send to their colleagues.</summary>
    public static class ApplicationMessages
    {
        /// <summary>The user finished a licence dialog (activated, evaluated or dismissed it).</summary>
        public const string LicenseChecked = "LicenseChecked";
    }

    /// <summary>Where the licensing view models find the application's shared event aggregator.</summary>
    public static class ObjectLocator
    {
        public static IEventAggregator Events { get; set; } = new EventAggregator();

        /// <summary>Publishes an event object to the subscribers of PubSubEvent&lt;TEvent&gt;.</summary>
        public static void Publish<TEvent>(this IEventAggregator events, TEvent payload)
        {
            events.GetEvent<PubSubEvent<TEvent>>().Publish(payload);
        }
    }

    /// <summary>A command that ends the dialog flow it is run from (e.g. leaving to purchase).</summary>
    public class TerminationDelegateCommand : DelegateCommand
    {
        public TerminationDelegateCommand(Action executeMethod) : base(executeMethod)
        {
        }
    }

    /// <summary>Looks up the localized text of the licensing strings.</summary>
    public static class Textify
    {
        /// <summary>
        /// The text of a resource key for the current UI culture; text that is not a key (already
        /// localized, or a literal) is returned as it is.
        /// </summary>
        public static string GetLocalized(string textOrKey)
        {
            if (string.IsNullOrEmpty(textOrKey)) return textOrKey;
            return Properties.Resources.ResourceManager.GetString(textOrKey, CultureInfo.CurrentUICulture) ?? textOrKey;
        }
    }
}
