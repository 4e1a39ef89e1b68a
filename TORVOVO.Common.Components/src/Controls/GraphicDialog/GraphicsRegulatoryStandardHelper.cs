/*
 * Carries a regulatory standard's id, name and graphic file list as a value type with change
 * notification. Each setter stores and notifies only when the value differs: ids by Guid value,
 * names by string equality, and the list by reference, so changes to the list's contents go
 * unannounced.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace TORVOVO.Common.Components.Controls.GraphicDialog
{
    public struct GraphicsRegulatoryStandardHelper : INotifyPropertyChanged
    {
        private Guid _regulatoryStandardId;
        public Guid RegulatoryStandardId
        {
            get
            {
                return _regulatoryStandardId;
            }
            set
            {
                if (_regulatoryStandardId != value)
                {
                    _regulatoryStandardId = value;
                    NotifyPropertyChanged("RegulatoryStandardId");
                }
            }
        }



        private string _regulatoryStandardName;
        public string RegulatoryStandardName
        {
            get
            {
                return _regulatoryStandardName;
            }
            set
            {
                if (_regulatoryStandardName != value)
                {
                    _regulatoryStandardName = value;
                    NotifyPropertyChanged("RegulatoryStandardName");
                }
            }
        }

        private List<GraphicManager.GraphicFile> _graphicFileList;

        public List<GraphicManager.GraphicFile> GraphicFileList
        {
            get
            {
                return _graphicFileList;
            }
            set
            {
                if (_graphicFileList != value)
                {
                    _graphicFileList = value;
                    NotifyPropertyChanged("GraphicFileList");
                }
            }
        }

        #region NotifyPropertyChangedProperties

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Nothing is raised without a subscriber; the sender passed is a boxed copy of this
        /// struct, so handlers cannot change the original through it.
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
