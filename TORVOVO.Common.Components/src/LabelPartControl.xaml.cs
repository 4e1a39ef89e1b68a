/*
 * A user control that turns a click on its refresh button into a bubbling RefreshInstalledPart
 * routed event, leaving the refresh itself to an ancestor that handles it. It also offers a
 * LabelPartTitleVisibility dependency property, which is Visible unless set otherwise, so hosts
 * can hide the title. Its INotifyPropertyChanged helper also forces a redraw.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using PrintEngine.Common.Core.LabelData;
using System.ComponentModel;
using PrintEngine.Printing;
using Ninject;
using PrintEngine.PrinterServices.Core;
using PrintEngine.Common.Core.Extensions;
using PrintEngine.PrintingServiceLocator;
using TORVOVO.CommonData.View;

namespace TORVOVO.Common.Components
{
    /// <summary>
    /// Interaction logic for LabelPartControl.xaml
    /// </summary>
    public partial class LabelPartControl : UserControl, INotifyPropertyChanged
    {
        public static readonly RoutedEvent RefreshInstalledPartEvent =
            EventManager.RegisterRoutedEvent("RefreshInstalledPart", RoutingStrategy.Bubble,
                                             typeof(EventHandler<RoutedEventArgs>), typeof(LabelPartControl));

        public static readonly DependencyProperty LabelPartTitleVisibilityProperty =
           DependencyProperty.Register("LabelPartTitleVisibility", typeof(Visibility), typeof(LabelPartControl),
           new PropertyMetadata(Visibility.Visible));

        public LabelPartControl()
        {
            InitializeComponent();
        }

        private void RefreshInstalledPartButton_Click(object sender, RoutedEventArgs e)
        {
            // Plain RoutedEventArgs carry no data, so handlers learn only which control asked for
            // a refresh, through the event's source.
            RoutedEventArgs newEventArgs = new RoutedEventArgs(RefreshInstalledPartEvent);
            RaiseEvent(newEventArgs);
        }


        /// <summary>
        /// Backed by the dependency property, so it can be set by binding or style; the wrapper
        /// adds no logic of its own.
        /// </summary>
        public Visibility LabelPartTitleVisibility
        {
            get
            {
                return (Visibility)GetValue(LabelPartTitleVisibilityProperty);
            }
            set
            {
                SetValue(LabelPartTitleVisibilityProperty, value);
            }
        }

        #region Public Events

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Private Methods
        private void NotifyPropertyChanged(string propName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged.Invoke(this, new PropertyChangedEventArgs(propName));
            }

            // Requests a re-render after every notification, whether or not any listener is
            // attached.
            InvalidateVisual();
        }
        #endregion
    }
}
