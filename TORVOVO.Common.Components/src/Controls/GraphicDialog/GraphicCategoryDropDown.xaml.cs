/*
 * A user control for one graphic category that holds its name and its list of subcategory
 * drop-downs, and sets itself as its own DataContext so its XAML can bind to those properties. The
 * two list and flag properties raise PropertyChanged only when the value actually changes.
 * Mouse-wheel input over the control is not scrolled locally but passed on to the parent element
 * as a new MouseWheel event.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace TORVOVO.Common.Components.Controls.GraphicDialog
{
    using System.Collections.Generic;
    using System.Windows.Input;

    /// <summary>
    /// Interaction logic for GraphicCategoryDropDown.xaml
    /// </summary>
    public partial class GraphicCategoryDropDown : UserControl
    {
        private List<GraphicSubcategoryDropDown> _graphicSubcategoryDropDowns;
        private bool _isFirstCategoryInMultiCategories;

        public string CategoryName { get; set; }
        public Guid CategoryId { get; set; }

        public List<GraphicSubcategoryDropDown> GraphicSubcategoryDropDowns
        {
            get => _graphicSubcategoryDropDowns;
            // Reference comparison: assigning the same list instance again raises no notification,
            // even if its contents have changed.
            set
            {
                if (value != _graphicSubcategoryDropDowns)
                {
                    _graphicSubcategoryDropDowns = value;
                    NotifyPropertyChanged(nameof(GraphicSubcategoryDropDowns));
                }
            }
        }

        public bool IsFirstCategoryInMultiCategories
        {
            get => _isFirstCategoryInMultiCategories;
            set
            {
                if (value != _isFirstCategoryInMultiCategories)
                {
                    _isFirstCategoryInMultiCategories = value;
                    NotifyPropertyChanged(nameof(IsFirstCategoryInMultiCategories));
                }
            }
        }

        /// <summary>
        /// Marking the preview event handled keeps the sender and its children from handling the
        /// wheel. A fresh bubbling MouseWheel event with the same device, timestamp and delta is
        /// then raised on the sender's logical parent, so an enclosing container can scroll
        /// instead.
        /// </summary>
        private void CategoryPreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            e.Handled = true;

            var eventArg = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta)
            {
                RoutedEvent = MouseWheelEvent,
                Source      = sender
            };

            // Expects the sender to be a Control whose logical parent is a UIElement.
            var parent = ((Control)sender).Parent as UIElement;
            parent.RaiseEvent(eventArg);
        }

        public GraphicCategoryDropDown(
            string catName,
            List<GraphicSubcategoryDropDown> subCats,
            bool isFirstCategory)
        {
            // All properties are assigned before DataContext is set and InitializeComponent runs,
            // so bindings created while the XAML loads read the final values.
            IsFirstCategoryInMultiCategories = isFirstCategory;
            GraphicSubcategoryDropDowns      = subCats;
            CategoryName                     = catName;

            DataContext = this;

            InitializeComponent();
        }

        #region INotifyPropertyChanged Members
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the event only when at least one handler is attached.
        /// </summary>
        private void NotifyPropertyChanged(string propName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }
        #endregion
    }
}
