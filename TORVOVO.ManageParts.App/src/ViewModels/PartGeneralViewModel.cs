/*
 * Backs the general page of a part editor: the part's name, description, type family and sensor
 * type, and validation of the last three choices. The parameterless constructor fills reduced
 * choice lists and a generated description for a new part. The LabelPartInfo constructor runs that
 * first, then LoadFrom replaces the lists with full ones and copies in the part's values. Choosing
 * a part type derives IsRfidPart, which raises IsRfidPartChanged and, when it turns true,
 * RfidSelected. Validate and the indexer apply the same three rules: one returns localized
 * messages, the other flags each property.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using TORVOVO.ManageParts.App.Resources;
using TORVOVO.ManageParts.App.Views;
using PrintEngine.LabelPartsDB;

namespace TORVOVO.ManageParts.App.ViewModels
{
  public class PartGeneralViewModel : ApplicationViewModel
  {
    /// <summary>
    /// Family names are matched exactly against StandardPartsDatabase.Families, and these families
    /// are dropped from the choices offered for a new part.
    /// </summary>
    private const string TERMINAL_BLOCK_PART_TYPE_FAMILY = "Terminal Block";
    private const string CONTINUOUS_PART_TYPE_FAMILY = "Continuous";
    private bool _isRfidPart;
    private string _partName;
    private IEnumerable<LabelFamilyInfo> _partTypes;
    private ObservableCollection<PartSensorType> _sensorTypes;
    private string _description;
    private PartSensorType _selectedSensorType;
    private LabelFamilyInfo _selectedPartType;
    private ICommand _sensorTypesExamplesCommand;

    /// <summary>
    /// Raised only when IsRfidPart changes from false to true, after IsRfidPartChanged.
    /// </summary>
    public event Action RfidSelected;

    public event EventHandler<bool> IsRfidPartChanged;

    public PartGeneralViewModel(LabelPartInfo argument) : this()
    {
      // Runs after the parameterless constructor, so the reduced lists and generated description
      // it set are overwritten here.
      LoadFrom(argument);
    }

    public PartGeneralViewModel()
    {
      SetupPartTypesForBlankSourceLabel();
      SetupSensorTypesForBlankSourceLabel();
      SetDefaultDescriptionText();
      // The command opens the sensor type examples dialog modally and copies its title from the
      // dialog content's Title.
      SensorTypesExamplesCommand = new Prism.Commands.DelegateCommand(() =>
      {
        var dialog = CreateDialog<SensorTypesExamples>();
        dialog.Title = dialog.DialogContent.Title;
        ((TORVOVO.Presentation.IModalDialog)dialog).ShowDialog();
      });
    }

    public void SetDefaultDescriptionText()
    {
      // Reading the clock once makes the date and the time come from the same instant; both use
      // the current culture's short formats.
      var time = DateTime.Now;
      // Produces five space-separated parts: the created-by text, the Windows user name, the 'on'
      // text, the date and the time.
      Description = string.Format("{0} {1} {2} {3} {4}",
        LocalizedResources.PartGeneral_NewCustomPartCreatedBy,
        Environment.UserName,
        LocalizedResources.PartGeneral_NewCustomPartCreatedByOn,
        time.ToShortDateString(),
        time.ToShortTimeString());
    }

    public override string[] Validate()
    {
      // ShowErrors is set before the errors are collected, so validating also switches on error
      // display; base errors come first, then this page's.
      ShowErrors = true;
      var errors = base.Validate().ToList();
      errors.AddRange(GetValidationErrors());
      return errors.ToArray();
    }

    public bool IsRfidPart
    {
      get => _isRfidPart;
      set
      {
        // Assigning the same value returns early, so repeated selections raise neither event
        // again.
        if (value == _isRfidPart)
        {
          return;
        }
        _isRfidPart = value;
        // The modification is raised before either event, and IsRfidPartChanged fires on every
        // change, carrying the new value.
        RaiseModification(() => IsRfidPart);
        IsRfidPartChanged?.Invoke(this, _isRfidPart);
        if (_isRfidPart)
        {
          RfidSelected?.Invoke();
        }
      }
    }

    public string PartName
    {
      get => _partName;
      set
      {
        if (value == _partName)
        {
          return;
        }
        _partName = value;
        RaiseModification(() => PartName);
      }
    }

    public IEnumerable<LabelFamilyInfo> PartTypes
    {
      get => _partTypes;
      private set
      {
        if (value == _partTypes)
        {
          return;
        }
        _partTypes = value;
        RaiseModification(() => PartTypes);
      }
    }

    public ObservableCollection<PartSensorType> SensorTypes
    {
      get => _sensorTypes;
      private set
      {
        if (value == _sensorTypes)
        {
          return;
        }
        _sensorTypes = value;
        RaiseModification(() => SensorTypes);
      }
    }

    public string Description
    {
      get => _description;
      set
      {
        if (value == _description)
        {
          return;
        }
        _description = value;
        RaiseModification(() => Description);
      }
    }

    public PartSensorType SelectedSensorType
    {
      get => _selectedSensorType;
      set
      {
        if (value == _selectedSensorType)
        {
          return;
        }
        _selectedSensorType = value;
        RaiseModification(() => SelectedSensorType);
      }
    }

    public LabelFamilyInfo SelectedPartType
    {
      get => _selectedPartType;
      set
      {
        // There is no equality check, so every assignment, even of the same family, re-derives
        // IsRfidPart and raises a modification.
        _selectedPartType = value;
        // A null selection counts as not RFID; because _selectedPartType is already assigned,
        // IsRfidPartChanged handlers see the new selection.
        IsRfidPart = _selectedPartType != null && _selectedPartType.Id == LabelFamilyInfo.RfidTagPartFamilyId;
        RaiseModification(() => SelectedPartType);
      }
    }

    public override string this[string columnName]
    {
      get
      {
        // An empty string means no error, so while inline errors are hidden every column reports
        // valid.
        if (!ShowInlineErrors)
        {
          return string.Empty;
        }

        if (columnName == nameof(PartName))
        {
          // The error text is the property name itself, not a message; GetValidationErrors
          // supplies localized texts for the same three rules.
          return string.IsNullOrEmpty(PartName) ? nameof(PartName) : string.Empty;
        }
        if (columnName == nameof(SelectedPartType))
        {
          return SelectedPartType == null || SelectedPartType.Id == Guid.Empty
            ? nameof(SelectedPartType)
            : string.Empty;
        }
        if (columnName == nameof(SelectedSensorType))
        {
          // Both sensor setups assign None, so the sensor type stays invalid until a real one is
          // picked.
          return SelectedSensorType == PartSensorType.None
            ? nameof(SelectedSensorType)
            : string.Empty;
        }

        return string.Empty;
      }
    }

    public ICommand SensorTypesExamplesCommand
    {
      get { return _sensorTypesExamplesCommand; }
      set
      {
        if (Equals(value, _sensorTypesExamplesCommand))
        {
          return;
        }
        _sensorTypesExamplesCommand = value;
        RaisePropertyChanged("SensorTypesExamplesCommand");
      }
    }

    private void LoadFrom(LabelPartInfo model)
    {
      PartName = model.Name;
      Description = model.Description;
      // The setups reset SelectedSensorType to None, so the part's sensor type and family must be
      // assigned after them, as below.
      SetupPartTypesForExistingSourceLabel();
      SetupSensorTypesForExistingSourceLabel();
      SelectedSensorType = model.SensorType;
      // Assigned last; this also sets IsRfidPart from the loaded family.
      SelectedPartType = model.FamilyInfo;
    }

    protected string[] GetValidationErrors()
    {
      // Returns one localized message per failed rule, in the order name, type, sensor; an empty
      // array means valid.
      var result = new List<string>();
      if (string.IsNullOrEmpty(PartName))
      {
        result.Add(LocalizedResources.PartGeneral_PartName);
      }
      if (SelectedPartType == null || SelectedPartType.Id == Guid.Empty)
      {
        result.Add(LocalizedResources.PartGeneral_PartType);
      }
      if (SelectedSensorType == PartSensorType.None)
      {
        result.Add(LocalizedResources.PartGeneral_SensorType);
      }
      return result.ToArray();
    }

    private ObservableCollection<PartSensorType> GetSensorTypes()
    {
      // Each call builds a fresh collection, so a removal in one setup never affects another.
      return new ObservableCollection<PartSensorType>()
      {
        PartSensorType.Primary,
        PartSensorType.Secondary,
        PartSensorType.Both
      };
    }

    private void SetupSensorTypesForExistingSourceLabel()
    {
      var sensorTypes = GetSensorTypes();
      SensorTypes = sensorTypes;
      SelectedSensorType = PartSensorType.None;
    }

    private void SetupSensorTypesForBlankSourceLabel()
    {
      var sensorTypes = GetSensorTypes();
      // A new part is offered only Secondary and Both.
      sensorTypes.Remove(PartSensorType.Primary);
      SensorTypes = sensorTypes;
      SelectedSensorType = PartSensorType.None;
    }

    private List<LabelFamilyInfo> GetLabelFamilies()
    {
      // Copying into a new list lets the removals below leave the database's own collection
      // untouched.
      return new List<LabelFamilyInfo>(StandardPartsDatabase.Families);
    }

    private void SetupPartTypesForExistingSourceLabel()
    {
      var partTypes = GetLabelFamilies();
      PartTypes = partTypes;
    }

    private void SetupPartTypesForBlankSourceLabel()
    {
      var partTypes = GetLabelFamilies();
      // First throws InvalidOperationException if no family has this exact name, so both families
      // must exist in the database.
      partTypes.Remove(partTypes.First(f => f.Name == TERMINAL_BLOCK_PART_TYPE_FAMILY));
      partTypes.Remove(partTypes.First(f => f.Name == CONTINUOUS_PART_TYPE_FAMILY));
      PartTypes = partTypes;
    }
  }
}
