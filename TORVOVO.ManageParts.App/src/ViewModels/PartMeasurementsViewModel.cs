/*
 * Holds a part's sheet layout as nullable values the user edits: size, liner width, margins, gaps,
 * grid, rotation, orientation and sidedness. Each setter returns early on an unchanged value and
 * otherwise raises a modification notice, sometimes also for dependent properties. Width and
 * Length setters also update the first zone in PartZones and switch the zone tab on or off.
 * Validation runs two ways: the indexer gives short inline markers per field, and Validate adds
 * localized messages to the base errors. LoadFrom fills everything from a LabelPartInfo, so
 * PartZones must be assigned before it is called, because the Width and Length setters use it
 * without a null check.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq.Expressions;
using PrintEngine.LabelPartsDB;
using System.Linq;
using TORVOVO.Common;
using TORVOVO.Common.Components.Extensions;
using TORVOVO.ManageParts.App.Resources;

namespace TORVOVO.ManageParts.App.ViewModels
{
    /// <summary>
    /// Edits a part's measurements in the user's unit of measure and keeps the first zone's size in
    /// step with Width and Length.
    /// </summary>
    public class PartMeasurementsViewModel : SelectableCommandViewModel
    {
        /// <summary>
        /// Zone editor shared with this view model; Width and Length push their values and the
        /// first zone's size into it.
        /// </summary>
        public PartZonesViewModel PartZones { get; set; }

        public PartMeasurementsViewModel()
          : base("Measurements", "MeasurementsTab")
        {
            // Without application settings the view model stays unset: no orientations and no
            // defaults.
            if (ApplicationSettings == null)
                return;

            // Landscape is listed first, so it becomes the default selection below.
            Orientations = new ObservableCollection<LabelOutputOrientation>
        {
          LabelOutputOrientation.Landscape,
          LabelOutputOrientation.Portrait
        };

            // Defaults describe a single label per sheet with no gaps, margins or rotation.
            Rows = 1;
            // Each default goes through its setter: the fields start as null, so every assignment
            // here differs and raises a modification notice.
            Columns = 1;
            VerticalGap = 0;
            HorizontalGap = 0;
            RotationDegrees = 0;
            LeftMargin = 0;
            TopMargin = 0;

            // With the list above this picks Landscape.
            SelectedOrientation = Orientations.First();
        }

        /// <summary>
        /// Null means the user has entered no value. Validation reports missing Width and Length
        /// but treats missing margins, gaps and liner width as 0.
        /// </summary>
        private double? _linerWidth;
        private double? _width;
        private double? _length;

        private LabelOutputOrientation _selectedOrientation;
        private bool _isDoubleSided;
        private double? _leftMargin;
        private double? _topMargin;
        private int? _columns;
        private int? _rows;
        private double? _verticalGap;
        private double? _horizontalGap;
        private double? _rotationDegrees;

        private EditingPartType _editingPartType;

        public double? LinerWidth
        {
            get { return _linerWidth; }
            set
            {
                // Lifted == on nullables treats two nulls as equal, so clearing an already empty
                // value raises nothing.
                if (value == _linerWidth)
                    return;

                _linerWidth = value;

                RaiseModification(() => LinerWidth);
            }
        }

        public double? Width
        {
            get { return _width; }
            set
            {
                // Nullable Equals is true for two nulls and for equal values, so neither re-runs
                // the zone update.
                if (value.Equals(_width))
                    return;

                // The zone is updated after the field is set because ApplyLabelDimensionToPartZone
                // reads Width; PartZones must already be assigned or this throws.
                _width = value;
                ApplyLabelDimensionToPartZone();
                // Assigned after the zone update, so PartZones gets the new width even when the
                // first zone is manual or predefined and keeps its own size.
                PartZones.PartMeasurementWidth = value;

                RaiseModification(() => Width);
                // LinerWidth is re-raised because its validity depends on Width, LeftMargin and
                // HorizontalGap.
                RaiseModification(() => LinerWidth);
            }
        }

        public double? Length
        {
            get { return _length; }
            set
            {
                if (value.Equals(_length))
                    return;

                _length = value;
                ApplyLabelDimensionToPartZone();
                // Length changes do not re-raise LinerWidth, because the liner check uses only
                // widths, margin and horizontal gap.
                PartZones.PartMeasurementLength = value;
                RaiseModification(() => Length);
            }
        }

        public IEnumerable<LabelOutputOrientation> Orientations { get; set; }

        public LabelOutputOrientation SelectedOrientation
        {
            get { return _selectedOrientation; }
            set
            {
                if (value == _selectedOrientation)
                    return;

                _selectedOrientation = value;

                RaiseModification(() => SelectedOrientation);
            }
        }

        public bool IsDoubleSided
        {
            get { return _isDoubleSided; }
            set
            {
                if (value.Equals(_isDoubleSided))
                    return;

                _isDoubleSided = value;

                RaiseModification(() => IsDoubleSided);
            }
        }

        public double? LeftMargin
        {
            get { return _leftMargin; }
            set
            {
                if (value.Equals(_leftMargin))
                    return;

                _leftMargin = value;

                RaiseModification(() => LeftMargin);
                // Left margin is part of the liner width sum, so the liner field's error state is
                // refreshed too.
                RaiseModification(() => LinerWidth);

            }
        }

        public double? TopMargin
        {
            get { return _topMargin; }
            set
            {
                if (value.Equals(_topMargin))
                    return;

                _topMargin = value;

                RaiseModification(() => TopMargin);
            }
        }

        public int? Columns
        {
            get { return _columns; }
            set
            {
                if (value.Equals(_columns))
                    return;

                _columns = value;

                RaiseModification(() => Columns);
            }
        }

        public int? Rows
        {
            get { return _rows; }
            set
            {
                if (value.Equals(_rows))
                    return;

                _rows = value;

                RaiseModification(() => Rows);
            }
        }

        public double? VerticalGap
        {
            get { return _verticalGap; }
            set
            {
                if (value.Equals(_verticalGap))
                    return;

                _verticalGap = value;

                RaiseModification(() => VerticalGap);
            }
        }

        public double? HorizontalGap
        {
            get { return _horizontalGap; }
            set
            {
                if (value.Equals(_horizontalGap))
                    return;

                _horizontalGap = value;

                RaiseModification(() => HorizontalGap);
                // Same reason as LeftMargin: the gap is added to the width the liner must exceed.
                RaiseModification(() => LinerWidth);

            }
        }

        public double? RotationDegrees
        {
            get { return _rotationDegrees; }
            set
            {
                if (value.Equals(_rotationDegrees))
                    return;

                _rotationDegrees = value;

                RaiseModification(() => RotationDegrees);
            }
        }

        /// <summary>
        /// Only stored and announced here; nothing in this class reads it.
        /// </summary>
        public EditingPartType EditingPartType
        {
            get
            {
                return _editingPartType;
            }
            set
            {
                if (value == _editingPartType)
                    return;

                _editingPartType = value;

                RaiseModification(() => EditingPartType);
            }
        }
        #region Validation Methods

        /// <summary>
        /// Inline errors return only a field name as a marker; localized messages come from
        /// GetValidationErrors.
        /// </summary>
        public override string this[string columnName]
        {
            get
            {
                // When inline errors are off, every field reports no error, even if it is empty or
                // invalid.
                if (!ShowInlineErrors)
                    return string.Empty;

                if (columnName == "Width")
                {
                    if (!Width.HasValue)
                        return "Width";

                    return string.Empty;
                }
                if (columnName == "Length")
                {
                    if (!Length.HasValue)
                        return "Length";

                    return string.Empty;
                }
                if (columnName == "LinerWidth")
                {
                    // A missing liner width and one that is too narrow both give the same marker,
                    // so the view cannot tell them apart.
                    if (!LinerWidth.HasValue)
                        return "Liner Width";

                    if (!IsLinerWidthHigherThanOtherWidths())
                        return "Liner Width";

                    return string.Empty;
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Ignores ShowInlineErrors. Example: with every value null the liner test is 0 &gt; 0,
        /// false, so three messages come back: liner width, width, length.
        /// </summary>
        protected string[] GetValidationErrors()
        {
            var errors = new List<string>();

            // A missing liner width counts as 0 and fails whenever width, margin and gap add up to
            // 0 or more.
            if (!IsLinerWidthHigherThanOtherWidths())
                errors.Add(LocalizedResources.PartMeasurements_LinerWidth);

            if (IsEmpty(Width))
                errors.Add(LocalizedResources.DataGrid_ColumnTitle_PartWidth);

            if (IsEmpty(Length))
                errors.Add(LocalizedResources.PartMeasurements_Length);

            return errors.ToArray();
        }

        /// <summary>
        /// Missing values count as 0. Example: width 50, left margin 2, gap 3 needs a liner width
        /// above 55; exactly 55 fails.
        /// </summary>
        private bool IsLinerWidthHigherThanOtherWidths()
        {
            return LinerWidth.GetValueOrDefault() >
                   Width.GetValueOrDefault() +
                   LeftMargin.GetValueOrDefault() +
                   HorizontalGap.GetValueOrDefault();
        }

        private static bool IsEmpty(double? value)
        {
            return !value.HasValue;
        }

        #endregion

        /// <summary>
        /// Base errors come first, then this view model's messages in the order GetValidationErrors
        /// adds them.
        /// </summary>
        public override string[] Validate()
        {
            var errors = base.Validate().ToList();

            errors.AddRange(GetValidationErrors());

            return errors.ToArray();
        }

        /// <summary>
        /// Part units are converted to the current unit and rounded to DecimalLimit. Width is set
        /// after Length, so the zone update sees both values.
        /// </summary>
        public void LoadFrom(LabelPartInfo model)
        {
            // Each length is converted from part units to the current unit and then rounded.
            // Margins go in before the size, so the zone update reads the new size values and not
            // stale margins.
            TopMargin = Math.Round(model.MarginTop.FromPartUnits(UnitOfMeasure), DecimalLimit);
            LeftMargin = Math.Round(model.MarginLeft.FromPartUnits(UnitOfMeasure), DecimalLimit);
            // When Length is set, the zone update still sees the old Width, which may be null and
            // turn the tab off for a moment; the Width line below runs the check again.
            Length = Math.Round(model.Height.FromPartUnits(UnitOfMeasure), DecimalLimit);
            Width = Math.Round(model.Width.FromPartUnits(UnitOfMeasure), DecimalLimit);
            HorizontalGap = Math.Round(model.GapHorizontal.FromPartUnits(UnitOfMeasure), DecimalLimit);
            VerticalGap = Math.Round(model.GapVertical.FromPartUnits(UnitOfMeasure), DecimalLimit);
            // Set after Width, LeftMargin and HorizontalGap, so the liner field is checked against
            // the values just loaded.
            LinerWidth = Math.Round(model.WebWidth.FromPartUnits(UnitOfMeasure), DecimalLimit);
            IsDoubleSided = model.IsDoubleSided;
            SelectedOrientation = model.OutputOrientation;
            // Rotation, orientation, sidedness and grid counts are copied as they are, with no
            // unit conversion.
            RotationDegrees = model.Rotation;
            Columns = model.ColumnsPerSheet;
            Rows = model.RowsPerSheet;
        }

        /// <summary>
        /// Only the first zone follows the label size, and only while it is not manual and not
        /// predefined. The zone tab is enabled only when both Width and Length are above zero.
        /// </summary>
        private void ApplyLabelDimensionToPartZone()
        {
            // Returns without touching IsZoneTabEnabled, so the tab keeps whatever state it had.
            if (PartZones == null ||
                PartZones.PartZonesList == null)
                return;

            var shouldEnableZoneEditor = false;
            var changePartZoneDimensions = false;
            // An empty zone list leaves both flags false, so the tab is disabled.
            if (PartZones.PartZonesList.Any())
            {
                // Only this first zone is resized; the others keep their own dimensions.
                var generated = PartZones.PartZonesList.First();

                if (Width.HasValue)
                {
                    if (Width.Value > 0)
                    {
                        if (!generated.IsUsingManualDimensions &&
                            generated.IsNotPredefinedZone)
                        {
                            generated.Width = Width;
                        }
                        // This flag records a positive width, and the one below a positive length;
                        // the tab needs both.
                        shouldEnableZoneEditor = true;
                    }
                }
                if (Length.HasValue)
                {
                    if (Length.Value > 0)
                    {
                        if (!generated.IsUsingManualDimensions &&
                            generated.IsNotPredefinedZone)
                        {
                            generated.Length = Length;
                        }
                        // Example: Width 50 and Length 0 set only the width flag, so the tab is
                        // disabled, and the first zone's length is not overwritten with 0.
                        changePartZoneDimensions = true;
                    }
                }
            }
            if (shouldEnableZoneEditor && changePartZoneDimensions)
            {
                PartZones.IsZoneTabEnabled = true;
                // Refreshes the zone details for whichever zone is currently selected, which need
                // not be the first one that was resized.
                PartZones.UpdateZoneInformation(PartZones.SelectedPartZone);
            }
            else
                PartZones.IsZoneTabEnabled = false;
        }
    }
}
