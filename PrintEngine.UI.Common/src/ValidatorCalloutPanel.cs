using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using PrintEngine.UI.Common.Utils;

namespace PrintEngine.UI.Common
{
   public class ValidatorCalloutPanel : Panel
   {
      private static readonly DependencyProperty IsCalloutProperty =
          DependencyProperty.RegisterAttached("IsCallout", typeof(bool), typeof(ValidatorCalloutPanel),
              new PropertyMetadata(false));

      private static readonly DependencyProperty IsPlaceholderProperty =
          DependencyProperty.RegisterAttached("IsPlaceholder", typeof(bool), typeof(ValidatorCalloutPanel),
              new PropertyMetadata(false));

      private const double CalloutMargin = 5;

      private ValidatorCalloutControl _callout;
      private UIElement _placeholder;

      public static bool GetIsCallout(UIElement element)
      {
         return (bool)element.GetValue(IsCalloutProperty);
      }

      public static void SetIsCallout(UIElement element, bool value)
      {
         element.SetValue(IsCalloutProperty, value);
      }

      public static bool GetIsPlaceholder(UIElement element)
      {
         return (bool)element.GetValue(IsPlaceholderProperty);
      }

      public static void SetIsPlaceholder(UIElement element, bool value)
      {
         element.SetValue(IsPlaceholderProperty, value);
      }

      /// <summary>
      /// The search stops once both children are found, and the first match of each kind wins.
      /// </summary>
      private void SearchForRequiredChildElements()
      {
         this.FindChildren<UIElement>(() => _callout == null || _placeholder == null,
             delegate(UIElement e)
             {
                if (_callout == null && GetIsCallout(e))
                   _callout = (ValidatorCalloutControl)e;
                if (_placeholder == null && GetIsPlaceholder(e))
                   _placeholder = e;
             });

         // A panel missing either marked child throws, because layout needs both of them.
         if (_callout == null)
            throw new NotSupportedException("ValidatorCalloutPanel without child with ValidatorCalloutPanel.Callout set to true isn't supported.");
         if (_placeholder == null)
            throw new NotSupportedException("ValidatorCalloutPanel without child with ValidatorCalloutPanel.Placeholder set to true isn't supported.");
      }

      #region Layout

      /// <summary>
      /// Measures the required space to display the child control and the callout.
      /// Constrains the measured space within the available size (must not exceed the limits imposed by availableSize).
      /// </summary>
      /// <param name="availableSize">The available size that this object can give to child objects. Infinity can be specified as a value to indicate that the object will size to whatever content is available.</param>
      /// <returns>The size that this object determines it needs during layout, based on its calculations of child object allotted sizes.</returns>
      protected override Size MeasureOverride(Size availableSize)
      {
         if (_callout == null || _placeholder == null)
            SearchForRequiredChildElements();

         // This finds the target's offset inside its adorner layer, which is used below to limit
         // the width.
         var topLeftPageCoordinates = _callout.Target.TranslatePoint(new Point(0, 0),
             AdornerLayer.GetAdornerLayer(_callout.Target));

         var position = ValidatorCalloutDispatcher.GetCalloutPosition(this);

         _placeholder.Measure(availableSize);
         _callout.Measure(availableSize);

         var placeholderSize = _placeholder.DesiredSize;
         var calloutSize = _callout.DesiredSize;

         double desiredWidth, desiredHeight;
         if (position == ValidatorCalloutPosition.Above ||
             position == ValidatorCalloutPosition.Below)
         {
            // The gap is counted only along the axis where the callout and field sit next to each
            // other. For example, a placeholder of 100x20 and a callout of 80x30 placed Right give
            // 100+85 by max(20,30), which is 185x30.
            calloutSize.Height += CalloutMargin;
            desiredWidth = Math.Max(placeholderSize.Width, calloutSize.Width);
            desiredHeight = placeholderSize.Height + calloutSize.Height;
         }
         else
         {
            calloutSize.Width += CalloutMargin;
            desiredWidth = placeholderSize.Width + calloutSize.Width;
            desiredHeight = Math.Max(placeholderSize.Height, calloutSize.Height);
         }

         // The offset from the left of the adorner layer is subtracted from the available width.
         // For example, 800 available with the target at X=650 caps the width at 150.
         var maxWidth = Math.Abs(availableSize.Width - topLeftPageCoordinates.X); // substract distance between control and right page border
         var maxHeight = availableSize.Height;

         return new Size(Math.Min(maxWidth, desiredWidth),
                         Math.Min(maxHeight, desiredHeight));
      }

      /// <summary>
      /// Arranges the callout next to specified child control inside ValidatorCalloutPanel.
      /// </summary>
      /// <param name="finalSize">The final area within the parent that this object should use to arrange itself and its children.</param>
      protected override Size ArrangeOverride(Size finalSize)
      {
         if (_callout == null || _placeholder == null)
            SearchForRequiredChildElements();

         var position = ValidatorCalloutDispatcher.GetCalloutPosition(this);
         var placeholderSize = _placeholder.DesiredSize;
         var calloutSize = _callout.DesiredSize;

         // Both rects start at the origin, and the callout is then moved relative to the
         // placeholder.
         var placeholderRect = new Rect(placeholderSize);
         var calloutRect = new Rect(calloutSize);

         if (position == ValidatorCalloutPosition.Above)
         {
            // Above and Below align the callout's right edge with the field's right edge.
            calloutRect.X = placeholderRect.Width - calloutRect.Width;
            // A negative Y puts the callout outside the panel's bounds, above the field.
            calloutRect.Y -= calloutRect.Height + CalloutMargin;
         }
         else if (position == ValidatorCalloutPosition.Below)
         {
            calloutRect.X = placeholderRect.Width - calloutRect.Width;
            calloutRect.Y += placeholderRect.Height + CalloutMargin;
         }
         else if (position == ValidatorCalloutPosition.Left)
            calloutRect.X -= calloutSize.Width + CalloutMargin;
         else if (position == ValidatorCalloutPosition.Right)
            calloutRect.X += placeholderSize.Width + CalloutMargin;

         _placeholder.Arrange(placeholderRect);
         _callout.Arrange(calloutRect);

         // The returned size is finalSize, not the callout's size, so layout does not make room
         // for a bubble placed outside.
         return finalSize;
      }

      #endregion
   }
}
