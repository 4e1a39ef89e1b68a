using System;

using TORVOVO.ManageParts.App.Resources;

using PrintEngine.LabelEditor;
using PrintEngine.LabelPartsDB;

namespace TORVOVO.ManageParts.App.ViewModels
{
    /// <summary>
    /// A view model for displaying part zone details.
    /// </summary>
    public class PartZoneDetailViewModel : ApplicationViewModel
    {
        private string _partZoneNumber;
        private Guid _partZoneId;
        private string _partZoneName;
        private double? _cornerRadius;
        private bool _cornerRadiusIsEnabled;
        private double? _width;
        private double? _length;
        private ZoneType? _selectedType;
        private ZoneShape? _selectedShape;
        private double? _offsetX;
        private double? _offsetY;
        private bool _showZoneError;
        private bool _isUsingManualDimensions;

        /// <summary>
        /// Initializes a new instance of the <see cref="PartZoneDetailViewModel"/> class.
        /// </summary>
        /// <param name="model">The model.</param>
        public PartZoneDetailViewModel(LabelZoneInfo model)
        {
            // LoadFrom runs the property setters, so loading raises the same modification
            // notifications as user edits.
            LoadFrom(model);
        }

        /// <summary>
        /// This parameterless constructor leaves every value null or default until the caller sets
        /// them.
        /// </summary>
        public PartZoneDetailViewModel() { }

        /// <summary>
        /// Loads the information in the given model into this view model.
        /// </summary>
        /// <param name="model">The model to load.</param>
        private void LoadFrom(LabelZoneInfo model)
        {
            PartZoneId = model.Id;
            PartZoneName = model.Name;
            // Part units are converted to the current unit of measure and rounded to DecimalLimit
            // places, so the editor shows values in the chosen unit. Writing them back would need
            // the reverse conversion.
            CornerRadius = Math.Round(model.CornerRadius.FromPartUnits(UnitOfMeasure), DecimalLimit);
            Width = Math.Round(model.Width.FromPartUnits(UnitOfMeasure), DecimalLimit);
            // The model's Height appears in this view model as Length.
            Length = Math.Round(model.Height.FromPartUnits(UnitOfMeasure), DecimalLimit);
            OffsetX = Math.Round(model.OffsetX.FromPartUnits(UnitOfMeasure), DecimalLimit);
            OffsetY = Math.Round(model.OffsetY.FromPartUnits(UnitOfMeasure), DecimalLimit);
            SelectedShape = model.Shape;
            SelectedType = model.ZoneType;
        }

        /// <summary>
        /// Gets the part zone translation.
        /// </summary>
        /// <value>
        /// The part zone translation.
        /// </value>
        public string PartZoneTranslation => LocalizedResources.ZonePrefix + " " + PartZoneNumber;

        /// <summary>
        /// Gets or sets the part zone number.
        /// </summary>
        /// <value>
        /// The part zone number.
        /// </value>
        public string PartZoneNumber
        {
            get { return _partZoneNumber; }
            set
            {
                // A zone number that has not changed raises nothing.
                if (value == _partZoneNumber)
                {
                    return;
                }

                _partZoneNumber = value;
                // Only the dependent PartZoneTranslation is raised, because the number is shown
                // through the translation text.
                RaisePropertyChanged(nameof(this.PartZoneTranslation));
            }
        }

        public bool IsNotPredefinedZone { get; set; }

        /// <summary>
        /// Gets or sets the part zone id.
        /// </summary>
        /// <value>
        /// The part zone id.
        /// </value>
        public Guid PartZoneId
        {
            get { return _partZoneId; }
            set
            {
                _partZoneId = value;
                // This setter has no equality check, so it raises a modification on every
                // assignment, even one with the same value.
                RaiseModification(() => PartZoneId);
            }
        }

        /// <summary>
        /// Gets or sets the name of the part zone.
        /// </summary>
        /// <value>
        /// The name of the part zone.
        /// </value>
        public string PartZoneName
        {
            get { return _partZoneName; }
            set 
            { 
                _partZoneName = value;
                RaiseModification(() => PartZoneName);
                // The translation is raised here as well, because it is raised whenever the name
                // is set.
                RaisePropertyChanged(nameof(this.PartZoneTranslation));
            }
        }

