/*
 * Base control that defines the unit setting as an attached, inherited RulerUnit property
 * defaulting to Inch, plus default decimal place counts per unit.
 */
using System.Windows;
using System.Windows.Controls;
using PrintEngine.LabelEditor;

namespace TORVOVO.Common.Components
{
   public abstract class UnitsDependentControl : Control
   {
      /// <summary>
      /// Inherits lets a value set on a container apply to all descendants that read the property,
      /// including labels registered through AddOwner.
      /// </summary>
      public static readonly DependencyProperty UnitOfMeasureProperty =
         DependencyProperty.RegisterAttached(
            "UnitOfMeasure",
            typeof(RulerUnit),
            typeof(UnitsDependentControl),
            new FrameworkPropertyMetadata
            {
               Inherits = true,
               DefaultValue = RulerUnit.Inch
            });

      public const int DefaultMillimetersDecimalPlaces = 2;
      public const int DefaultInchDecimalPlaces = 3;
      /// <summary>
      /// The general default equals the millimetre count, 2.
      /// </summary>
      public const int DefaultDecimalPlaces = DefaultMillimetersDecimalPlaces;

      public RulerUnit UnitOfMeasure
      {
         get { return (RulerUnit)GetValue(UnitOfMeasureProperty); }
         set { SetValue(UnitOfMeasureProperty, value); }
      }

      /// <summary>
      /// The static Set and Get pair enables attached-property syntax in XAML on any UIElement.
      /// </summary>
      public static void SetUnitOfMeasure(UIElement element, RulerUnit value)
      {
         element.SetValue(UnitOfMeasureProperty, value);
      }

      public static RulerUnit GetUnitOfMeasure(UIElement element)
      {
         return (RulerUnit)element.GetValue(UnitOfMeasureProperty);
      }
   }
}
