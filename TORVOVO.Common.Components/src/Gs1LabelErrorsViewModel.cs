using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace TORVOVO.Common.Components
{
    /// <summary>
    /// View model that tracks validation errors across labels in the GS1 barcode dialog.
    /// </summary>
    public class Gs1LabelErrorsViewModel : ViewModelBase
    {
        #region Fields

        private HashSet<int> _errorLabelIndexes = new HashSet<int>();

        #endregion

        #region Properties

        /// <summary>
        /// Gets the zero-based indexes of labels that have validation errors.
        /// </summary>
        public HashSet<int> ErrorLabelIndexes
        {
            get
            {
                return _errorLabelIndexes;
            }

            private set
            {
                // Assigning the same instance is ignored, so mutating the current set in place and
                // reassigning it would raise no notification; callers must pass a new set.
                if (_errorLabelIndexes == value)
                {
                    return;
                }

                // A null value is replaced by an empty set, so HasErrors never dereferences null.
                _errorLabelIndexes = value ?? new HashSet<int>();

                RaisePropertyChanged(nameof(ErrorLabelIndexes));
                // HasErrors is derived from the set, so it must be notified alongside it.
                RaisePropertyChanged(nameof(HasErrors));
            }
        }

        /// <summary>
        /// Gets a value indicating whether at least one label has validation errors.
        /// </summary>
        public bool HasErrors
        {
            get
            {
                return ErrorLabelIndexes.Count > 0;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Marks or clears validation errors for a specific zero-based label index.
        /// </summary>
        public void SetLabelError(int labelIndex, bool hasError)
        {
            // Copy to new HashSet to trigger change notification
            var updated = new HashSet<int>(ErrorLabelIndexes);

            if (hasError)
            {
                // Adding an index that is already present, or removing one that is absent, leaves
                // the set unchanged but still raises notifications.
                updated.Add(labelIndex);
            }
            else
            {
                updated.Remove(labelIndex);
            }

            ErrorLabelIndexes = updated;
        }

        /// <summary>
        /// Gets a tooltip message describing all label validation errors.
        /// </summary>
        public string GetValidationErrorsTooltip()
        {
            // With no errors the tooltip is empty and the resource prefix is not used.
            var tooltip = string.Empty;
            if (HasErrors)
            {
                var sb = new StringBuilder();

                var count = 0;
                // Labels are listed in ascending index order, regardless of the order in which
                // errors were set.
                foreach (var index in ErrorLabelIndexes.OrderBy(i => i))
                {
                    // Display one-based label numbering to users
                    var label = index + 1;
                    count += 1;
                    // The separator is appended only while more indexes follow, so there is no
                    // trailing comma; indexes {4, 0, 2} give "1, 3, 5".
                    if (count < ErrorLabelIndexes.Count)
                    {
                        sb.Append($"{label}, ");
                    }
                    else
                    {
                        sb.Append($"{label}");
                    }
                }

                tooltip = Properties.Resources.GS1BarcodeBuilder_CombinedValidationErrors_Tooltip + sb.ToString();
            }

            return tooltip;
        }

        /// <summary>
        /// Clears all label validation errors.
        /// </summary>
        public void Clear()
        {
            ErrorLabelIndexes = new HashSet<int>();
        }

        #endregion
    }
}
