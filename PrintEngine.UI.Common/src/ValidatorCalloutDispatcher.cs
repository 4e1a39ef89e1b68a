/*
 * A content container that decides which validation callout is shown inside its content. On Loaded
 * it walks the tree under Content and registers each element whose IsAttached is true; an element
 * whose IsAttached changes later registers or unregisters with a dispatcher found through
 * FindParentOfType. Registering also copies this dispatcher's validation error template onto the
 * element. Focus changes and callout appeared or disappeared events from a registered element lead
 * to a recount that sets IsCalloutVisible to true on a single erroneous source, while a close
 * request sets it to false on the source that raised it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using PrintEngine.UI.Common.Utils;

namespace PrintEngine.UI.Common
{
   // ReSharper disable ClassNeverInstantiated.Global
   public class ValidatorCalloutDispatcher : ContentControl
   // ReSharper restore ClassNeverInstantiated.Global
   {
      #region DependencyProperties

      /// <summary>
      /// Inherits flag: a value set on an element is also seen by its descendants.
      /// </summary>
      private static readonly DependencyProperty AttachedDispatcherProperty =
          DependencyProperty.RegisterAttached("AttachedDispatcher", typeof(ValidatorCalloutDispatcher), typeof(ValidatorCalloutDispatcher),
              new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits));

      /// <summary>
      /// Changing this flag is what registers or unregisters an element after the dispatcher has
      /// loaded.
      /// </summary>
      private static readonly DependencyProperty IsAttachedProperty =
          DependencyProperty.RegisterAttached("IsAttached", typeof(bool), typeof(ValidatorCalloutDispatcher),
              new PropertyMetadata(false, OnIsAttachedPropertyChanged));

      /// <summary>
      /// Defaults to int.MaxValue, so sources without an explicit order sort after all ordered
      /// ones.
      /// </summary>
      private static readonly DependencyProperty OrderProperty =
          DependencyProperty.RegisterAttached("Order", typeof(int), typeof(ValidatorCalloutDispatcher),
              new PropertyMetadata(int.MaxValue, null));

      /// <summary>
      /// Defaults to true, so a source counts as showing its callout until something sets this to
      /// false.
      /// </summary>
      private static readonly DependencyProperty IsCalloutVisibleProperty =
          DependencyProperty.RegisterAttached("IsCalloutVisible", typeof(bool), typeof(ValidatorCalloutDispatcher),
              new PropertyMetadata(true, null));

      /// <summary>
      /// Inherited, so elements below the one it is set on read the same position; the default is
      /// Right.
      /// </summary>
      private static readonly DependencyProperty CalloutPositionProperty =
          DependencyProperty.RegisterAttached("CalloutPosition", typeof(ValidatorCalloutPosition), typeof(ValidatorCalloutDispatcher),
              new FrameworkPropertyMetadata(ValidatorCalloutPosition.Right, FrameworkPropertyMetadataOptions.AffectsArrange | FrameworkPropertyMetadataOptions.Inherits));

      #endregion

      #region Events

      public static readonly RoutedEvent CalloutCloseRequestEvent = EventManager.RegisterRoutedEvent("CalloutCloseRequest", RoutingStrategy.Bubble,
          typeof(RoutedEventHandler), typeof(ValidatorCalloutDispatcher));

      public static readonly RoutedEvent CalloutAppearedEvent = EventManager.RegisterRoutedEvent("CalloutAppeared", RoutingStrategy.Bubble,
          typeof(RoutedEventHandler), typeof(ValidatorCalloutDispatcher));

      public static readonly RoutedEvent CalloutDisappearedEvent = EventManager.RegisterRoutedEvent("CalloutDisappeared", RoutingStrategy.Bubble,
          typeof(RoutedEventHandler), typeof(ValidatorCalloutDispatcher));

      #endregion

      #region Public Methods

      public static ValidatorCalloutDispatcher GetAttachedDispatcher(UIElement element)
      {
         return (ValidatorCalloutDispatcher)element.GetValue(AttachedDispatcherProperty);
      }

      public static void SetAttachedDispatcher(UIElement element, ValidatorCalloutDispatcher value)
      {
         element.SetValue(AttachedDispatcherProperty, value);
      }

      public static bool GetIsAttached(UIElement element)
      {
         return (bool)element.GetValue(IsAttachedProperty);
      }

      public static void SetIsAttached(UIElement element, bool value)
      {
         element.SetValue(IsAttachedProperty, value);
      }

      public static int GetOrder(UIElement element)
      {
         return (int)element.GetValue(OrderProperty);
      }

      public static void SetOrder(UIElement element, int value)
      {
         element.SetValue(OrderProperty, value);
      }

      public static bool GetIsCalloutVisible(UIElement element)
      {
         return (bool)element.GetValue(IsCalloutVisibleProperty);
      }

      public static void SetIsCalloutVisible(UIElement element, bool value)
      {
         element.SetValue(IsCalloutVisibleProperty, value);
      }

      public static ValidatorCalloutPosition GetCalloutPosition(UIElement element)
      {
         return (ValidatorCalloutPosition)element.GetValue(CalloutPositionProperty);
      }

      public static void SetCalloutPosition(UIElement element, ValidatorCalloutPosition value)
      {
         element.SetValue(CalloutPositionProperty, value);
      }

      #endregion

      #region Fields

      private readonly List<UIElement> _calloutSources = new List<UIElement>();

      /// <summary>
      /// Being true and readonly, ShowCallout never sets any source's IsCalloutVisible to false.
      /// </summary>
      private readonly bool _showCalloutsForAllInvalidTargets = true;

      #endregion

      #region Constructors

      public ValidatorCalloutDispatcher()
      {
         Loaded += OnLoaded;
         // The true argument makes these handlers run even when an inner element already marked
         // the event handled.
         AddHandler(GotFocusEvent, new RoutedEventHandler(OnCalloutNeedsInvalidation), true);
         AddHandler(LostFocusEvent, new RoutedEventHandler(OnCalloutNeedsInvalidation), true);
         AddHandler(CalloutCloseRequestEvent, new RoutedEventHandler(OnCalloutCloseRequest), true);
         AddHandler(CalloutAppearedEvent, new RoutedEventHandler(OnCalloutNeedsInvalidation), true);
         AddHandler(CalloutDisappearedEvent, new RoutedEventHandler(OnCalloutNeedsInvalidation), true);
      }

      #endregion

      #region Private Methods

      private void OnLoaded(object sender, RoutedEventArgs e)
      {
         // Content that is not a DependencyObject, such as a plain string, is not scanned.
         if (Content is DependencyObject)
            SearchForAndRegisterChildCalloutSources((DependencyObject)Content);
      }

      private static void OnIsAttachedPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
      {
         if (!(obj is UIElement))
            return;
         var element = (UIElement)obj;
         // When no dispatcher is found, the change is ignored here; the Loaded scan can still
         // register the element later if it is under Content.
         var dispatcher = obj.FindParentOfType<ValidatorCalloutDispatcher>();
         if (dispatcher == null)
            return;

         var isAttached = (bool)e.NewValue;
         if (isAttached)
            dispatcher.RegisterCalloutSource(element);
         else dispatcher.UnregisterCalloutSource(element);
      }

      private void SearchForAndRegisterChildCalloutSources(DependencyObject root)
      {
         VisualUtils.TraverseTreeOfChildren<UIElement>(root,
             e =>
             {
                if (GetIsAttached(e))
                   RegisterCalloutSource(e);
             });
      }

      private void RegisterCalloutSource(UIElement calloutSource)
      {
         // The check keeps each element in the list once, even when both the Loaded scan and the
         // property callback reach it.
         if (!_calloutSources.Contains(calloutSource))
         {
            _calloutSources.Add(calloutSource);
            // Gives the source the error template set on this dispatcher, so its validation errors
            // render through that template.
            Validation.SetErrorTemplate(calloutSource, Validation.GetErrorTemplate(this));
         }
      }

      private void UnregisterCalloutSource(UIElement calloutSource)
      {
         // Removing an element that was never registered does nothing; the copied error template
         // stays on the element.
         _calloutSources.Remove(calloutSource);
      }

      private bool IsCalloutSource(object element)
      {
         // Only registered UIElements count, so events from any other element are ignored.
         return element is UIElement && _calloutSources.Contains((UIElement)element);
      }

      /// <summary>
      /// Shows callout for specified source element if possible.
      /// </summary>
      /// <param name="calloutSource">The source element which should receive the callout or Null to hide all callouts.</param>
      private void ShowCallout(UIElement calloutSource)
      {
         bool calloutShown = false;
         // OrderBy is stable, so sources with equal Order keep their registration order.
         foreach (var source in _calloutSources.OrderBy(s => GetOrder(s)))
         {
            // Only the first match is shown. Example: B (Order 1, error) and A (Order 2, error)
            // with a null argument: B is set visible, and A is left unchanged.
            if (!calloutShown &&
                (calloutSource == source || calloutSource == null) &&
                Validation.GetHasError(source))
            {
               SetIsCalloutVisible(source, true);
               calloutShown = true;
            }
            else if (!_showCalloutsForAllInvalidTargets)
               SetIsCalloutVisible(source, false);
         }
      }

      /// <summary>
      /// Shows callout for a focused element with validation error.
      /// If there are more focused elements with validation error only one callout will be shown.
      /// </summary>
      private void InvalidateCallouts()
      {
         // A focused source without an error falls through to the null case, which shows the first
         // erroneous source in Order.
         var focusedElement = _calloutSources.FirstOrDefault(c => c.IsFocused);
         if (focusedElement != null && Validation.GetHasError(focusedElement))
         {
            ShowCallout(focusedElement);
         }
         else ShowCallout(null);
      }

      private void OnCalloutNeedsInvalidation(object sender, RoutedEventArgs e)
      {
         // Focus events bubble up from every descendant, so anything that is not a registered
         // source is ignored.
         if (!IsCalloutSource(e.OriginalSource))
            return;
         InvalidateCallouts();
      }

      private void OnCalloutCloseRequest(object sender, RoutedEventArgs e)
      {
         if (!IsCalloutSource(e.OriginalSource))
            return;
         // Only this source is hidden; a later recount can set it visible again if it is picked.
         SetIsCalloutVisible((UIElement)e.OriginalSource, false);
      }

      #endregion
   }
}