        /// <summary>
        /// Gets or sets the corner radius of the zone.
        /// </summary>
        /// <value>
        /// The corner radius of the zone.
        /// </value>
        public double? CornerRadius
        {
            get { return _cornerRadius; }
            set
            {
                _cornerRadius = value;
                RaiseModification(() => CornerRadius);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the corner radius textbox is enabled.
        /// </summary>
        /// <value>
        ///   <c>true</c> if the corner radius textbox is enabled; otherwise, <c>false</c>.
        /// </value>
        public bool CornerRadiusIsEnabled
        {
            get { return _cornerRadiusIsEnabled; }
            set  
            { 
                _cornerRadiusIsEnabled = value;
                RaiseModification(() => CornerRadiusIsEnabled);
            }
        }

        /// <summary>
        /// Gets or sets the width of the zone.
        /// </summary>
        /// <value>
        /// The width of the zone.
        /// </value>
        public double? Width 
        {
            get { return _width; }
            set
            {
                _width = value;
                RaiseModification(() => Width);
            }
        }

        /// <summary>
        /// Gets or sets the length of the zone.
        /// </summary>
        /// <value>
        /// The length of the zone.
        /// </value>
        public double? Length 
        {
            get { return _length; }
            set
            {
                _length = value;
                RaiseModification(() => Length);
            }
        }

        /// <summary>
        /// Gets or sets the selected zone type.
        /// </summary>
        /// <value>
        /// The selected zone type.
        /// </value>
        public ZoneType? SelectedType 
        {
            get { return _selectedType; }
            set 
            {
                // The value is compared first, so re-selecting the current type raises no
                // modification.
                if (value == _selectedType)
                {
                    return;
                }

                _selectedType = value;
                RaiseModification(() => SelectedType);
            }
        }

        /// <summary>
        /// Gets or sets the selected zone shape.
        /// </summary>
        /// <value>
        /// The selected zone shape.
        /// </value>
        public ZoneShape? SelectedShape 
        {
            get { return _selectedShape; }
            set
            {
                if (value == _selectedShape)
                {
                    return;
                }

                _selectedShape = value;
                // A shape change raises a modification for SelectedType, not for SelectedShape.
                RaiseModification(() => SelectedType);
            }
        }

        /// <summary>
        /// Gets or sets the offset x of the zone.
        /// </summary>
        /// <value>
        /// The offset x of the zone.
        /// </value>
        public double? OffsetX
        {
            get { return _offsetX; }
            set
            {
                // The Nullable Equals call treats two nulls as equal, so clearing an already-empty
                // offset raises nothing.
                if (value.Equals(_offsetX))
                {
                    return;
                }
                _offsetX = value;
                // Offsets raise both a plain property change and a modification, while most other
                // fields raise only a modification.
                RaisePropertyChanged(nameof(OffsetX));
                RaiseModification(() => OffsetX);
            }
        }

        /// <summary>
        /// Gets or sets the offset y of the zone.
        /// </summary>
        /// <value>
        /// The offset y of the zone.
        /// </value>
        public double? OffsetY
        {
            get { return _offsetY; }
            set
            {
                if (value.Equals(_offsetY))
                {
                    return;
                }
                _offsetY = value;
                RaisePropertyChanged(nameof(OffsetY));
                RaiseModification(() => OffsetY);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [show zone error].
        /// </summary>
        /// <value>
        /// <c>true</c> if [show zone error]; otherwise, <c>false</c>.
        /// </value>
        public bool ShowZoneError
        {
            get { return _showZoneError; }
            set 
            { 
                _showZoneError = value;
                // An empty property name tells WPF that every property may have changed, so all
                // bindings on this view model refresh. This lets the error display update
                // everywhere.
                RaisePropertyChanged(string.Empty);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the zone is using manual dimensions.
        /// </summary>
        /// <value>
        ///   <c>true</c> if the zone is using manual dimensions; otherwise, <c>false</c>.
        /// </value>
        public bool IsUsingManualDimensions
        {
            get { return _isUsingManualDimensions; }
            set 
            { 
                _isUsingManualDimensions = value;
                RaiseModification(() => IsUsingManualDimensions);
            }
        }
    }
}
