/*
 * Dialog content for editing label pattern settings: it binds to itself, holds each setting in a
 * notifying property, and on save packs them into a LabelPatternSettingsValues object before
 * closing. Every property notification first reruns CheckLastAffectedLabel, which, when
 * CheckLastAffectedLabelNumber is set, marks the pattern invalid once the computed label count
 * exceeds 10000. Callers can preload values with PopulateLabelPatternSettings and read
 * LabelPatternSettings after a true result. Closing goes to the Host if present, else to the modal
 * Dialog, else through the Closed event.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using TORVOVO.Presentation;
using TORVOVO.Presentation.Commands;

namespace TORVOVO.Common.Components
{
   /// <summary>
   /// Interaction logic for LabelPatternSettingsControl.xaml
   /// </summary>
   [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification = "Members are not disposable")]
   public partial class LabelPatternSettingsControl : ICloseableDialogContent, INotifyPropertyChanged
   {
      /// <summary>
      /// Public field without notification: turning it on does not revalidate until the next
      /// property change raises a notification.
      /// </summary>
      public bool CheckLastAffectedLabelNumber;
      private LabelOrderType _labelOrder;
      private int _labelRepeatCount;
      private int _sequenceRepeatCount;
      private SequencePlacementType _sequencePlacement;
      private int _verticalLabelsDown;
      private int _labelStepCount;
      private int _lastAffectedLabelNumber;
      private bool _patternSettingsIsValid;
      private System.Windows.Visibility _sequenceRepeatVisibility;
      private bool _shouldLimitLabelPattern;
      
      /// <summary>
      /// Gets or sets the label pattern settings.
      /// </summary>
      /// <value>The label pattern settings.</value>
      public LabelPatternSettingsValues LabelPatternSettings { get; set; }

      public LabelOrderType LabelOrder
      {
         get { return _labelOrder; }
         set
         {
            _labelOrder = value;
            NotifyPropertyChanged("LabelOrder");
         }
      }

      public int LabelRepeatCount
      {
         get { return _labelRepeatCount; }
         set
         {
            _labelRepeatCount = value;
            NotifyPropertyChanged("LabelRepeatCount");
         }
      }

      private bool _isLabelRepeatsVisible = true;

      public bool IsLabelRepeatsVisible
      {
         get => _isLabelRepeatsVisible;
         set
         {
            // The equality check avoids raising notifications for no change; IsCountColumnVisible
            // is raised as well because it is derived from this value.
            if (_isLabelRepeatsVisible == value)
               return;
            _isLabelRepeatsVisible = value;
            NotifyPropertyChanged("IsLabelRepeatsVisible");
            NotifyPropertyChanged("IsCountColumnVisible");
         }
      }

      /// <summary>
      /// The count column shows if either repeat kind is visible; only hidden label repeats
      /// together with non-visible sequence repeats hide it.
      /// </summary>
      public bool IsCountColumnVisible => IsLabelRepeatsVisible || SequenceRepeatVisibility == Visibility.Visible;

      public int SequenceRepeatCount
      {
         get { return _sequenceRepeatCount; }
         set
         {
            _sequenceRepeatCount = value;
            NotifyPropertyChanged("SequenceRepeatCount");
         }
      }

      public SequencePlacementType SequencePlacement
      {
         get { return _sequencePlacement; }
         set
         {
            _sequencePlacement = value;
            NotifyPropertyChanged("SequencePlacement");
         }
      }

      public int VerticalLabelsDown
      {
         get { return _verticalLabelsDown; }
         set
         {
            _verticalLabelsDown = value;
            NotifyPropertyChanged("VerticalLabelsDown");
         }
      }

      public int LabelStepCount
      {
         get { return _labelStepCount; }
         set
         {
            _labelStepCount = value;
            NotifyPropertyChanged("LabelStepCount");
         }
      }

      public int LastAffectedLabelNumber
      {
         get { return _lastAffectedLabelNumber; }
         set
         {
            _lastAffectedLabelNumber = value;
            NotifyPropertyChanged("LastAffectedLabelNumber");
         }
      }

      public bool PatternSettingsIsValid
      {
         get { return _patternSettingsIsValid; }
         set
         {
            // The guard also ends the loop started by NotifyPropertyChanged:
            // CheckLastAffectedLabel sets this property, whose own notification runs the check
            // again, and that second assignment has the same value so nothing more is raised.
            if (_patternSettingsIsValid != value)
            {
               _patternSettingsIsValid = value;
               NotifyPropertyChanged("PatternSettingsIsValid");
            }
         }
      }

      public Visibility SequenceRepeatVisibility
      {
         get { return _sequenceRepeatVisibility; }
         set
         {
            // IsCountColumnVisible is notified too, since it reads this property.
            if (_sequenceRepeatVisibility != value)
            {
               _sequenceRepeatVisibility = value;
               NotifyPropertyChanged("SequenceRepeatVisibility");
               NotifyPropertyChanged("IsCountColumnVisible");
            }
         }
      }

      /// <summary>
      /// Gets or sets the dialog.
      /// </summary>
      /// <value>The dialog.</value>
      public IModalDialog Dialog { get; set; }

      /// <summary>
      /// Gets or sets the host.
      /// </summary>
      /// <value>The host.</value>
      public TORVOVO.Core.Services.IModalContentHost Host { get; set; }

      public bool ShouldLimitLabelPattern
      {
         get => _shouldLimitLabelPattern;
         set
         {
            if (_shouldLimitLabelPattern == value)
               return;

            _shouldLimitLabelPattern = value;
            NotifyPropertyChanged("ShouldLimitLabelPattern");
         }
      }

      public LabelPatternSettingsControl()
      {
         // These assignments run before DataContext is set and before any binding subscribes, so
         // NotifyPropertyChanged skips both the event and validation, leaving
         // PatternSettingsIsValid true.
         LabelOrder = LabelOrderType.OverThenDown;
         LabelRepeatCount = 1;
         SequenceRepeatCount = 1;
         SequencePlacement = SequencePlacementType.EveryLabel;
         VerticalLabelsDown = 1;
         LabelStepCount = 1;
         LastAffectedLabelNumber = 1;
         PatternSettingsIsValid = true;
         CheckLastAffectedLabelNumber = false;
         SequenceRepeatVisibility = Visibility.Visible;

         // Set before InitializeComponent so the bindings in the XAML resolve against this
         // control's own properties.
         DataContext = this;
         InitializeComponent();
      }

      /// <summary>
      /// Populates the label pattern settings.
      /// </summary>
      /// <param name="values">The values.</param>
      public void PopulateLabelPatternSettings(LabelPatternSettingsValues values)
      {
         // Each assignment raises a notification and reruns validation, so intermediate checks mix
         // old and new values, but the last one sees the full set. A null values argument throws
         // on this first line.
         LabelStepCount = values.LabelStepCount;
         LabelOrder = values.LabelOrder;
         LabelRepeatCount = values.LabelRepeatCount;
         SequenceRepeatCount = values.SequenceRepeatCount;
         SequencePlacement = values.SequencePlacement;
         VerticalLabelsDown = values.VerticalLabelsDown;
         LastAffectedLabelNumber = values.LastAffectedLabelNumber;
         SequenceRepeatVisibility = values.SequenceRepeatVisibility;
      }

      /// <summary>
      /// Checks the last affected label number.
      /// </summary>
      private void CheckLastAffectedLabel()
      {
         // While the flag is false, PatternSettingsIsValid keeps whatever value it last had.
         if (CheckLastAffectedLabelNumber == false)
            return;

         // Estimates how many labels the pattern reaches: LabelRepeatCount 2, SequenceRepeatCount
         // 5 and LastAffectedLabelNumber 600 give 6000; EveryOtherLabel doubles it to 12000, which
         // is over 10000 and marks the pattern invalid, while EveryLabel leaves 6000 and valid.
         var multipleNum = LabelRepeatCount*SequenceRepeatCount*LastAffectedLabelNumber;
         switch (SequencePlacement)
         {
            case SequencePlacementType.EveryOtherLabel:
               multipleNum *= 2;
               break;

            case SequencePlacementType.Other:
               // Other scales by the step between labels in place of the fixed factor 2 used for
               // every other label.
               multipleNum *= LabelStepCount;
               break;

            case SequencePlacementType.EveryLabel:
               break;
         }
         PatternSettingsIsValid = multipleNum <= 10000;
      }

      private void Close(bool result)
      {
         // Host takes precedence; in that case only its DialogResult is set here.
         if (Host != null)
         {
            Host.DialogResult = result;
         }
         else if (Dialog != null)
         {
            CloseModalDialog(result);
         }
         else
         {
            // With neither host nor dialog, completion is reported through the Closed event to
            // whatever embeds this content.
            CloseItself(result);
         }
      }

      private void CloseModalDialog(bool result)
      {
         // The null check is repeated so the method stays usable when called on its own.
         if (Dialog == null)
            return;

         Dialog.DialogResult = result;
         Dialog.Close();
      }

      private void CloseItself(bool result)
      {
         // Nothing happens if no handler is attached to Closed.
         Closed?.Invoke(this, new CloseableDialogContentEventArgs { IsCompleted = result });
      }

      private void cancelButton_Click(object sender, RoutedEventArgs e)
      {
         Close(false);
      }

      private void saveSettingsButton_Click(object sender, RoutedEventArgs e)
      {
         // Captures the current values into a new object; its LastAffectedLabelNumber and
         // SequenceRepeatVisibility stay at the constructor defaults of
         // LabelPatternSettingsValues.
         LabelPatternSettings = new LabelPatternSettingsValues
                                {
                                   LabelOrder = LabelOrder,
                                   LabelRepeatCount = LabelRepeatCount,
                                   SequenceRepeatCount = SequenceRepeatCount,
                                   SequencePlacement = SequencePlacement,
                                   VerticalLabelsDown = VerticalLabelsDown,
                                   LabelStepCount = LabelStepCount
                                };
         // Runs after the assignment so whoever handles the result already finds the new
         // LabelPatternSettings.
         Close(true);
      }

      #region INotifyPropertyChanged Members

      public event PropertyChangedEventHandler PropertyChanged;

      private void NotifyPropertyChanged(string propName)
      {
         // Validation runs only while something listens, and always before the event, so handlers
         // reading PatternSettingsIsValid see the updated value.
         if (PropertyChanged != null)
         {
            CheckLastAffectedLabel();
            PropertyChanged(this, new PropertyChangedEventArgs(propName));
         }
      }

      #endregion

      #region ICloseableDialogContent Members

      /// <summary>
      /// Occurs when the content is closed.
      /// </summary>
      public event EventHandler<CloseableDialogContentEventArgs> Closed;

      #endregion
   }

   /// <summary>
   /// Carrier for settings passed in through PopulateLabelPatternSettings and out through
   /// LabelPatternSettings; its constructor matches the control's defaults for the six pattern
   /// settings, except LastAffectedLabelNumber, which starts at 0 here and at 1 in the control.
   /// </summary>
   public class LabelPatternSettingsValues
   {
      public LabelOrderType LabelOrder { get; set; }
      public int LabelRepeatCount { get; set; }
      public int SequenceRepeatCount { get; set; }
      public SequencePlacementType SequencePlacement { get; set; }
      public int VerticalLabelsDown { get; set; }
      public int LabelStepCount { get; set; }

      public int LastAffectedLabelNumber { get; set; }

      public Visibility SequenceRepeatVisibility { get; set; }

      public LabelPatternSettingsValues()
      {
         LabelOrder = LabelOrderType.OverThenDown;
         LabelRepeatCount = 1;
         SequenceRepeatCount = 1;
         SequencePlacement = SequencePlacementType.EveryLabel;
         VerticalLabelsDown = 1;
         LabelStepCount = 1;
         LastAffectedLabelNumber = 0;
      }
   }
}
