/*
 * Wraps a LabelPartInfo for display in the parts lists. It formats sizes in the current unit,
 * shows the family display name, and holds the commands and flags the view binds to. Each
 * non-default constructor wraps the given part in a new LabelPartInfo under a chosen id. Unless
 * told not to, it also builds one level of RelatedParts from that part's related-part entries.
 * IsFavorited passes real changes to PartListManager unless IsLoadingParts is set. ReplaceModel
 * swaps the model and re-raises the display properties that come from it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Input;

using TORVOVO.ManageParts.App.Common;
using TORVOVO.ManageParts.App.Model;
using TORVOVO.ManageParts.App.Resources;

using PrintEngine.LabelEditor;
using PrintEngine.LabelPartsDB;

namespace TORVOVO.ManageParts.App.ViewModels
{
    /// <summary>
    /// View model for a label part.
    /// </summary>
    public class PartViewModel : ApplicationViewModel
    {
        private const string CONTINUOUS_FAMILY_NAME = "Continuous";
        private ICommand _previewCommand;
        private ICommand _editCommand;
        private ICommand _addToAdjustmentCommand;
        private bool _isFavorited;
        private bool _isChecked;
        private bool _isCustomPart;
        private bool _isAdded;
        public PartSource SourceOfPart { get; set; }
        /// <summary>
        /// While true, setting IsFavorited only stores the flag and raises change notification, so
        /// restoring a stored value does not add or remove the favourite in PartListManager again.
        /// </summary>
        public bool IsLoadingParts { get; set; }

        /// <summary>
        /// A blank part gets a fresh random id; RelatedParts is not assigned here and stays null,
        /// unlike in the other constructors.
        /// </summary>
        public PartViewModel()
        {
            Model = new LabelPartInfo(GetUniqueId());
            SourceOfPart = PartSource.BlankPart;
        }

        public PartViewModel(LabelPartInfo partInfo)
            : this(partInfo, true, partInfo.Id)
        {
        }

        /// <summary>
        /// Takes an explicit id in place of partInfo.Id; Clone passes a new Guid through here so
        /// the copy has its own identity.
        /// </summary>
        public PartViewModel(LabelPartInfo partInfo, Guid ModelId)
            : this(partInfo, true, ModelId)
        {
        }

        public PartViewModel(LabelPartInfo partInfo, bool loadRelatedParts)
            : this(partInfo, loadRelatedParts, partInfo.Id)
        {
        }

        private PartViewModel(LabelPartInfo partInfo, bool loadRelatedParts, Guid ModelId)
        {
            // The view model keeps this new LabelPartInfo, built from ModelId and partInfo, not
            // the instance the caller passed.
            partInfo = new LabelPartInfo(ModelId, partInfo);
            Model = partInfo;
            SourceOfPart = PartSource.BlankPart;
            // The list must exist before LoadSearchableRelatedParts adds to it, and it stays empty
            // when loadRelatedParts is false.
            RelatedParts = new List<PartViewModel>();

            if (!loadRelatedParts)
            {
                return;
            }

            LoadSearchableRelatedParts(Model.RelatedParts);
        }

        public List<PartViewModel> RelatedParts { get; private set; }

        public string PartName => Model.Name;

        public ICommand PreviewCommand
        {
            get
            {
                return _previewCommand;
            }

            set
            {
                if (Equals(value, _previewCommand))
                {
                    return;
                }

                _previewCommand = value;
                RaisePropertyChanged(nameof(PreviewCommand));
            }
        }

        public ICommand EditCommand
        {
            get
            {
                return _editCommand;
            }

            set
            {
                if (Equals(value, _editCommand))
                {
                    return;
                }

                _editCommand = value;
                RaisePropertyChanged(nameof(EditCommand));
            }
        }

        public ICommand AddToAdjustmentCommand
        {
            get
            {
                return _addToAdjustmentCommand;
            }

            set
            {
                if (Equals(value, _addToAdjustmentCommand))
                {
                    return;
                }

                _addToAdjustmentCommand = value;
                RaisePropertyChanged(nameof(AddToAdjustmentCommand));
            }
        }

        /// <summary>
        /// Model values are in part units; FormatNumber converts them to UnitOfMeasure before
        /// formatting.
        /// </summary>
        public string Height => FormatNumber(Model.Height);

        public string Width => FormatNumber(Model.Width);

        public string PartType
        {
            get
            {
                if (Model == null)
                {
                    return string.Empty;
                }

                if (Model.FamilyInfo == null)
                {
                    return string.Empty;
                }

                return Model.FamilyInfo.DisplayName;
            }
        }

        public LabelPartInfo Model { get; private set; }

        /// <summary>
        /// Returns Guid.Empty when there is no model, while Height, Width, Columns and Rows read
        /// Model directly.
        /// </summary>
        public Guid Id => Model == null ? Guid.Empty : Model.Id;

        public bool IsFavorited
        {
            get { return _isFavorited; }
            set
            {
                if (!IsLoadingParts)
                {
                    // PartListManager is called only when the value actually changes, but
                    // PropertyChanged is raised on every set.
                    if (value && !IsFavorited)
                    {
                        PartListManager.AddFavoritePart(Model);
                    }
                    if (!value && IsFavorited)
                    {
                        PartListManager.RemoveFavoritePart(Model);
                    }
                }
                _isFavorited = value;
                RaisePropertyChanged(nameof(IsFavorited));
            }
        }

        public bool IsChecked
        {
            get
            {
                return _isChecked;
            }

            set
            {
                if (value == _isChecked)
                {
                    return;
                }

                _isChecked = value;
                RaisePropertyChanged(nameof(IsChecked));
            }
        }

        public int Columns => Model.ColumnsPerSheet;

        public int Rows => Model.RowsPerSheet;

        public bool IsCustomPart
        {
            get { return _isCustomPart; }
            set
            {
                if (value.Equals(_isCustomPart))
                {
                    return;
                }
                _isCustomPart = value;
                RaisePropertyChanged(nameof(IsCustomPart));
            }
        }

        public bool IsAdded
        {
            get { return _isAdded; }
            set
            {
                if (value.Equals(_isAdded))
                {
                    return;
                }
                _isAdded = value;
                RaisePropertyChanged(nameof(IsAdded));
            }
        }

        public string AddStatusText
        {
            get
            {
                return LocalizedResources.PartAdjustments_Add;
            }
        }

        /// <summary>
        /// Tells the UI to re-request all of the properties of this part.
        /// </summary>
        public void Refresh()
        {
            // Only the properties derived from Model are re-raised; commands, flags and Id are
            // not.
            OnPropertyChanged(() => PartName);
            OnPropertyChanged(() => Width);
            OnPropertyChanged(() => Height);
            OnPropertyChanged(() => PartType);
            OnPropertyChanged(() => Columns);
            OnPropertyChanged(() => Rows);
        }

        /// <summary>
        /// Creates a deep copy of this part.
        /// </summary>
        /// <returns>The cloned part.</returns>
        public PartViewModel Clone()
        {
            // Clones the model, gives it a new Guid, and keeps the source. It is marked custom,
            // and its related parts are rebuilt from the cloned model.
            var clone = new PartViewModel(Model.Clone(), GetUniqueId()){SourceOfPart = SourceOfPart, IsCustomPart = true};
            return clone;
        }

        /// <summary>
        /// Re-creates the model of this view model.
        /// </summary>
        /// <param name="model">The new model.</param>
        public void ReplaceModel(LabelPartInfo model)
        {
            // RelatedParts is not rebuilt here, so it still reflects the previous model.
            Model = model;
            Refresh();
        }

        private Guid GetUniqueId()
        {
            return Guid.NewGuid();
        }

        private void LoadSearchableRelatedParts(IList<RelatedPart> relatedParts)
        {
            foreach (var rp in relatedParts)
            {
                // Each related entry becomes a clone of this part, keeping this part's sizes and
                // layout, with only its name and DefaultYNumber overwritten. Passing false stops
                // the related parts of these children from being built, so nesting ends at one
                // level.
                var replacementModel = new PartViewModel(Model.Clone(), false);
                replacementModel.IsCustomPart = false;
                replacementModel.Model.Name = rp.PartName;
                replacementModel.Model.DefaultYNumber = rp.YNumber;
                RelatedParts.Add(replacementModel);
            }
        }

        /// <summary>
        /// Formats the double to a string
        /// </summary>
        /// <param name="value">The value in part units.</param>
        /// <returns>The formatted string</returns>
        private string FormatNumber(double value)
        {
            // Inches show one decimal and other units show three. For example, 1.24 shows as "1.2"
            // in inches and 12.3456 as "12.346" otherwise.
            string format = "F3";
            if (UnitOfMeasure == RulerUnit.Inches)
            {
                format = "F1";
            }

            var dimensionInUnits = value.FromPartUnits(UnitOfMeasure);

            // Only values with a fractional part use the fixed format. A whole value such as 5
            // falls through to the plain ToString and shows "5" rather than "5.000". Negative
            // values keep a negative remainder, which also counts as non-zero.
            if((dimensionInUnits % 1).CompareTo(0) != 0)
            {
                return dimensionInUnits.ToString(format, CultureInfo.CurrentUICulture);
            }

            //Returns whole number
            //For example, 2.0000000000000000 will give 2
            return dimensionInUnits.ToString(CultureInfo.CurrentUICulture);

        }
    }
}
