/*
 * A combo box for choosing which side to print, whose items come from ArrayList resources on
 * sideToPrintGrid. The two both-sides choices can be hidden or shown at run time by changing the
 * visibility of their items. Those items raise change notifications, so the combo box updates when
 * their visibility changes.
 */
namespace TORVOVO.Common.Components
{
    using System;
    using System.Collections;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;

    public partial class SideToPrintControl : UserControl, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public SideToPrintControl()
        {
            this.InitializeComponent();
        }

        private void SideToPrintComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var selectedValue = (SideToPrintComboBoxItem)((ComboBox)(sender)).SelectedItem;
        }

        /// <summary>
        /// Collapses the items at indexes 3 and 4 in every ArrayList resource, so each such list
        /// needs at least five SideToPrintComboBoxItem entries or the index or the cast throws. A
        /// selection at index 3 or above falls back to index 0, so a hidden choice cannot stay
        /// selected.
        /// </summary>
        public void HidePrintToBothSideOptions()
        {
            foreach (var resource in sideToPrintGrid.Resources.Values)
            {
                if (resource is ArrayList)
                {
                    var Array = resource as ArrayList;
                    ((SideToPrintComboBoxItem)Array[3]).visibility = Visibility.Collapsed;
                    ((SideToPrintComboBoxItem)Array[4]).visibility = Visibility.Collapsed;
                    if (SideToPrintComboBox.SelectedIndex > 2)
                    {
                        SideToPrintComboBox.SelectedIndex = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Makes the same two items visible again but leaves the selection untouched.
        /// </summary>
        public void ShowPrintToBothSideOptions()
        {
            foreach (var resource in sideToPrintGrid.Resources.Values)
            {
                if (resource is ArrayList)
                {
                    var Array = resource as ArrayList;
                    ((SideToPrintComboBoxItem)Array[3]).visibility = Visibility.Visible;
                    ((SideToPrintComboBoxItem)Array[4]).visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Raises the notification first and then asks the control to redraw.
        /// </summary>
        private void NotifyPropertyChanged(string propName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
            this.InvalidateVisual();
        }
    }

    /// <summary>
    /// One entry of the combo box, with its image, texts and print combination. Only visibility
    /// raises a change notification, so it is the only value here that updates a bound view after
    /// the item is shown.
    /// </summary>
    public class SideToPrintComboBoxItem : INotifyPropertyChanged
    {
        public ImageSource image { get; set; }
        public string title { get; set; }
        public string description { get; set; }
        private Visibility _visibility;
        public Visibility visibility
        {
            get
            {
                return this._visibility;
            }
            set
            {
                this._visibility = value;
                this.NotifyPropertyChanged("visibility");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string propName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }

        public PrintControl.SideToPrintCombination sideToPrintCombination { get; set; }
    }
}
