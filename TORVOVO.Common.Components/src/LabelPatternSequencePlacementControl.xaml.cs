/*
 * Shows where a sequence lands on the first five labels: Box1 to Box5 hold label numbers derived
 * from SequencePlacementType and, for Other, from the otherSpinner step. A change to the
 * dependency property reaches SetLabelBoxes through the static callback. Spinner edits refresh the
 * boxes only while Other is selected, and disabling the control forces EveryLabel. Each Box setter
 * raises PropertyChanged so bound elements pick up the new numbers.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace TORVOVO.Common.Components
{
   /// <summary>
   /// Interaction logic for LabelPatternSequencePlacementControl.xaml
   /// </summary>
   public partial class LabelPatternSequencePlacementControl : UserControl, INotifyPropertyChanged
   {
      /// <summary>
      /// Backing fields for the five displayed label numbers; the Set...Boxes methods in this class
      /// write them through the Box properties so each change is announced.
      /// </summary>
      private int _box1;
      private int _box2;
      private int _box3;
      private int _box4;
      private int _box5;

      public SequencePlacementType SequencePlacementType
      {
         get { return (SequencePlacementType)GetValue(SequencePlacementTypeProperty); }
         set { SetValue(SequencePlacementTypeProperty, value); }
      }

      public static readonly DependencyProperty SequencePlacementTypeProperty =
         DependencyProperty.Register("SequencePlacementType", typeof(SequencePlacementType), typeof(LabelPatternSequencePlacementControl),
                                     new FrameworkPropertyMetadata(SequencePlacementTypeChanged));

      /// <summary>
      /// WPF calls this only when the stored value actually changes, so setting the same placement
      /// twice does not rebuild the boxes.
      /// </summary>
      private static void SequencePlacementTypeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
      {
         var myControl = d as LabelPatternSequencePlacementControl;
         myControl?.SetLabelBoxes((SequencePlacementType)e.NewValue);
      }

      public int Box1
      {
         get { return _box1; }
         set
         {
            _box1 = value;
            NotifyPropertyChanged("Box1");
         }
      }

      public int Box2
      {
         get { return _box2; }
         set
         {
            _box2 = value;
            NotifyPropertyChanged("Box2");
         }
      }

      public int Box3
      {
         get { return _box3; }
         set
         {
            _box3 = value;
            NotifyPropertyChanged("Box3");
         }
      }

      public int Box4
      {
         get { return _box4; }
         set
         {
            _box4 = value;
            NotifyPropertyChanged("Box4");
         }
      }

      public int Box5
      {
         get { return _box5; }
         set
         {
            _box5 = value;
            NotifyPropertyChanged("Box5");
         }
      }

      public LabelPatternSequencePlacementControl()
      {
         // Subscribed before InitializeComponent so an IsEnabled value applied while the XAML
         // loads is already handled.
         IsEnabledChanged += OnIsEnabledChanged;
         InitializeComponent();
      }

      private void OnIsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
      {
         // Disabling resets to EveryLabel, which through the property callback sets the boxes to 1
         // to 5; re-enabling keeps that choice rather than restoring the previous one.
         if ((bool)e.NewValue == false)
         {
            SequencePlacementType = SequencePlacementType.EveryLabel;
         }
      }

      private void otherSpinner_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
      {
         // Spinner edits are ignored for the other placements, so they cannot overwrite the fixed
         // numbers of EveryLabel or EveryOtherLabel.
         if (SequencePlacementType == SequencePlacementType.Other)
         {
            SetOtherLabelBoxes();
         }
      }

      private void SetEveryLabelBoxes()
      {
         Box1 = 1;
         Box2 = 2;
         Box3 = 3;
         Box4 = 4;
         Box5 = 5;
      }

      private void SetEveryOtherLabelBoxes()
      {
         Box1 = 1;
         Box2 = 3;
         Box3 = 5;
         Box4 = 7;
         Box5 = 9;
      }

      /// <summary>
      /// Builds an arithmetic run that starts at 1 with the spinner value as step: a step of 3
      /// gives 1, 4, 7, 10, 13. With no spinner value the boxes keep their previous numbers.
      /// </summary>
      private void SetOtherLabelBoxes()
      {
         if (otherSpinner.Value == null)
            return;
         var step = otherSpinner.Value.Value;

         Box1 = 1;
         Box2 = Box1 + step;
         Box3 = Box2 + step;
         Box4 = Box3 + step;
         Box5 = Box4 + step;
      }

      private void SetLabelBoxes(SequencePlacementType type)
      {
         switch (type)
         {
            case SequencePlacementType.EveryLabel:
               SetEveryLabelBoxes();
               break;

            case SequencePlacementType.EveryOtherLabel:
               SetEveryOtherLabelBoxes();
               break;

            case SequencePlacementType.Other:
               SetOtherLabelBoxes();
               break;

            default:
               // Any value outside the three handled members, such as an integer cast to the enum,
               // throws here while the property is being changed.
               throw new System.NotImplementedException("Unknown enum value");
         }
      }

      #region INotifyPropertyChanged Members

      public event PropertyChangedEventHandler PropertyChanged;

      private void NotifyPropertyChanged(string propName)
      {
         // Raised only when a handler is attached, for example a XAML binding to one of the Box
         // properties.
         if (PropertyChanged != null)
            PropertyChanged(this, new PropertyChangedEventArgs(propName));
      }

      #endregion
   }
}
