/*
 * Holds the display state of one graphics category (its id, name, filter and heading inclusion,
 * and enabled, bold and hover flags) as a value type that raises PropertyChanged for binding.
 * Every property setter compares the incoming value with its backing field and only stores it and
 * raises the notification when they differ, so assigning an unchanged value is silent.
 */
using System;
using System.ComponentModel;
using System.Windows;
using PrintEngine.UDF;

namespace TORVOVO.Common.Components
{
    public struct GraphicsCategoryHelper : INotifyPropertyChanged
    {
        #region Private fields
        private Guid _categoryId;
        private bool _includeFilter;
        private bool _includeHeadings;
        private bool _categoryEnabledFlag;
        private bool _isNotBoldFlag;
        private bool _isHoveredOverAllCategories;
        private string _categoryName;
        #endregion

        public Guid CategoryId
        {
            get { return _categoryId; }
            set
            {
                if (value != _categoryId)
                {
                    _categoryId = value;
                    NotifyPropertyChanged("CategoryId");
                }
            }
        }

        public bool IncludeFilter
        {
            get { return _includeFilter; }
            set
            {
                if (value != _includeFilter)
                {
                    _includeFilter = value;
                    NotifyPropertyChanged("IncludeFilter");
                }
            }
        }

        public bool IncludeHeadings
        {
            get { return _includeHeadings; }
            set
            {
                if (value != _includeHeadings)
                {
                    _includeHeadings = value;
                    NotifyPropertyChanged("IncludeHeadings");
                }
            }
        }

        public bool CategoryEnabledFlag
        {
            get { return _categoryEnabledFlag; }
            set
            {
                if (value != _categoryEnabledFlag)
                {
                    _categoryEnabledFlag = value;
                    NotifyPropertyChanged("CategoryEnabledFlag");
                }
            }
        }

        public bool IsNotBoldFlag
        {
            get { return _isNotBoldFlag; }
            set
            {
                if (value != _isNotBoldFlag)
                {
                    _isNotBoldFlag = value;
                    NotifyPropertyChanged("IsNotBoldFlag");
                }
            }
        }

        public bool IsHoveredOverAllCategories
        {
            get { return _isHoveredOverAllCategories; }
            set
            {
                if (value != _isHoveredOverAllCategories)
                {
                    _isHoveredOverAllCategories = value;
                    NotifyPropertyChanged("IsHoveredOverAllCategories");
                }
            }
        }

        public string CategoryName
        {
            get { return _categoryName; }
            set
            {
                // Strings compare by content here, so setting an equal but separate string
                // instance raises nothing, while going from null to an empty string does count as
                // a change.
                if (value != _categoryName)
                {
                    _categoryName = value;
                    NotifyPropertyChanged("CategoryName");
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Nothing is raised when no handler is attached. Because the type is a struct, the sender
        /// handed to handlers is a boxed copy of this value taken at the moment of the call, so
        /// writing back through the sender does not change the original.
        /// </summary>
        private void NotifyPropertyChanged(string propName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }
    }
}
