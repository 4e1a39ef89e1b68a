/*
 * Brings the measurement, zone and RFID editors for one LabelPartInfo together. Measurements are
 * handed the zones editor, an IsModified change in any editor calls RaiseModification, and
 * Validate chooses which editor shows its errors.
 */
using System.Collections.Generic;
using System.Linq.Expressions;
using PrintEngine.LabelPartsDB;
using TORVOVO.Common;
using System.Linq;
using TORVOVO.Common.Contracts;

namespace TORVOVO.ManageParts.App.ViewModels
{
  public class PartSettingsViewModel : ApplicationViewModel
  {
    public PartMeasurementsViewModel PartMeasurements { get; private set; }
    public PartZonesViewModel PartZones { get; set; }
    public PartRfidViewModel PartRfid { get; private set; }

    public LabelPartInfo Model { get; set; }
    public PartSettingsViewModel(LabelPartInfo argument, bool isFromExistingPart)
    {
      PartMeasurements = new PartMeasurementsViewModel();
      PartZones = new PartZonesViewModel(argument);
      PartRfid = new PartRfidViewModel(argument);
      PartMeasurements.PartZones = PartZones;

      // Only measurements are loaded here. The zone and RFID editors get the part through their
      // constructors, whatever the flag says.
      if (isFromExistingPart)
      {
        LoadFrom(argument);
      }

      PartMeasurements.WhenPropertyChanges(() => PartMeasurements.IsModified)
      .Then(RaiseModification);

      PartZones.WhenPropertyChanges(() => PartZones.IsModified)
      .Then(RaiseModification);

      PartRfid.WhenPropertyChanges(() => PartRfid.IsModified)
      .Then(RaiseModification);
    }

    private void LoadFrom(LabelPartInfo model)
    {
      PartMeasurements.LoadFrom(model);
    }

    public override string[] Validate()
    {
      var errors = base.Validate().ToList();

      if (PartMeasurements != null)
      {
        var measurementErrors = PartMeasurements.Validate().ToArray();

        // Without zones, only the base errors come back, and measurement errors are neither shown
        // nor returned.
        if (PartZones == null)
          return errors.ToArray();

        PartMeasurements.ShowErrors = measurementErrors.Any();

        if (measurementErrors.Any())
          errors.AddRange(measurementErrors);

        var partZoneErrors = PartZones.Validate().ToArray();

        // The zones tab is not selected and nothing else failed: zone errors are shown and
        // returned in place of the measurement display.
        if (!errors.Any() &&
            !PartZones.IsSelected &&
            partZoneErrors.Any())
        {
          PartMeasurements.ShowErrors = false;
          PartZones.ShowErrors = true;
          errors.AddRange(partZoneErrors);

          return errors.ToArray();
        }

        // The zones tab is selected: base and measurement errors are dropped, and only zone errors
        // come back.
        if (PartZones.IsSelected &&
            partZoneErrors.Any())
        {
          errors.Clear();

          PartZones.ShowErrors = true;
          errors.AddRange(partZoneErrors);

          return errors.ToArray();
        }

        PartZones.ShowErrors = partZoneErrors.Any();
      }

      return errors.ToArray();
    }
  }
}
