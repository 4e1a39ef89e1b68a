/*
 * Turns a ListBox into a step-by-step wizard over WizardStep items, with Next and Previous
 * commands and state for an Apply button. SetSteps replaces the list, rewires each step's
 * PropertyChanged handler and selects the first step. Navigation clears the current step's
 * IsSelected and calls MarkAsSelected on the target, which sets SelectedItem and raises change
 * notifications for the derived properties. The current step is never stored; it is recomputed as
 * the first step whose IsSelected is true, so the indexes and enabling properties follow the
 * steps' own selection. Steps selected outside the commands reach the same path through
 * OnStepSelectedChanged.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Input;
using PrintEngine.UI.Common;

namespace TORVOVO.Common.Components
{
    /// <summary>
    /// This WizardControl is a listbox implementation. It uses the custom WizardStep control as its items.
    /// Each WizardStep consists of a Header and Content.
    /// </summary>
    public partial class WizardControl : ListBox, INotifyPropertyChanged
    {
        private const string IsSelectedPropertyName = "IsSelected";
        private bool _isApplyButtonEnabled;
        private readonly ObservableCollection<WizardStep> _steps;
        /// <summary>
        /// Set by every navigation method and not cleared anywhere in this class.
        /// </summary>
        private bool _hasNavigated;

        public WizardControl()
        {
            InitializeComponent();
            _steps = new ObservableCollection<WizardStep>();
            // CanExecute reads CanGoNext and CanGoPrevious, so command availability follows the
            // selected step.
            NextAction = new RelayCommand(OnNextAction, parameter => CanGoNext);
            PreviousAction = new RelayCommand(OnPreviousAction, parameter => CanGoPrevious);
            IsApplyButtonEnabled = false;
        }

        public bool CanGoPrevious
        {
            get
            {
                if (!Steps.Any())
                {
                    return false;
                }

                // With no selected step IndexOf returns -1, so PreviousIndex is -2 and this is
                // false; on the first step it is -1, also false.
                return PreviousIndex >= 0;
            }
        }

        public bool CanGoNext
        {
            get
            {
                if (!Steps.Any())
                {
                    return false;
                }

                // On the last step NextIndex equals Count, e.g. three steps with the third
                // selected gives 3; with no step selected it is 0, so Next stays available.
                if (NextIndex >= _steps.Count)
                {
                    return false;
                }

                return true;
            }
        }

        public bool IsApplyButtonVisible
        {
            get
            {
                if (!Steps.Any())
                {
                    return false;
                }
                // Apply shows only on the last step, the exact reverse of CanGoNext whenever steps
                // exist.
                if (NextIndex >= _steps.Count)
                {
                    return true;
                }
                return false;
            }
        }

        public bool IsApplyButtonEnabled
        {
            get
            {
                return _isApplyButtonEnabled;
            }
            set
            {
                // Skipping an unchanged value avoids raising PropertyChanged when nothing changed.
                if (_isApplyButtonEnabled == value)
                {
                    return;
                }

                _isApplyButtonEnabled = value;
                RaisePropertyChanged(nameof(IsApplyButtonEnabled));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public ICommand PreviousAction { get; set; }
        public ICommand NextAction { get; set; }

        public WizardStep CurrentStep
        {
            get
            {
                // Null when no step is selected; if several are selected, the first in list order
                // wins.
                return Steps.FirstOrDefault(step => step.IsSelected);
            }
        }

        public int PreviousIndex
        {
            get
            {
                return _steps.IndexOf(CurrentStep) - 1;
            }
        }
        public int NextIndex
        {
            get
            {
                return _steps.IndexOf(CurrentStep) + 1;
            }
        }

        public WizardStep FirstStep
        {
            get
            {
                // First and Last throw on an empty step list.
                return _steps.First();
            }
        }

        public WizardStep LastStep
        {
            get
            {
                return _steps.Last();
            }
        }

        public bool HasNavigated
        {
            get
            {
                return _hasNavigated;
            }
        }

        public void SetSteps(WizardStep[] newSteps)
        {
            // Old steps are detached and their Content cleared before the list is emptied, so a
            // removed step no longer drives this control.
            foreach (var step in _steps)
            {
                step.PropertyChanged -= this.OnStepSelectedChanged;
                step.Content = null;
            }

            _steps.Clear();
            foreach (var step in newSteps)
            {
                _steps.Add(step);
                step.PropertyChanged += this.OnStepSelectedChanged;
            }

            // Selecting happens only after every new step is added and subscribed, so the
            // notifications below see the full list; with an empty array nothing is selected.
            GoFirst();
            RaisePropertyChanged(nameof(Steps));
            RaisePropertyChanged(nameof(ItemsSource));
            RaisePropertyChanged(nameof(CanGoPrevious));
            RaisePropertyChanged(nameof(CanGoNext));
            RaisePropertyChanged(nameof(IsApplyButtonVisible));
            RaisePropertyChanged(nameof(IsApplyButtonEnabled));
        }
        public void OnNextAction(object parameter)
        {
            _hasNavigated = true;
            // With nothing selected, Next and Previous both just select the first step.
            if (CurrentStep == null)
            {
                GoFirst();
                return;
            }
            if (!CanGoNext)
            {
                return;
            }

            // The target index is read before deselecting, because NextIndex is derived from the
            // selected step and would drop to 0 once IsSelected is cleared.
            var nextIndex = NextIndex;
            CurrentStep.IsSelected = false;
            MarkAsSelected(_steps[nextIndex]);

        }

        public void OnPreviousAction(object parameter)
        {
            _hasNavigated = true;
            if (CurrentStep == null)
            {
                GoFirst();
                return;
            }
            if (!CanGoPrevious)
            {
                return;
            }

            // Computed before deselecting for the same reason as in OnNextAction.
            var nextIndex = _steps.IndexOf(CurrentStep) - 1;
            CurrentStep.IsSelected = false;
            MarkAsSelected(_steps[nextIndex]);


        }

        public void GoStepByIndex(int index)
        {
            _hasNavigated = true;
            // Requires a selected step and an index from 0 to Count - 1; otherwise this throws.
            CurrentStep.IsSelected = false;
            MarkAsSelected(_steps[index]);
        }

        public IEnumerable<WizardStep> Steps
        {
            get
            {
                return _steps;
            }
        }
        private void OnApplyAction(object parameter)
        {
        }

        private void GoFirst()
        {
            if (!_steps.Any())
            {
                return;
            }

            MarkAsSelected(Steps.First());
        }

        private void MarkAsSelected(WizardStep wizardStep)
        {
            // IsSelected is set first so CurrentStep already finds this step when the
            // notifications below are raised.
            wizardStep.IsSelected = true;
            SelectedItem = wizardStep;
            RaisePropertyChanged(nameof(CurrentStep));
            RaisePropertyChanged(nameof(SelectedItem));
            RaisePropertyChanged(nameof(CanGoPrevious));
            RaisePropertyChanged(nameof(CanGoNext));
            RaisePropertyChanged(nameof(IsApplyButtonVisible));
            RaisePropertyChanged(nameof(IsApplyButtonEnabled));
        }

        private void OnStepSelectedChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only IsSelected changes matter; IsRequired and ItemContext notifications from
            // WizardStep are ignored.
            if (e.PropertyName != IsSelectedPropertyName)
            {
                return;
            }

            var step = sender as WizardStep;

            if (step == null)
            {
                return;
            }

            // Deselection events and steps outside the list are ignored, so clearing a step's
            // IsSelected during navigation does nothing here.
            if (!step.IsSelected || !_steps.Contains(step))
            {
                return;
            }

            // Finds the step that was selected before this one so it can be cleared, leaving one
            // selected step.
            var currentStep = Steps.FirstOrDefault(other => other.IsSelected && other != step);
            if (currentStep != null)
            {
                // Unsubscribing before clearing IsSelected keeps that step's deselection event
                // from reaching this handler during the switch.
                currentStep.PropertyChanged -= this.OnStepSelectedChanged;
                currentStep.IsSelected = false;
            }

            MarkAsSelected(step);

            if (currentStep != null)
            {
                // Removing and then adding resubscribes exactly once, so the handler is never
                // attached twice.
                currentStep.PropertyChanged -= this.OnStepSelectedChanged;
                currentStep.PropertyChanged += this.OnStepSelectedChanged;
            }

        }

        protected override AutomationPeer OnCreateAutomationPeer()
        {
            // Supplies a peer that reports the control's runtime type name as its UI Automation
            // class name.
            return new WizardControlAutomationPeer(this);
        }
    }

    internal class WizardControlAutomationPeer : FrameworkElementAutomationPeer
    {
        private WizardControl Control
        {
            get { return (WizardControl)this.Owner; }
        }

        public WizardControlAutomationPeer(FrameworkElement owner) : base(owner)
        {
        }

        protected override string GetClassNameCore()
        {
            // GetType gives the actual type, so a subclass of WizardControl reports its own name.
            return this.Owner.GetType().Name;
        }
    }
}
