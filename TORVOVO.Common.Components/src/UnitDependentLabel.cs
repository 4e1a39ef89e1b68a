/*
 * Two Label subclasses that display the unit name for the current RulerUnit, the short form in
 * UnitIdentificationText and the long plural form in UnitIdentificationTextPlural. Each adds
 * itself as owner of the inherited UnitOfMeasure property from UnitsDependentControl and coerces
 * its Content so that whatever is assigned is replaced by the resource string for the unit.
 * Coercion reruns when the unit changes and on every render, so a change of resource culture
 * appears at the next render.
 */
using PrintEngine.LabelEditor;
using System.Windows;
using System.Windows.Controls;
using Label = System.Windows.Controls.Label;
using System.Windows.Data;
using System.Windows.Media;

namespace TORVOVO.Common.Components
{
   public class UnitIdentificationText : Label
   {
      /// <summary>
      /// AddOwner reuses the attached, inheriting property, so a unit set on an ancestor reaches
      /// this label; the added callback refreshes Content when the value changes.
      /// </summary>
      public static readonly DependencyProperty 
         UnitOfMeasureProperty = 
         UnitsDependentControl.UnitOfMeasureProperty.AddOwner(typeof (UnitIdentificationText), 
         new FrameworkPropertyMetadata(UnitPropertyChangedCallback));

      /// <summary>
      /// Content metadata is overridden for this type only; Label's own property-changed callback
      /// is kept so normal content handling still runs, while the coerce callback is added.
      /// </summary>
      static UnitIdentificationText()
      {
         /// Save reference to the default
         PropertyMetadata defaultContentMetadata = 
            ContentProperty.GetMetadata(typeof(Label));

         /// Combine static and dynamic metadata, this will allow usage of the UnitOfMeasure property
         ContentProperty.OverrideMetadata(
            typeof(UnitIdentificationText),
            new FrameworkPropertyMetadata(
               string.Empty,
               FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.Journal,
               defaultContentMetadata.PropertyChangedCallback,
               ContentCoerceValueCallback,
               isAnimationProhibited: true,
               defaultUpdateSourceTrigger: UpdateSourceTrigger.PropertyChanged));
      }

      /// <summary>
      /// Ignores the incoming value: Millimeter gives the millimetre short form, and every other
      /// unit, Inch included, falls back to the inch short form.
      /// </summary>
      private static object ContentCoerceValueCallback(DependencyObject d, object value)
      {
         if (((UnitIdentificationText)d).UnitOfMeasure.Equals(RulerUnit.Millimeter))
         {
            return TORVOVO.Common.Components.Properties.Resources.UnitsIndicationLabel_MillimetersShortForm;
         }
         return TORVOVO.Common.Components.Properties.Resources.UnitsIndicationLabel_InchesShortForm;
      }

      public RulerUnit UnitOfMeasure
      {
         get { return (RulerUnit)GetValue(UnitOfMeasureProperty); }
         set { SetValue(UnitOfMeasureProperty, value); }
      }

      private static void UnitPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
      {
         /// force multilingual text to be updated
         ((UnitIdentificationText)d).CoerceValue(ContentProperty);
      }

      /// <summary>
      /// Re-coercing reads the resource string again on each render; when the text is unchanged,
      /// Content keeps its value.
      /// </summary>
      protected override void OnRender(DrawingContext drawingContext)
      {
         base.OnRender(drawingContext);
         /// force multi-lingual text to be updated when language resource changes (the language is changed)
         CoerceValue(ContentProperty);
      }
   }

   /// <summary>
   /// Same pattern as UnitIdentificationText, but Content is coerced to the plural long form of the
   /// unit name.
   /// </summary>
   public class UnitIdentificationTextPlural : Label
   {
      private const string InchesIndicator = "inches";
      private const string MillimetersIndicator = "millimeters";

      public static readonly DependencyProperty
         UnitOfMeasureProperty =
         UnitsDependentControl.UnitOfMeasureProperty.AddOwner(typeof(UnitIdentificationTextPlural),
         new FrameworkPropertyMetadata(UnitPropertyChangedCallback));

      static UnitIdentificationTextPlural()
      {
         /// Save reference to the default
         PropertyMetadata defaultContentMetadata =
            ContentProperty.GetMetadata(typeof(Label));

         /// Combine static and dynamic metadata, this will allow usage of the UnitOfMeasure property
         ContentProperty.OverrideMetadata(
            typeof(UnitIdentificationTextPlural),
            new FrameworkPropertyMetadata(
               string.Empty,
               FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.Journal,
               defaultContentMetadata.PropertyChangedCallback,
               ContentCoerceValueCallback,
               isAnimationProhibited: true,
               defaultUpdateSourceTrigger: UpdateSourceTrigger.PropertyChanged));
      }

      /// <summary>
      /// Millimeter maps to the plural millimetre text; any other unit maps to the plural inch
      /// text.
      /// </summary>
      private static object ContentCoerceValueCallback(DependencyObject d, object value)
      {
         if (((UnitIdentificationTextPlural)d).UnitOfMeasure.Equals(RulerUnit.Millimeter))
         {
            return TORVOVO.Common.Components.Properties.Resources.UnitsIndicationTextBlock_MillimetersLongFormPlural;
         }
         return TORVOVO.Common.Components.Properties.Resources.UnitsIndicationTextBlock_InchesLongFormPlural;
      }

      public RulerUnit UnitOfMeasure
      {
         get { return (RulerUnit)GetValue(UnitOfMeasureProperty); }
         set { SetValue(UnitOfMeasureProperty, value); }
      }

      private static void UnitPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
      {
         /// force multilingual text to be updated
         ((UnitIdentificationTextPlural)d).CoerceValue(ContentProperty);
      }

      /// <summary>
      /// As in the short-form label, each render re-reads the resource so a culture change shows
      /// without resetting the unit.
      /// </summary>
      protected override void OnRender(DrawingContext drawingContext)
      {
         base.OnRender(drawingContext);
         /// force multi-lingual text to be updated when language resource changes (the language is changed)
         CoerceValue(ContentProperty);
      }
   }
}
