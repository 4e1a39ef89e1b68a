/*
 * Edits the zones of one label part. Each zone is a PartZoneDetailViewModel in _partZonesList and
 * a LabelZoneInfo in Model.Zones, and the two are paired by id. The view binds to proxy properties
 * that read and write the selected zone and then replace its LabelZoneInfo in the model.
 * Construction builds the list from stored zones or from a single default zone, selects the first
 * one, then creates the commands. Adding, deleting and moving change the list and the model
 * together, and moving rebuilds Model.Zones in list order. Validation checks the selected zone
 * through the proxies and marks each zone that has an empty field.
 */
using TORVOVO.Common.Systems;
using TORVOVO.Core.Services.Diagnostics;
using TORVOVO.Core.Services.Rendering.Printing;
using TORVOVO.ManageParts.App.Extensions;
using TORVOVO.ManageParts.App.Helpers;
using TORVOVO.ManageParts.App.Resources;
using TORVOVO.ManageParts.App.Services;
using TORVOVO.ManageParts.App.SharedControls;
using TORVOVO.Presentation;
using PrintEngine.LabelPartsDB;
using Prism.Commands;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace TORVOVO.ManageParts.App.ViewModels
{
    public class PartZonesViewModel : SelectableCommandViewModel
    {
        private PartZoneDetailViewModel _selectedPartZone;
        private ICommand _partZonesOrderInformationCommand;
        private ICommand _addPartZoneCommand;
        private ICommand _deletePartZoneCommand;
        private ICommand _moveZoneUpCommand;
        private ICommand _moveZoneDownCommand;
        private IEnumerable<ZoneType> _types;
        private IEnumerable<ZoneShape> _shapes;
        private bool _decimalUpDownIsEnabled;
        private bool _isZoneTabEnabled;
        private ICommand _partZonesInformationCommand;
        /// <summary>
        /// Zones in display order. It starts with at least one entry, and whenever an item is moved
        /// its order is written into Model.Zones.
        /// </summary>
        private readonly ObservableCollection<PartZoneDetailViewModel> _partZonesList;

        public LabelPartInfo Model { get; set; }
        public PartZoneDetailViewModel SelectedPartZone
        {
            get => _selectedPartZone;
            set
            {
                // Null and the current zone are ignored, so selecting the same zone again (as
                // MoveItem does) does not reload the proxies. Otherwise the field is set first,
                // because UpdateZoneInformation writes through the proxies, and they all read
                // SelectedPartZone.
                if (value == _selectedPartZone || value == null) return;
                _selectedPartZone = value;
                UpdateZoneInformation(SelectedPartZone);
                OnPropertyChanged(() => SelectedPartZone);
                RaisePropertyChanged("SelectedPartZone");
            }
        }

        public ICommand PartZonesOrderInformationCommand
        {
            get => _partZonesOrderInformationCommand;
            set
            {
                if (object.Equals(value, _partZonesOrderInformationCommand))
                    return;
                _partZonesOrderInformationCommand = value;
                this.RaisePropertyChanged("PartZonesOrderInformationCommand");
            }
        }

        public ICommand AddPartZoneCommand
        {
            get => _addPartZoneCommand;
            set
            {
                if (object.Equals(value, _addPartZoneCommand))
                    return;
                _addPartZoneCommand = value;
                this.RaisePropertyChanged("AddPartZoneCommand");
            }
        }

        public ICommand DeletePartZoneCommand
        {
            get => _deletePartZoneCommand;
            set
            {
                if (object.Equals(value, _deletePartZoneCommand))
                    return;
                _deletePartZoneCommand = value;
                this.RaisePropertyChanged("DeletePartZoneCommand");
            }
        }

        public ICommand MoveZoneUpCommand
        {
            get => _moveZoneUpCommand;
            set
            {
                if (object.Equals(value, _moveZoneUpCommand))
                    return;
                _moveZoneUpCommand = value;
                this.RaisePropertyChanged("MoveZoneUpCommand");
            }
        }

        public ICommand MoveZoneDownCommand
        {
            get => _moveZoneDownCommand;
            set
            {
                if (object.Equals(value, _moveZoneDownCommand))
                    return;
                _moveZoneDownCommand = value;
                this.RaisePropertyChanged("MoveZoneDownCommand");
            }
        }

        public IEnumerable<ZoneType> Types
        {
            get => _types;
            set
            {
                if (object.Equals(value, _types))
                    return;
                _types = value;
                this.RaisePropertyChanged("Types");
            }
        }
        /// <summary>
        /// Like the proxies below, this reads and writes SelectedPartZone without a null check, so
        /// a zone must be selected. Each setter then rewrites the zone's LabelZoneInfo in Model and
        /// raises a modification.
        /// </summary>
        public ZoneType? SelectedType
        {
            get => SelectedPartZone.SelectedType;
            set
            {
                SelectedPartZone.SelectedType = value;
                UpdatePartZoneToModel(SelectedPartZone);
                RaiseModification(() => SelectedType);
            }
        }

        public IEnumerable<ZoneShape> Shapes
        {
            get => _shapes;
            set
            {
                if (object.Equals(value, _shapes))
                    return;
                _shapes = value;
                this.RaisePropertyChanged("Shapes");
            }
        }
        public ZoneShape? SelectedShape
        {
            get => SelectedPartZone.SelectedShape;
            set
            {
                SelectedPartZone.SelectedShape = value;
                UpdatePartZoneToModel(SelectedPartZone);

                // Only a rounded rectangle keeps a corner radius. Any other shape disables the
                // radius editor and sets CornerRadius to null, which rewrites the model entry a
                // second time.
                if (value == ZoneShape.RoundedRectangle)
                {
                    DecimalUpDownIsEnabled = true;
                    SelectedPartZone.CornerRadiusIsEnabled = true;
                }
                else
                {
                    DecimalUpDownIsEnabled = false;
                    SelectedPartZone.CornerRadiusIsEnabled = false;
                    CornerRadius = null;
                }

                RaiseModification(() => SelectedShape);
            }
        }

        public double? OffsetX
        {
            get => SelectedPartZone.OffsetX;
            set
            {
                SelectedPartZone.OffsetX = value;
                UpdatePartZoneToModel(SelectedPartZone);
                RaiseModification(() => OffsetX);
            }
        }
        public double? OffsetY
        {
            get => SelectedPartZone.OffsetY;
            set
            {
                SelectedPartZone.OffsetY = value;
                UpdatePartZoneToModel(SelectedPartZone);
                RaiseModification(() => OffsetY);
            }
        }
        public double? Length
        {
            get => SelectedPartZone.Length;
            set
            {
                var oldValue = SelectedPartZone.Length;
                var newValue = value;

                // A differing value marks the zone as manually sized. Reloading the selected zone
                // writes back the same value, so selection alone does not set the flag. For
                // example, replacing 50 with 60 sets it, and replacing 50 with 50 does not.
                if (oldValue != newValue)
                {
                    SelectedPartZone.IsUsingManualDimensions = true;
                }

                SelectedPartZone.Length = value;
                UpdatePartZoneToModel(SelectedPartZone);
                RaiseModification(() => Length);
            }
        }
        public double? Width
        {
            get => SelectedPartZone.Width;
            set
            {
                var oldValue = SelectedPartZone.Width;
                var newValue = value;

                if (oldValue != newValue)
                {
                    SelectedPartZone.IsUsingManualDimensions = true;
                }

                SelectedPartZone.Width = value;
                UpdatePartZoneToModel(SelectedPartZone);
                RaiseModification(() => Width);
            }
        }

        /// <summary>
        /// Part size used as the width and length of each zone added by AddPartZone. It is set from
        /// outside; if it is null, the new zone gets an empty size, which validation then reports.
        /// </summary>
        public double? PartMeasurementLength { get; set; }

        public double? PartMeasurementWidth { get; set; }

        public double? CornerRadius
        {
            get => SelectedPartZone.CornerRadius;
            set
            {
                SelectedPartZone.CornerRadius = value;
                UpdatePartZoneToModel(SelectedPartZone);
                RaiseModification(() => CornerRadius);
            }
        }

        /// <summary>
        /// Unlike the command setters, this raises a modification even for an unchanged value.
        /// GetValidationErrors requires a corner radius only while this is true.
        /// </summary>
        public bool DecimalUpDownIsEnabled 
        {
            get => _decimalUpDownIsEnabled;
            set
            {
                _decimalUpDownIsEnabled = value;
                RaiseModification(() => DecimalUpDownIsEnabled);
            }
        }
        public bool IsZoneTabEnabled
        {
            get => _isZoneTabEnabled;
            set
            {
                _isZoneTabEnabled = value;
                RaiseModification(() => IsZoneTabEnabled);
            }
        }

        public ICommand PartZonesInformationCommand
        {
            get { return _partZonesInformationCommand; }
            set
            {
                if (object.Equals(value, _partZonesInformationCommand))
                    return;
                _partZonesInformationCommand = value;
                this.RaisePropertyChanged("PartZonesInformationCommand");
            }
        }

        public IEnumerable<PartZoneDetailViewModel> PartZonesList
        {
            get { return _partZonesList; }
        }

        /// <summary>
        /// Pushes the zone's own values back through the proxies so bound controls refresh, and
        /// each assignment also rewrites the model entry. Order matters: for a shape other than a
        /// rounded rectangle, the shape step nulls the zone's CornerRadius, so the next line reads
        /// null. Because selectedPartZone is the selected zone itself, Width and Length are written
        /// back unchanged.
        /// </summary>
        public void UpdateZoneInformation(PartZoneDetailViewModel selectedPartZone)
        {
            // Update Zone Tab Information
            SelectedType = selectedPartZone.SelectedType;
            // A zone without a shape is given Rectangle here, and that shape is stored both on the
            // zone and in the model.
            SelectedShape = selectedPartZone.SelectedShape ?? ZoneShape.Rectangle;
            CornerRadius = selectedPartZone.CornerRadius;
            Width = selectedPartZone.Width;
            Length = selectedPartZone.Length;
            OffsetX = selectedPartZone.OffsetX;
            OffsetY = selectedPartZone.OffsetY;
        }
        /// <summary>
        /// Next number to give a zone, starting at 1. Each created zone takes it and increments it,
        /// and deleting a zone never lowers it. For example, three stored zones are numbered 1 to 3
        /// and leave it at 4.
        /// </summary>
        public int CurrentZoneIndex = 1;

        public PartZonesViewModel(LabelPartInfo model) : base("Zones", "ZonesTab")
        {
            // Model is set first because the default-zone branch of
            // CreateLabelPartZonesFromExistingPart adds to Model rather than to its argument.
            Model = model;

            // Set Types options

            Types = new ObservableCollection<ZoneType>() { ZoneType.Standard, ZoneType.MatrixCode5x5, };

            // Set Shape options

            Shapes = new ObservableCollection<ZoneShape>() { ZoneShape.Rectangle, ZoneShape.Circle, ZoneShape.RoundedRectangle };

            // The returned list has at least one entry, so index 0 exists. Selecting it loads the
            // proxies before the commands are created.
            _partZonesList = CreateLabelPartZonesFromExistingPart(model);

            // Set initial selected zone

            SelectedPartZone = _partZonesList[0];

            InitializeCommands();

            var test = ApplicationSettings;
        }

        /// <summary>
        /// Creates a list of predefined PartZoneDetailViewModel if the Label Part has stored zones
        /// Otherwise creates a new PartZone with the Entire Label's Length and Width 
        /// </summary>
        /// <param name="labelPartInfo"></param>
        /// <returns></returns>
        public ObservableCollection<PartZoneDetailViewModel> CreateLabelPartZonesFromExistingPart(LabelPartInfo labelPartInfo)
        {
            ObservableCollection<PartZoneDetailViewModel> partZoneViewModels = new ObservableCollection<PartZoneDetailViewModel>();

            // If there are zones associated with the model, add these to the collection using LabelZoneInfo model
            if (labelPartInfo.Zones.Count > 0)
            {
                // zoneIndex tracks the position in the new list, while CurrentZoneIndex numbers
                // the zones from 1. Stored names are replaced by the prefix and the number, so a
                // part with two zones yields numbers 1 and 2.
                var zoneIndex = 0;

                // Creates a PartZoneDetailViewModel for each LabelZoneInfo model associated with part
                foreach (LabelZoneInfo labelZoneInfo in labelPartInfo.Zones)
                {
                    partZoneViewModels.Add(new PartZoneDetailViewModel(labelZoneInfo));
                    partZoneViewModels[zoneIndex].PartZoneName = LocalizedResources.ZonePrefix + " " + CurrentZoneIndex;
                    partZoneViewModels[zoneIndex].PartZoneNumber = CurrentZoneIndex.ToString();
                    CurrentZoneIndex++;
                    zoneIndex++;
                }
            }
            // Otherwise, create a new LabelZoneInfo model for the Label Part, add it to the part, and create a PartZoneDetailViewModel
            else
            {
                // Calling constructor for LabelZoneInfo with predefined default values
                LabelZoneInfo labelZone = new LabelZoneInfo(
                    GetUniqueId(),
                    LocalizedResources.ZonePrefix + " " + CurrentZoneIndex,
                    labelPartInfo.Id)
                {
                    Height = labelPartInfo.Height,
                    Shape = ZoneShape.Circle,
                    ZoneType = ZoneType.Standard,
                    Width = labelPartInfo.Width,
                    CornerRadius = 0,
                    OffsetX = 0,
                    OffsetY = 0
                };

                // The default zone is a circle at offset 0 that spans the whole part height and
                // width. Its PartZoneId is set to the new LabelZoneInfo id so that later proxy
                // edits find it in Model.Zones.
                partZoneViewModels.Add(new PartZoneDetailViewModel(labelZone)
                {
                    PartZoneId = labelZone.Id,
                    PartZoneName = labelZone.Name,
                    IsNotPredefinedZone = true,
                    PartZoneNumber = CurrentZoneIndex.ToString(),
                });
                Model.AddZone(labelZone);

                CurrentZoneIndex++;
            }

            return partZoneViewModels;
        }


        /// <summary>
        /// Each information command opens a modal dialog of the given content type and takes its
        /// title from that content. The other four commands forward to the methods below.
        /// </summary>
        public void InitializeCommands()
        {
            PartZonesInformationCommand = new DelegateCommand(() =>
            {
                var dialog = CreateDialog<ZonesInformation>();
                dialog.Title = dialog.DialogContent.Title;
                ((TORVOVO.Presentation.IModalDialog)dialog).ShowDialog();
            });

            PartZonesOrderInformationCommand = new DelegateCommand(() =>
            {
                var dialog = CreateDialog<ZoneOrderInformation>();
                dialog.Title = dialog.DialogContent.Title;
                ((TORVOVO.Presentation.IModalDialog)dialog).ShowDialog();
            });

            AddPartZoneCommand = new DelegateCommand(() => AddPartZone());
            DeletePartZoneCommand = new DelegateCommand(() => DeletePartZone());
            MoveZoneUpCommand = new DelegateCommand((() => MoveZoneUp()));
            MoveZoneDownCommand = new DelegateCommand((() => MoveZoneDown()));
        }

        /// <summary>
        /// Order matters here. The zone is added to the list and selected while it is not yet in
        /// Model.Zones, so the proxy setters find no model entry and change nothing there.
        /// AddPartZoneToModel runs last and stores the final values.
        /// </summary>
        public void AddPartZone()
        {
            var partZone = GetDefaultPartZone();
            _partZonesList.Add(partZone);
            // The size is set on the zone before selection, so the selection reload and
            // SetDefaultZoneValues write equal values and the zone is not marked as manually
            // sized.
            partZone.Width = PartMeasurementWidth;
            partZone.Length = PartMeasurementLength;
            partZone.OffsetX = 0;
            partZone.OffsetY = 0;
            SelectedPartZone = partZone;

            SetDefaultZoneValues();

            OnPropertyChanged(() => SelectedPartZone); // Dependency on PartZone
            AddPartZoneToModel(partZone);
        }

        private void SetDefaultZoneValues()
        {
            Width = PartMeasurementWidth;
            Length = PartMeasurementLength;
            OffsetX = 0;
            OffsetY = 0;
        }

        public void DeletePartZone()
        {
            if (SelectedPartZone == null) return;
            // The model entry is removed by id before the list entry; the selection then moves to
            // the zone taking the deleted one's place, or to the last one. With no zone left it is
            // kept, as the proxy properties and Validate read it without a null check.
            DeletePartZoneToModel(SelectedPartZone);
            int deletedIndex = _partZonesList.IndexOf(SelectedPartZone);
            _partZonesList.Remove(SelectedPartZone);
            // Example: with four zones, deleting index 1 selects the zone that moved into index 1,
            // and deleting index 3 selects index 2, the new last zone.
            if (_partZonesList.Count > 0)
                SelectedPartZone = _partZonesList[Math.Min(Math.Max(deletedIndex, 0), _partZonesList.Count - 1)];
            OnPropertyChanged(() => SelectedPartZone);
        }

        public void MoveZoneUp()
        {
            MoveItem(-1);
        }

        public void MoveZoneDown()
        {
            MoveItem(1);
        }

        /// <summary>
        /// Moves the selected zone by direction: -1 moves it up and +1 moves it down. Example: with
        /// three zones and the third one selected, down gives newIndex 3, which equals Count, so
        /// nothing moves; up gives 1.
        /// </summary>
        public void MoveItem(int direction)
        {
            if (SelectedPartZone == null || _partZonesList.IndexOf(SelectedPartZone) < 0) return;
            int newIndex = this._partZonesList.IndexOf(SelectedPartZone) + direction;
            if (newIndex < 0 || object.Equals(newIndex, this._partZonesList.Count)) return;

            PartZoneDetailViewModel current = SelectedPartZone;
            if (newIndex < 0 || newIndex >= _partZonesList.Count) return;
            // Removing the zone first shortens the list, so inserting at newIndex moves it exactly
            // one step. For example, moving [A,B,C] index 0 down leaves [B,C] after removal, and
            // inserting at 1 gives [B,A,C].
            _partZonesList.Remove(SelectedPartZone);
            _partZonesList.Insert(newIndex, current);
            UpdatePartZonesAfterSorteringItems();
            // This is the same object as the current selection, so the setter returns at once and
            // the proxies are not reloaded.
            SelectedPartZone = current;
        }

        /// <summary>
        /// Replaces each model entry with a new LabelZoneInfo built from the list. As a result,
        /// Model.Zones ends in the same order as _partZonesList, and each entry's part id becomes
        /// Model.Id.
        /// </summary>
        private void UpdatePartZonesAfterSorteringItems()
        {     
            // clear existing items from model
            Model.Zones.Clear();
            foreach (PartZoneDetailViewModel partZone in _partZonesList)
            {
                AddPartZoneToModel(partZone);
            }
        }

        /// <summary>
        /// Takes the current number and then increments it. Shape and type default to the first
        /// entries of Shapes and Types (Rectangle and Standard, as set in the constructor).
        /// AddPartZoneToModel reads both with .Value, so they must have values by then.
        /// </summary>
        public PartZoneDetailViewModel GetDefaultPartZone()
        {
            var index = CurrentZoneIndex.ToString();
            CurrentZoneIndex++;

            return new PartZoneDetailViewModel()
            {
                PartZoneId = GetUniqueId(),
                PartZoneName = LocalizedResources.ZonePrefix + index,
                PartZoneNumber = index,
                SelectedShape = Shapes?.FirstOrDefault(),
                SelectedType = Types?.FirstOrDefault()
            };
        }

        /// <summary>
        /// Returns the inline error text for each bound property. It is empty while
        /// ShowInlineErrors is false; otherwise it is the property name itself when Width, Length
        /// or CornerRadius is null. Type and shape never report an error.
        /// </summary>
        public override string this[string columnName]
        {
            get
            {
                if (!ShowInlineErrors)
                    return string.Empty;

                if (columnName == "SelectedType")
                    return string.Empty;

                if (columnName == "SelectedShape")
                    return string.Empty;

                if (columnName == "Width") // "Label-part width"
                    return Width == null ? "Width" : string.Empty;

                if (columnName == "Length") // Label-part Length
                    return Length == null ? "Length" : string.Empty;

                if (columnName == "CornerRadius")
                    return CornerRadius == null ? "CornerRadius" : string.Empty;

                return string.Empty;
            }
        }

        protected string FormatValidationErrors()
        {
            return string.Join(Environment.NewLine, GetValidationErrors());
        }

        /// <summary>
        /// Collects localized messages for the empty fields of the selected zone only. The corner
        /// radius counts only while its editor is enabled, which is the case for a rounded
        /// rectangle.
        /// </summary>
        protected string[] GetValidationErrors()
        {
            var errors = new List<string>();

            if (IsEmpty(Width))
                errors.Add(LocalizedResources.PartZones_ZoneWidth);

            if (IsEmpty(Length))
                errors.Add(LocalizedResources.PartZones_ZoneLength);

            if (IsEmpty(OffsetX))
                errors.Add(LocalizedResources.PartZones_OffsetX);

            if (IsEmpty(OffsetY))
                errors.Add(LocalizedResources.PartZones_OffsetY);

            if (IsEmpty(CornerRadius) && DecimalUpDownIsEnabled)
                errors.Add(LocalizedResources.PartZones_CornerRadius);

            // Called for its side effect: it sets ShowZoneError on each zone but adds nothing to
            // errors. An incomplete zone that is not selected is therefore flagged in the list
            // without a message.
            GetPartZonesValidationErrors();

            return errors.ToArray();
        }

        private void GetPartZonesValidationErrors()
        {
            if (PartZonesList.Any())
            {
                foreach (PartZoneDetailViewModel zone in PartZonesList)
                {
                    zone.ShowZoneError = IsAnyEmptyField(zone);
                }
            }
        }

        /// <summary>
        /// Runs the same checks as GetValidationErrors on the given zone, but uses that zone's own
        /// CornerRadiusIsEnabled instead of the shared DecimalUpDownIsEnabled. It returns at the
        /// first empty field it finds.
        /// </summary>
        private bool IsAnyEmptyField(PartZoneDetailViewModel partZone)
        {
            if (IsEmpty(partZone.Width))
                return true;

            if (IsEmpty(partZone.Length))
                return true;

            if (IsEmpty(partZone.OffsetX))
                return true;

            if (IsEmpty(partZone.OffsetY))
                return true;

            if (IsEmpty(partZone.CornerRadius) && partZone.CornerRadiusIsEnabled)
                return true;

            return false;
        }

        /// <summary>
        /// Only null counts as empty, so 0 is a valid entry.
        /// </summary>
        private static bool IsEmpty(double? value)
        {
            return value == null;
        }

        /// <summary>
        /// Errors from the base class come first, followed by this view's field errors.
        /// </summary>
        public override string[] Validate()
        {
            var errors = base.Validate().ToList();
            errors.AddRange(GetValidationErrors());

            return errors.ToArray();
        }

        /// <summary>
        /// Builds a new LabelZoneInfo for the zone under the part's Id and appends it. The doubles
        /// pass through AsInteger, and SelectedType and SelectedShape are read with .Value, which
        /// throws InvalidOperationException when either is null.
        /// </summary>
        private void AddPartZoneToModel(PartZoneDetailViewModel newPartZone)
        {
            LabelZoneInfo pzModel = new LabelZoneInfo(newPartZone.PartZoneId, newPartZone.PartZoneName, Model.Id)
            {
                CornerRadius = AsInteger(newPartZone.CornerRadius),
                ZoneType = newPartZone.SelectedType.Value,
                Shape = newPartZone.SelectedShape.Value,
                Width = AsInteger(newPartZone.Width),
                Height = AsInteger(newPartZone.Length),
                OffsetX = AsInteger(newPartZone.OffsetX),
                OffsetY = AsInteger(newPartZone.OffsetY)
            };

            Model.AddZone(pzModel);
        }

        private void UpdatePartZoneToModel(PartZoneDetailViewModel newPartZone)
        {
            // Looks the zone up by id. When there is no match, for example while AddPartZone has
            // not yet stored the zone, nothing changes.
            LabelZoneInfo zone = Model.Zones.FirstOrDefault(lzi => lzi.Id == newPartZone.PartZoneId);

            if (zone != null)
            {
                LabelZoneInfo pzModel = new LabelZoneInfo(zone.Id, newPartZone.PartZoneName, zone.LabelPartId)
                {
                    CornerRadius = AsInteger(newPartZone.CornerRadius),
                    ZoneType = newPartZone.SelectedType.Value,
                    Shape = newPartZone.SelectedShape.Value,
                    Width = AsInteger(newPartZone.Width),
                    Height = AsInteger(newPartZone.Length),
                    OffsetX = AsInteger(newPartZone.OffsetX),
                    OffsetY = AsInteger(newPartZone.OffsetY)
                };

                // The entry is replaced at the same index rather than edited. This keeps the
                // zone's position and its stored part id, while the name and values come from the
                // view model.
                Model.Zones[Model.Zones.IndexOf(zone)] = pzModel;
            }
        }
        private void DeletePartZoneToModel(PartZoneDetailViewModel newPartZone)
        {
            // Removes the first entry with the zone's id. The break ends the loop right after the
            // removal, so the changed collection is not enumerated further.
            foreach (LabelZoneInfo zone in Model.Zones)
            {
                if (newPartZone.PartZoneId == zone.Id)
                {
                    Model.Zones.Remove(zone);
                    break;
                }
            }
        }

        /// <summary>
        /// Returns a new random Guid on each call. It is used both for the default zone created at
        /// load and for zones added later.
        /// </summary>
        private Guid GetUniqueId()
        {
            return Guid.NewGuid();
        }
    }
}
