/*
 * Makes a tab item that reports its IsRequired, ItemContext and selection changes through
 * INotifyPropertyChanged, so WizardControl can follow selection by listening to PropertyChanged.
 * The two dependency properties route their change callbacks through static methods to instance
 * methods that raise the event. The selection overrides raise it with the name IsSelected after
 * the base handling.
 */
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;

namespace TORVOVO.Common.Components
{
    public class WizardStep : TabItem, INotifyPropertyChanged
    {
        #region Is Required

        /// <summary>
        /// Defaults to false; the callback runs each time the value changes.
        /// </summary>
        public static readonly DependencyProperty IsRequiredProperty = DependencyProperty.Register("IsRequired", typeof(bool), typeof(WizardStep), new PropertyMetadata(false, OnIsRequiredChanged));

        public bool IsRequired
        {
            get { return (bool)GetValue(IsRequiredProperty); }
            set { SetValue(IsRequiredProperty, value); }
        }

        private static void OnIsRequiredChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The static callback forwards only to WizardStep instances.
            var wizard = d as WizardStep;
            if (wizard == null)
            {
                return;
            }
            wizard.OnIsRequiredChanged();
        }

        private void OnIsRequiredChanged()
        {
            RaisePropertyChanged(nameof(IsRequired));
        }

        #endregion

        #region Item Context

        public static readonly DependencyProperty ItemContextProperty = DependencyProperty.Register("ItemContext", typeof(object), typeof(WizardStep), new PropertyMetadata(null, OnItemContextChanged));

        public object ItemContext
        {
            get { return GetValue(ItemContextProperty); }
            set { SetValue(ItemContextProperty, value); }
        }

        private static void OnItemContextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var wizard = d as WizardStep;
            if (wizard == null)
            {
                return;
            }

            wizard.OnItemContextChanged(e.OldValue, e.NewValue);
        }

        /// <summary>
        /// Virtual so a derived step can react to the old and new context; an override that skips
        /// the base call stops the notification.
        /// </summary>
        protected virtual void OnItemContextChanged(object oldValue, object newValue)
        {
            RaisePropertyChanged(nameof(ItemContext));
        }
        #endregion

        static WizardStep()
        {
            // Makes the control look up a default style keyed on WizardStep instead of TabItem.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(WizardStep), new FrameworkPropertyMetadata(typeof(WizardStep)));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        protected override void OnSelected(RoutedEventArgs e)
        {
            base.OnSelected(e);
            // This literal must match the IsSelected name that WizardControl compares against, or
            // selecting a step directly no longer drives the wizard.
            RaisePropertyChanged("IsSelected");
        }

        protected override void OnUnselected(RoutedEventArgs e)
        {
            base.OnUnselected(e);
            // Deselection raises the same name, so listeners must read IsSelected to tell the two
            // apart.
            RaisePropertyChanged("IsSelected");
        }
    }
}
