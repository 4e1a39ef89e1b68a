/*
 * Holds one subcategory's id, display name and list of graphic files as a value type that raises
 * PropertyChanged when a setter gets a different value. Each setter compares with the stored field
 * first, so assigning the same id, an equal name or the same list instance raises nothing. The
 * list is compared by reference, so adding or removing files in it raises nothing either.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace TORVOVO.Common.Components.Controls.GraphicDialog
{
    public struct GraphicSubCategoryHelper : INotifyPropertyChanged
    {
        private Guid _subCategoryId;
        public Guid SubCategoryId
        {
            get
            {
                return _subCategoryId;
            }
            set
            {
                if (value != _subCategoryId)
                {
                    _subCategoryId = value;
                    NotifyPropertyChanged("SubCategoryId");
                }
            }
        }

        private string _graphicsubCategoryName;
        public string GraphicsubCategoryName
        {
            get
            {
                return _graphicsubCategoryName;
            }
            set
            {
                if (value != _graphicsubCategoryName)
                {
                    _graphicsubCategoryName = value;
                    NotifyPropertyChanged("GraphicsubCategoryName");
                }
            }
        }

        private List<GraphicManager.GraphicFile> _filesList;
        public List<GraphicManager.GraphicFile> FilesList
        {
            get
            {
                return _filesList;
            }
            set
            {
                if (value != _filesList)
                {
                    _filesList = value;
                    NotifyPropertyChanged("FilesList");
                }
            }
        }

        /// <summary>
        /// Raises only when a handler is attached; the sender is a boxed copy of the struct, not
        /// the caller's variable.
        /// </summary>
        private void NotifyPropertyChanged(string propName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }
        public event PropertyChangedEventHandler PropertyChanged;

    }
}
