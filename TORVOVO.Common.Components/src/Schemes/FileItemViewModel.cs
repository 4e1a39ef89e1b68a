/*
 * Holds one file's row data for a list, with check, selection, drag-hold and editing flags that a
 * bound control can watch. Only FileName, IsChecked, IsSelected and the two editing flags raise
 * change notifications. The plain auto-properties such as Author, Path and Image do not, so
 * changing them later is not seen by bindings. IsChecked and IsSelected are linked: checking a row
 * also selects it, and HoldDrag freezes selection.
 */
using System.Runtime.CompilerServices;
using Prism.Mvvm;

namespace TORVOVO.Common.Components.Schemes
{
    public class FileItemViewModel : BindableBase
    {
        #region bound properties

        public string Author { get; set; }

        public string Comment { get; set; }

        public string LastSaved { get; set; }

        public string DateCreated { get; set; }

        public string Path { get; set; }

        public bool HoldDrag { get; set; }

        public System.Windows.Media.ImageSource Image { get; set; }

        string _fileName;
        public string FileName
        {
            get { return this._fileName; }
            set
            {
                this._fileName = value;
                RaisePropertyChanged();
            }
        }

        bool _isChecked;
        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                _isChecked = value;
                // Checking writes the backing field directly rather than the IsSelected setter, so
                // a row gets selected even while HoldDrag is true. Unchecking leaves the selection
                // as it is.
                if (_isChecked)
                {
                    _isSelected = true;
                }
                RaisePropertyChanged();
                // IsSelected is raised by name after every IsChecked change, even when the
                // selection did not change, so bindings re-read both values together.
                RaisePropertyChanged("IsSelected");
            }
        }

        bool _isSelected;
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                // While HoldDrag is true the new value is dropped. The change is still raised so a
                // bound control that already flipped its own state reads the old value back and
                // reverts.
                if (HoldDrag)
                {
                    RaisePropertyChanged("IsSelected");
                    return;
                }

                _isSelected = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Not kept in sync with IsEditingEnabled: both are independent flags, starting as
        /// disabled=true and enabled=false, and each setter changes only its own field.
        /// </summary>
        private bool _isEditingDisabled = true;
        public bool IsEditingDisabled
        {
            get { return _isEditingDisabled; }
            set
            {
                _isEditingDisabled = value;
                RaisePropertyChanged();
            }
        }

        bool _isEditingEnabled = false;
        public bool IsEditingEnabled
        {
            get { return _isEditingEnabled; }
            set
            {
                _isEditingEnabled = value;
                RaisePropertyChanged();
            }
        }
        #endregion bound properties
    }
}
