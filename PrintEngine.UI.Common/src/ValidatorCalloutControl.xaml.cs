/*
 * A callout element that reports its own lifecycle and close actions to the element it points at.
 * When the control is loaded, unloaded, has its close button clicked or is clicked with the left
 * mouse button, it raises one of the dispatcher's bubbling routed events on Target, so a
 * ValidatorCalloutDispatcher above Target can react.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace PrintEngine.UI.Common
{
   public partial class ValidatorCalloutControl : UserControl
   {
      /// <summary>
      /// The element the callout belongs to; every event this control raises starts at this
      /// element, so its OriginalSource is Target rather than the callout.
      /// </summary>
      public static readonly DependencyProperty TargetProperty = DependencyProperty.Register("Target", typeof(UIElement), typeof(ValidatorCalloutControl));
      public static readonly DependencyProperty ErrorTextProperty = DependencyProperty.Register("ErrorText", typeof(string), typeof(ValidatorCalloutControl));

      public ValidatorCalloutControl()
      {
         InitializeComponent();
         // Loaded and Unloaded are what tell the dispatcher that the callout appeared or
         // disappeared.
         Loaded += OnLoaded;
         Unloaded += OnUnloaded;
      }

      public UIElement Target
      {
         get { return (UIElement)GetValue(TargetProperty); }
         set { SetValue(TargetProperty, value); }
      }

      public string ErrorText
      {
         get { return (string)GetValue(ErrorTextProperty); }
         set { SetValue(ErrorTextProperty, value); }
      }

      private void RaiseEventOnTarget(RoutedEvent routedEvent)
      {
         // With no Target set, lifecycle and close actions are silently dropped.
         if (Target != null)
         {
            var eventArgs = new RoutedEventArgs(routedEvent);
            Target.RaiseEvent(eventArgs);
         }
      }

      private void OnLoaded(object sender, RoutedEventArgs e)
      {
         RaiseEventOnTarget(ValidatorCalloutDispatcher.CalloutAppearedEvent);
      }

      private void OnUnloaded(object sender, RoutedEventArgs e)
      {
         RaiseEventOnTarget(ValidatorCalloutDispatcher.CalloutDisappearedEvent);
      }

      private void CloseButtonClick(object sender, RoutedEventArgs e)
      {
         RaiseEventOnTarget(ValidatorCalloutDispatcher.CalloutCloseRequestEvent);
      }

      /// <summary>
      /// Clicking anywhere on the callout asks for it to close, the same way the close button does.
      /// </summary>
      private void CalloutMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
      {
         RaiseEventOnTarget(ValidatorCalloutDispatcher.CalloutCloseRequestEvent);
      }
   }
}
