using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Syranex.GS1.Models;
using TORVOVO.Common.Components.Commands;
using TORVOVO.Common.Components.Controls.GS1BarcodeDialog.Helpers;
using TORVOVO.CommonData;
using TORVOVO.MEF.Contracts;
using PrintEngine.LabelEditor;
using PrintEngine.Logging;
using PrintEngine.UDF.Databinding;
using TORVOVO.Common.Components.Properties;

namespace TORVOVO.Common.Components
{
  /// <summary>
  /// ViewModel for the Data Sources Panel component.
  /// </summary>
  public class Gs1DataSourcesViewModel : ViewModelBase, IDisposable
  {
    private readonly HashSet<Gs1Extensions> _usedExtensions = new HashSet<Gs1Extensions>();

    public ElementStringsViewModel ElementStringsVM { get; set; }

    // Default extension - manually behavior (no from other applications).
    private VELMENIXUserControl _defaultExtensionUI;
    private UserControl _excelExtensionUI;
    private UserControl _sequenceExtensionUI;
    private UserControl _combineFieldsUI;
    private Gs1DateTimeControl _dateTimeUI;
    private object _selectedExtensionUI;
    private bool _isExtensionPaneOpen;
    private Gs1Extensions _selectedExtension;
    private int _selectedLabelIndex;
    private ElementStringViewModel _selectedElementStringItem;
    private EditorControl _previewEditorControl;
    private Dictionary<int, Gs1LabelData> _labelElementStringsXref;
    private Gs1LabelErrorsViewModel _labelErrors;

    /// <summary>
    /// Maximum height of the Combine Fields root grid.
    /// </summary>
    private const double Gs1WorkspaceGridHeight = 240;

    /// <summary>
    /// Workspace selected-items column height.
    /// </summary>
    private const double Gs1WorkspaceItemsHeight = 100;

    /// <summary>
    /// Available items column height.
    /// </summary>
    private const double Gs1AvailableItemsHeight = 110;

    /// <summary>
    /// Workspace preview control height.
    /// </summary>
    private const double Gs1CombinePreviewControl = 40;

    /// <summary>
    /// Nested element strings indexed by physical label number.
    /// </summary>
    public IDictionary<int, Gs1LabelData> LabelElementStringsXref
    {
      get
      {
        return _labelElementStringsXref;
      }
    }

    /// <summary>
    /// Convenience count for XAML badges and status text.
    /// </summary>
    public int TrackedLabelCount
    {
      get
      {
        return _labelElementStringsXref.Count;
      }
    }

    /// <summary>
    /// True when more than one label is tracked or the preview holds more than two labels.
    /// </summary>
    public bool HasMultipleTrackedLabels
    {
      get
      {
        // This reads the preview surface on every call. The surface is never null, because the
        // constructor puts a fresh EditorControl in its place when none is given.
        return TrackedLabelCount > 1 || _previewEditorControl.EditorSurface.TotalNumberOfLabels > 2;
      }
    }

    /// <summary>
    /// The actual UserControl, that support the extension.
    /// This UserControl will be added to the Data Sources Panel.
    /// </summary>
    public Gs1DateTimeControl DateTimeUI
    {
      get
      {
        return _dateTimeUI;
      }
      set
      {
        _dateTimeUI = value;
        RaisePropertyChanged(nameof(DateTimeUI));
      }
    }

    /// <summary>
    /// Specifies which extension is applied now.
    /// </summary>
    public Gs1Extensions SelectedExtension
    {
      get
      {
        return _selectedExtension;
      }
      set
      {
        _selectedExtension = value;
        RaisePropertyChanged(nameof(SelectedExtension));
      }
    }

    /// <summary>
    /// Gets or sets the UserControl element for the default extension.
    /// This element is displayed when editing the values manually.
    /// </summary>
    public VELMENIXUserControl DefaultExtensionUI
    {
      get
      {
        return _defaultExtensionUI;
      }
      set
      {
        _defaultExtensionUI = value;
        RaisePropertyChanged(nameof(DefaultExtensionUI));
      }
    }

    /// <summary>
    /// The actual UserControl, that support the Excel extension.
    /// This UserControl will be added to the Data Sources Panel.
    /// </summary>
    public UserControl ExcelExtensionUI
    {
      get
      {
        return _excelExtensionUI;
      }
      set
      {
        _excelExtensionUI = value;
        RaisePropertyChanged(nameof(ExcelExtensionUI));
      }
    }

    /// <summary>
    /// The actual UserControl, that support the sequence extension.
    /// </summary>
    public UserControl SequenceExtensionUI
    {
      get
      {
        return _sequenceExtensionUI;
      }
      set
      {
        _sequenceExtensionUI = value;
        RaisePropertyChanged(nameof(SequenceExtensionUI));
      }
    }

    /// <summary>
    /// The actual UserControl, that support the combine fields from schemes extension.
    /// This UserControl will be added to the Data Sources Panel.
    /// </summary>
    public UserControl CombineFieldsUI
    {
      get
      {
        return _combineFieldsUI;
      }
      set
      {
        _combineFieldsUI = value;
        RaisePropertyChanged(nameof(CombineFieldsUI));
      }
    }

    /// <summary>
    /// Gets or sets the displayed extension UserControl item.
    /// </summary>
    public object SelectedExtensionUI
    {
      get
      {
        return this._selectedExtensionUI;
      }
      set
      {
        this._selectedExtensionUI = value;
        RaisePropertyChanged(nameof(this.SelectedExtensionUI));
      }
    }

    /// <summary>
    /// Gets or sets the the flag, that signals whether the extensions pane is opened (visible) or not (hidden).
    /// </summary>
    public bool IsExtensionPaneOpen
    {
      get
      {
        return this._isExtensionPaneOpen;
      }
      set
      {
        this._isExtensionPaneOpen = value;
        RaisePropertyChanged(nameof(this.IsExtensionPaneOpen));
      }
    }

    /// <summary>
    /// Gets or sets the currently selected label index in the preview editor.
    /// </summary>
    public int SelectedLabelIndex
    {
      get
      {
        return _selectedLabelIndex;
      }
      set
      {
        // Setting the same index does nothing, so the list is not reloaded from stored data and
        // user edits are not overwritten.
        if (_selectedLabelIndex == value)
        {
          return;
        }

        _selectedLabelIndex = value;
        RaisePropertyChanged(nameof(SelectedLabelIndex));
        OnSelectedLabelChanged();
      }
    }

    /// <summary>
    /// The currently selected element string item from the element strings list.
    /// </summary>
    public ElementStringViewModel SelectedElementStringItem
    {
      get
      {
        return _selectedElementStringItem;
      }
      set
      {
        if (ReferenceEquals(_selectedElementStringItem, value))
        {
          return;
        }

        _selectedElementStringItem = value;
        RaisePropertyChanged(nameof(SelectedElementStringItem));
      }
    }

    /// <summary>
    /// Error tracking for all touched labels.
    /// </summary>
    public Gs1LabelErrorsViewModel LabelErrors
    {
      get
      {
        return _labelErrors;
      }
    }

    /// <summary>
    /// Extensions used in current session snapshot.
    /// </summary>
    public IReadOnlyCollection<Gs1Extensions> UsedExtensions
    {
      get
      {
        return _usedExtensions;
      }
    }

    /// <summary>
    /// showing calculated datetime dialog.
    /// </summary>
    public Func<string, string, string> OpenCalculateDateTimeDialog { get; set; }

    /// <summary>
    /// Opens requested type of extension.
    /// </summary>
    public RelayCommand SwitchExtensionCommand { get; private set; }

    /// <summary>
    /// Open <see cref="DateTimeUI"/> to enter datetime string.
    /// </summary>
    public RelayCommand CalculateDateTimeCommand { get; private set; }

    /// <summary>
    /// Import data from Excel file.
    /// </summary>
    public RelayCommand ExcelImportDataDropCommand { get; private set; }

    /// <summary>
    /// Adds sequence as data source.
    /// </summary>
    public RelayCommand SequenceDataDropCommand { get; private set; }

    /// <summary>
    /// Adds content from Combine fields.
    /// </summary>
    public RelayCommand CombineFieldsDataDropCommand { get; private set; }

    /// <summary>
    /// DateTime data
    /// </summary>
    public RelayCommand DateTimeDataDropCommand { get; private set; }

    /// <summary>
    /// Initialize extensions and command bindings.
    /// </summary>
    public Gs1DataSourcesViewModel(
      VELMENIXUserControl defaultExtension,
      IExtensionControl excelImport,
      IExtensionControl sequenceExtension,
      UserControl combineFields,
      EditorControl previewEditor,
      Gs1LabelErrorsViewModel labelErrors)
    {
      this.SwitchExtensionCommand = new RelayCommand(this.ExecuteSwitchExtension);
      this.CalculateDateTimeCommand = new RelayCommand(this.ExecuteCalculateDateTime, this.CanExecuteCalculateDateTime);
      this.ExcelImportDataDropCommand = new RelayCommand(this.OnExcelImportDataDrop);
      this.SequenceDataDropCommand = new RelayCommand(this.OnSequenceDataDrop);
      this.CombineFieldsDataDropCommand = new RelayCommand(this.OnCombineFieldsDataDrop);
      this.DateTimeDataDropCommand = new RelayCommand(this.OnDateTimeDataDrop);

      this._defaultExtensionUI = defaultExtension;
      this._excelExtensionUI = excelImport?.TabContent;
      this._sequenceExtensionUI = sequenceExtension?.TabContent;
      this._combineFieldsUI = combineFields;
      this._dateTimeUI = new Gs1DateTimeControl();
      this._dateTimeUI.CalculateDateTimeCommand = this.CalculateDateTimeCommand;

      this._selectedExtension = Gs1Extensions.None;
      // The panel opens on the manual-entry control and stays closed when there is none.
      this._selectedExtensionUI = this.DefaultExtensionUI;
      this._isExtensionPaneOpen = this.DefaultExtensionUI != null;
      // A stand-alone editor is created when none is passed, so the surface calls elsewhere need
      // no null checks.
      this._previewEditorControl = previewEditor ?? new EditorControl();
      this._labelElementStringsXref = new Dictionary<int, Gs1LabelData>();
      this._labelErrors = labelErrors ?? new Gs1LabelErrorsViewModel();

      // Hooking runs last, after all fields are set, because the handlers use the hosted controls.
      this.HookExcelImportModifications();
      this.HookSequenceModifications();
      this.HookCombineFieldsModifications();
    }

    /// <summary>
    /// Initialize nested element strings for initially loaded labels.
    /// Prefills all currently loaded label slots with current element strings.
    /// </summary>
    public void InitializeTrackedLabelData(IDictionary<int, Gs1LabelData> labelDataByLabel)
    {
      _labelElementStringsXref.Clear();

      if (labelDataByLabel != null)
      {
        foreach (KeyValuePair<int, Gs1LabelData> labelDataPair in labelDataByLabel.OrderBy(x => x.Key))
        {
          if (labelDataPair.Value == null)
          {
            continue;
          }

          // A fresh entry is built for each label. Defined AIs are added first as empty strings,
          // so each label holds every AI in definition order, with incoming values laid on top of
          // them.
          Gs1LabelData orderedLabelData = new Gs1LabelData();

          if (ElementStringsVM?.ElementStringItems != null)
          {
            foreach (ElementStringViewModel elementStringItem in ElementStringsVM.ElementStringItems)
            {
              if (elementStringItem == null || String.IsNullOrWhiteSpace(elementStringItem.Index))
              {
                continue;
              }

              if (!orderedLabelData.ElementStrings.ContainsKey(elementStringItem.Index))
              {
                orderedLabelData.ElementStrings.Add(elementStringItem.Index, String.Empty);
              }
            }
          }

          // Incoming keys that are not defined are still copied here. SynchronizeTrackedLabelData
          // below removes them again, unless the definitions are empty and the method returns
          // early.
          foreach (KeyValuePair<string, string> elementStringPair in labelDataPair.Value.ElementStrings.Where(x => !String.IsNullOrWhiteSpace(x.Key)))
          {
            orderedLabelData.ElementStrings[elementStringPair.Key] = elementStringPair.Value ?? String.Empty;
          }

          if (labelDataPair.Value.ElementStringSourceReferences != null)
          {
            foreach (KeyValuePair<string, Gs1SourceReference> sourcePair in labelDataPair.Value.ElementStringSourceReferences.Where(x => !String.IsNullOrWhiteSpace(x.Key)))
            {
              orderedLabelData.ElementStringSourceReferences[sourcePair.Key] = sourcePair.Value;
            }
          }

          _labelElementStringsXref[labelDataPair.Key] = orderedLabelData;
        }
      }

      RaiseTrackedLabelsChanged();

      // With no definitions, the loaded data is kept but no errors are tracked. Synchronizing now
      // would clear the dictionary that was just filled.
      if (ElementStringsVM?.ElementStringItems == null || ElementStringsVM.ElementStringItems.Count == 0)
      {
        ClearLabelErrors();
        return;
      }

      SynchronizeTrackedLabelData();
      OnSelectedLabelChanged();
    }

    /// <summary>
    /// Synchronize nested element strings dictionary with current element string definitions.
    /// </summary>
    public void SynchronizeTrackedLabelData()
    {
      // An empty definition list drops every tracked label and every error, which keeps stored
      // data and definitions in step.
      if (ElementStringsVM?.ElementStringItems == null || ElementStringsVM.ElementStringItems.Count == 0)
      {
        _labelElementStringsXref.Clear();
        RaiseTrackedLabelsChanged();
        ClearLabelErrors();
        return;
      }

      // The selected label must be tracked before the loop starts. Adding it inside the foreach
      // would change the dictionary while it is being enumerated and throw.
      EnsureCurrentLabelIsTracked();

      foreach (KeyValuePair<int, Gs1LabelData> labelDataPair in _labelElementStringsXref)
      {
        SynchronizeLabelData(labelDataPair.Value);
        UpdateLabelErrorState(labelDataPair.Key, labelDataPair.Value);
      }
    }

    /// <summary>
    /// Updates nested data for the currently selected label from the currently selected element string.
    /// </summary>
    public void UpdateCurrentLabelFromElementString(ElementStringViewModel elementStringItem)
    {
      // A negative selection is ignored here, although drops and EnsureCurrentLabelIsTracked treat
      // it as label 0.
      if (elementStringItem == null || String.IsNullOrWhiteSpace(elementStringItem.Index) || SelectedLabelIndex < 0)
      {
        return;
      }

      Gs1LabelData currentLabelData = GetOrCreateLabelData(SelectedLabelIndex);
      currentLabelData.ElementStrings[elementStringItem.Index] = elementStringItem.UserValue ?? String.Empty;
      UpdateLabelErrorState(SelectedLabelIndex, currentLabelData);
    }

    /// <summary>
    /// Re-evaluates validation status for all currently tracked labels.
    /// </summary>
    public void RefreshTrackedLabelErrors()
    {
      if (_labelElementStringsXref.Count == 0)
      {
        ClearLabelErrors();
        return;
      }

      foreach (KeyValuePair<int, Gs1LabelData> labelDataPair in _labelElementStringsXref)
      {
        UpdateLabelErrorState(labelDataPair.Key, labelDataPair.Value);
      }
    }

    /// <summary>
    /// Unhook UserControls.
    /// </summary>
    public void Dispose()
    {
      if (this._excelExtensionUI != null)
      {
        this._excelExtensionUI.Loaded -= this.OnExcelImportLoaded;

        // The options control is searched for again by type name. If the tree has changed since
        // subscribing, the handler stays attached.
        if (FindDescendantByTypeName(this._excelExtensionUI, "ExcelImportOptionsControl")
            is INotifyPropertyChanged excelVm)
        {
          excelVm.PropertyChanged -= this.OnExcelOptionsControlPropertyChanged;
        }
      }

      if (this._sequenceExtensionUI != null)
      {
        this._sequenceExtensionUI.Loaded -= OnSequenceLoaded;
      }

      if (this._combineFieldsUI != null)
      {
        this._combineFieldsUI.Loaded -= OnCombineFieldsLoaded;
      }
    }

    /// <summary>
    /// Build current label element string map from element string definitions.
    /// </summary>
    private Dictionary<string, string> BuildSelectedElementStringsMap()
    {
      Dictionary<string, string> selectedElementStrings = new Dictionary<string, string>();

      if (ElementStringsVM?.ElementStringItems == null)
      {
        return selectedElementStrings;
      }

      foreach (ElementStringViewModel elementStringItem in ElementStringsVM.ElementStringItems)
      {
        if (elementStringItem == null || String.IsNullOrWhiteSpace(elementStringItem.Index))
        {
          continue;
        }

        // When two items share an AI, only the first one's value is kept. Adding a duplicate key
        // would throw.
        if (!selectedElementStrings.ContainsKey(elementStringItem.Index))
        {
          selectedElementStrings.Add(elementStringItem.Index, elementStringItem.UserValue ?? String.Empty);
        }
      }

      return selectedElementStrings;
    }

    /// <summary>
    /// Synchronize label data dictionary with current element definitions.
    /// </summary>
    private void SynchronizeLabelData(Gs1LabelData labelData)
    {
      if (labelData == null)
      {
        return;
      }

      Dictionary<string, string> selectedElementStrings = BuildSelectedElementStringsMap();

      // The keys to drop are copied with ToList first, because removing entries while iterating
      // the live key view would throw. Source references are removed too, so a dropped AI keeps no
      // stale reference.
      foreach (string key in labelData.ElementStrings.Keys.Except(selectedElementStrings.Keys).ToList())
      {
        labelData.ElementStrings.Remove(key);
        labelData.ElementStringSourceReferences.Remove(key);
      }

      // Keys that are missing are added with the current on-screen value. Keys already present are
      // left alone, so a value stored for this label is never overwritten here.
      foreach (KeyValuePair<string, string> elementStringPair in selectedElementStrings)
      {
        if (!labelData.ElementStrings.ContainsKey(elementStringPair.Key))
        {
          labelData.ElementStrings.Add(elementStringPair.Key, elementStringPair.Value);
        }
      }
    }

    /// <summary>
    /// Gets data object for label index and creates it if needed.
    /// </summary>
    private Gs1LabelData GetOrCreateLabelData(int labelNumber)
    {
      // A new label is first filled from the current on-screen values and then added. The count
      // and the badges change only when the label is new.
      if (!_labelElementStringsXref.TryGetValue(labelNumber, out Gs1LabelData labelData))
      {
        labelData = new Gs1LabelData();
        SynchronizeLabelData(labelData);
        _labelElementStringsXref.Add(labelNumber, labelData);
        RaiseTrackedLabelsChanged();
      }
      else
      {
        SynchronizeLabelData(labelData);
      }

      return labelData;
    }

    /// <summary>
    /// Updates visible element strings list from selected label nested element strings.
    /// </summary>
    private void OnSelectedLabelChanged()
    {
      // Calling this may create data for the selected label, taken from the current screen values,
      // before those values are read back into the list.
      Gs1LabelData labelData = GetOrCreateLabelData(SelectedLabelIndex);

      if (ElementStringsVM?.ElementStringItems != null && ElementStringsVM.ElementStringItems.Count > 0)
      {
        foreach (ElementStringViewModel elementStringItem in ElementStringsVM.ElementStringItems)
        {
          // A missing key yields null, and the UI then shows an empty string, so an AI never
          // stored for this label appears blank instead of keeping the previous label's value.
          labelData.ElementStrings.TryGetValue(elementStringItem.Index, out string elementStringValue);
          elementStringItem.UserValue = elementStringValue ?? String.Empty;
        }
      }

      UpdateLabelErrorState(SelectedLabelIndex, labelData);
    }

    /// <summary>
    /// Recompute error flag for one label and update error tracking.
    /// </summary>
    private void UpdateLabelErrorState(int labelIndex, Gs1LabelData labelData)
    {
      if (labelData == null)
      {
        return;
      }

      labelData.HasErrors = HasValidationErrors(labelData);
      SetLabelError(labelIndex, labelData.HasErrors);
    }

    /// <summary>
    /// Determines whether label has element string validation problems.
    /// </summary>
    private bool HasValidationErrors(Gs1LabelData labelData)
    {
      if (ElementStringsVM?.ElementStringItems == null || ElementStringsVM.ElementStringItems.Count == 0)
      {
        return false;
      }

      foreach (ElementStringViewModel elementStringItem in ElementStringsVM.ElementStringItems)
      {
        if (elementStringItem == null || String.IsNullOrWhiteSpace(elementStringItem.Index))
        {
          continue;
        }

        labelData.ElementStrings.TryGetValue(elementStringItem.Index, out string value);

        // A missing or empty value counts as an error. A label is therefore invalid until every
        // defined AI has a value, and checking stops at the first failure.
        if (String.IsNullOrEmpty(value))
        {
          return true;
        }

        // Each value is checked against the element string definition for its AI alone. Nothing is
        // checked across AIs.
        var validationResult = SyranexGS1Service.ValidateSingleElementString(SyranexGS1Service.GetElementStringFromAI(elementStringItem.Index), value);

        if (!validationResult.IsValid)
        {
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Setup of changes on Excel extension UserControl for GS1 Barcode Dialog.
    /// </summary>
    private void HookExcelImportModifications()
    {
      if (this._excelExtensionUI == null)
      {
        return;
      }

      // Sync refresh options from the Excel options control.
      this.SubscribeToExcelImportOptionsControl(this._excelExtensionUI);

      // A control that is already loaded will not raise Loaded again, so its changes are applied
      // right away.
      if (this._excelExtensionUI.IsLoaded)
      {
        HideExcelElements(this._excelExtensionUI);
        return;
      }

      this._excelExtensionUI.Loaded += this.OnExcelImportLoaded;
    }

    /// <summary>
    /// Subscribes to property changes on the ExcelImportOptionsControl if found.
    /// </summary>
    private void SubscribeToExcelImportOptionsControl(DependencyObject host)
    {
      if (FindDescendantByTypeName(host, "ExcelImportOptionsControl")
          is not INotifyPropertyChanged excelVm)
      {
        return;
      }

      // Removing before adding keeps exactly one subscription when this runs from both the
      // constructor and the Loaded handler.
      excelVm.PropertyChanged -= this.OnExcelOptionsControlPropertyChanged;
      excelVm.PropertyChanged += this.OnExcelOptionsControlPropertyChanged;
    }

    /// <summary>
    /// Depth-first lookup of a descendant visual whose CLR type name equals <paramref name="typeName"/>.
    /// Walks the visual tree via <see cref="VisualTreeHelper"/> and falls back to the logical tree
    /// (<see cref="ContentControl.Content"/> / <see cref="Decorator.Child"/>) for visuals that
    /// have not yet been realized by the layout.
    /// </summary>
    private static FrameworkElement FindDescendantByTypeName(DependencyObject parent, string typeName)
    {
      if (parent == null)
      {
        return null;
      }

      // The match is on the short type name, without the namespace, so any type with that name
      // counts.
      if (parent is FrameworkElement directMatch && directMatch.GetType().Name == typeName)
      {
        return directMatch;
      }

      int count = VisualTreeHelper.GetChildrenCount(parent);

      // The Content and Child fallbacks are used only when there are no visual children yet, which
      // is the case before a template has been applied.
      if (count == 0 && parent is ContentControl contentControl && contentControl.Content is DependencyObject contentChild)
      {
        FrameworkElement viaContent = FindDescendantByTypeName(contentChild, typeName);
        if (viaContent != null)
        {
          return viaContent;
        }
      }

      if (count == 0 && parent is Decorator decorator && decorator.Child is DependencyObject decoratorChild)
      {
        FrameworkElement viaChild = FindDescendantByTypeName(decoratorChild, typeName);
        if (viaChild != null)
        {
          return viaChild;
        }
      }

      for (int i = 0; i < count; i++)
      {
        DependencyObject child = VisualTreeHelper.GetChild(parent, i);
        FrameworkElement found = FindDescendantByTypeName(child, typeName);
        if (found != null)
        {
          return found;
        }
      }

      return null;
    }

    /// <summary>
    /// Copies refresh-mode state from the Excel extension to the cloned data schemes
    /// held in <see cref="LabelElementStringsXref"/>.
    /// </summary>
    private void OnExcelOptionsControlPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // Only the two refresh flags trigger syncing. Other option changes are ignored.
      if (e.PropertyName != "RefreshDataWhenOpened" && e.PropertyName != "RefreshDataBeforePrinted")
      {
        return;
      }

      this.SyncClonedExcelSourceReferences(sender);
    }

    /// <summary>
    /// Overwrites refresh flags on cloned scheme instances whose Excel file path matches
    /// the selection in the Excel import extension UI.
    /// </summary>
    private void SyncClonedExcelSourceReferences(Object excelExtensionUI)
    {
      if (excelExtensionUI == null || this._labelElementStringsXref == null || this._labelElementStringsXref.Count == 0)
      {
        return;
      }

      // The options control's type is known only at runtime, so its members are read late-bound. A
      // shape that does not match ends up in the catch.
      dynamic optionsVm = excelExtensionUI;

      bool refreshWhenOpenedUi;
      bool refreshBeforePrintUi;
      string excelPathUi;
      try
      {
        refreshWhenOpenedUi = optionsVm.RefreshDataWhenOpened;
        refreshBeforePrintUi = optionsVm.RefreshDataBeforePrinted;
        // The selected path is used first, and the file name only when no path is set.
        excelPathUi = optionsVm.SelectedExcelFilePath ?? optionsVm.ExcelFileName;
      }
      catch (Exception ex)
      {
        // The extension UI shape is resolved at runtime; log and leave flags in place.
        ProxyLogger.Instance.Warn(
          "GS1: Failed to read live Excel refresh options from extension UI - refresh flags on cloned GS1 source references will not be synced for this change.",
          ex);
        return;
      }

      foreach (var checkedLabel in this._labelElementStringsXref.Values)
      {
        if (checkedLabel?.ElementStringSourceReferences is null)
        {
          continue;
        }

        foreach (var sourceReference in checkedLabel.ElementStringSourceReferences.Values)
        {
          var scheme = sourceReference?.SourceScheme;
          var excelAdapter = scheme?.DataAdapter as ExcelDataReaderAdapter;

          // Only schemes whose Excel file location matches the UI selection get the new flags.
          // Sequence and other adapters are skipped.
          if (excelAdapter == null || !Helpers.FileLocationComparer.IsSameFileLocation(excelAdapter.FileLocation, excelPathUi))
          {
            continue;
          }

          scheme.RefreshDataWhenOpened = refreshWhenOpenedUi;
          scheme.RefreshDataBeforePrinted = refreshBeforePrintUi;
        }
      }
    }

    /// <summary>
    /// Setup of changes on Sequence extension UserControl for GS1 Barcode Dialog.
    /// </summary>
    private void HookSequenceModifications()
    {
      if (this._sequenceExtensionUI == null)
      {
        return;
      }

      if (this._sequenceExtensionUI.IsLoaded)
      {
        HideSequenceElements(this._sequenceExtensionUI);
        return;
      }

      this._sequenceExtensionUI.Loaded += OnSequenceLoaded;
    }

    /// <summary>
    /// Setup of changes on Combine Fields extension UserControl for GS1 Barcode Dialog.
    /// </summary>
    private void HookCombineFieldsModifications()
    {
      if (this._combineFieldsUI == null)
      {
        return;
      }

      if (this._combineFieldsUI.IsLoaded)
      {
        ApplyWorkspaceItemsResize(this._combineFieldsUI);
        return;
      }

      this._combineFieldsUI.Loaded += OnCombineFieldsLoaded;
    }

    private void OnExcelImportLoaded(object sender, RoutedEventArgs e)
    {
      if (sender is not UserControl hostedExcelExtension)
      {
        return;
      }

      // The handler removes itself so the layout changes run only once, even when the control is
      // loaded again.
      hostedExcelExtension.Loaded -= this.OnExcelImportLoaded;

      // Subscribe after load so the options control is present in the visual tree.
      HideExcelElements(hostedExcelExtension);
      this.SubscribeToExcelImportOptionsControl(hostedExcelExtension);
    }

    private static void OnSequenceLoaded(object sender, RoutedEventArgs e)
    {
      if (sender is not UserControl hostedSequenceExtension)
      {
        return;
      }

      hostedSequenceExtension.Loaded -= OnSequenceLoaded;
      HideSequenceElements(hostedSequenceExtension);
    }

    private static void OnCombineFieldsLoaded(object sender, RoutedEventArgs e)
    {
      if (sender is not UserControl hostedCombineFieldsExtension)
      {
        return;
      }

      hostedCombineFieldsExtension.Loaded -= OnCombineFieldsLoaded;
      ApplyWorkspaceItemsResize(hostedCombineFieldsExtension);
    }

    /// <summary>
    /// Reshapes the hosted Combine Fields extension for the GS1 dialog: resizes its parts,
    /// adds a headers row, hides the text/barcode options and separators and updates the preview titles.
    /// </summary>
    private static void ApplyWorkspaceItemsResize(UserControl host)
    {
      // 0. Collapse the first row of the root grid
      host.SetGridRowHeight("CombineFieldsRootGrid", 0, 0);
      // The grid row is already collapsed; this then caps the height of the whole grid at 240.
      if (host.FindChild<Grid>("CombineFieldsRootGrid") is Grid cfRoot)
      {
        cfRoot.MaxHeight = Gs1WorkspaceGridHeight;
      }

      // 1. Selected-fields headers.
      if (host.FindChild<StackPanel>("CombineSelectedFieldsHeaderStackPanel") is StackPanel headersPanel)
      {
        var headers = new Gs1CombineFieldsHeadersControl();
        // Inserting at index 0 places the headers above the existing children.
        headersPanel.Children.Insert(0, headers);
      }

      // 2. Selected-fields strip height.
      host.SetHeightByName<ItemsControl>("WorkspaceItemsControl", Gs1WorkspaceItemsHeight);

      // 3. Preview control height.
      host.SetHeightByName<UserControl>("CombinePreviewControl", Gs1CombinePreviewControl);

      // 4. Fields list wrapped in a scroll viewer.
      host.WrapElementInScrollViewer<ListView>(
          "CombineSelectedFieldsListView",
          "CombineSelectedFieldsListScrollViewer",
          Gs1AvailableItemsHeight);

      if (host.FindChild<UserControl>("CombinePreviewControl") is UserControl gs1PreviewControl)
      {
        gs1PreviewControl.IsEnabled = true;
      }

      host.HideElementByName<RadioButton>("TextRadioButton");
      host.HideElementByName<RadioButton>("BarcodeRadioButton");
      host.HideElementByName<ComboBox>("BarcodeTypeComboBox");
      host.HideElementByName<StackPanel>("SeparatorsStackPanel");
      host.HideElementByName<Line>("HorzSeparator");

      // The row span of 6 makes the panel cover the rows left empty by the hidden options and
      // separators.
      host.SetRowSpanByName<StackPanel>("SelectedFieldsStackPanel", 6);

      if (host.FindChild<TextBlock>("PreviewControlTitle1") is TextBlock title1)
      {
        title1.Text = Resources.Gs1DataSources_Finish;
      }
      if (host.FindChild<TextBlock>("PreviewControlTitle2") is TextBlock title2)
      {
        title2.Text = Resources.Gs1DataSources_ClickDrag;
        title2.Visibility = Visibility.Visible;
        title2.FontWeight = FontWeights.Normal;
      }
      if (host.FindChild<StackPanel>("PreviewContainerPanel") is StackPanel contentPanel)
      {
        // The negative top margin moves the preview up into the space freed by the hidden parts.
        contentPanel.Margin = new Thickness(0, -20, 0, 0);
      }
    }

    /// <summary>
    /// Execute extension open logic.
    /// </summary>
    private void ExecuteSwitchExtension(object parameter)
    {
      string extensionName = parameter as string;

      // A name that is not recognised maps to None and falls through to the manual-entry control.
      this.SelectedExtension = Gs1ExtensionsConverter.ConvertStringToGs1Extension(extensionName);
      if (this.SelectedExtension != Gs1Extensions.None)
      {
        this._usedExtensions.Add(this.SelectedExtension);
      }

      if (this.SelectedExtension == Gs1Extensions.ExcelImport)
      {
        this.SelectOrClearExtension(this.ExcelExtensionUI);
      }
      else if (this.SelectedExtension == Gs1Extensions.Sequence)
      {
        this.SelectOrClearExtension(this.SequenceExtensionUI);
      }
      else if (this.SelectedExtension == Gs1Extensions.CombineFields)
      {
        this.SelectOrClearExtension(this.CombineFieldsUI);
      }
      else if (this.SelectedExtension == Gs1Extensions.DateTime)
      {
        this.SelectOrClearExtension(this.DateTimeUI);
      }
      else
      {
        this.SelectOrClearExtension(this.DefaultExtensionUI);
      }
    }

    /// <summary>
    /// Select or clear extension received from barcode builder dialog.
    /// </summary>
    private void SelectOrClearExtension(UserControl extensionUI)
    {
      // Choosing the extension that is already shown toggles it off and brings back manual entry.
      // A missing extension UI does the same.
      if (extensionUI == null || extensionUI == this.SelectedExtensionUI) // Clear extension UserControl
      {
        this.SelectedExtension = Gs1Extensions.None;

        // With no manual-entry control, the previous UI stays shown, but the selection is still
        // reset to None.
        if (this.DefaultExtensionUI != null)
        {
          this.SelectedExtensionUI = this.DefaultExtensionUI;
          this.IsExtensionPaneOpen = true;
        }
      }
      else // Select extension UserControl
      {
        this.SelectedExtensionUI = extensionUI;
        this.IsExtensionPaneOpen = true;
      }
    }

    /// <summary>
    /// Allow switch to datetime if valid delegate assigned.
    /// </summary>
    private bool CanExecuteCalculateDateTime(object parameter)
    {
      return this.OpenCalculateDateTimeDialog != null;
    }

    /// <summary>
    /// Get date/time with format and insert into UI element.
    /// </summary>
    private void ExecuteCalculateDateTime(object parameter)
    {
      if (this.OpenCalculateDateTimeDialog == null)
      {
        return;
      }

      // When no control is passed as the parameter, the panel's own date/time control is used.
      if (parameter is not Gs1DateTimeControl gs1DateTimeControl) // parameter - Gs1DateTimeControl
      {
        gs1DateTimeControl = this._dateTimeUI;
      }

      if (gs1DateTimeControl == null)
      {
        return;
      }

      string dateFormat = this.DetermineDateFormat();
      // An empty field is seeded with the current time in the AI's format.
      string time = String.IsNullOrWhiteSpace(gs1DateTimeControl.DateTimeText)
                    ? DateTime.Now.ToString(dateFormat)
                    : gs1DateTimeControl.DateTimeText;

      string calculatedTime = this.OpenCalculateDateTimeDialog.Invoke(time, dateFormat);
      // A null result means the dialog was cancelled, and the existing text is kept.
      if (calculatedTime == null)
      {
        return;
      }

      gs1DateTimeControl.DateTimeText = calculatedTime;
    }

    /// <summary>
    /// Hide unnecessary elements in Excel Import extension UserControl.
    /// </summary>
    private static void HideExcelElements(UserControl excelControl)
    {
      if (excelControl != null)
      {
        excelControl.HideElementByName("PlaceAllButton");
        excelControl.HideElementByName("LabelPatternSeparator");
        excelControl.HideElementByName("LabelPatternDisplay");
        excelControl.UpdateElementMarginByName<StackPanel>("RefreshValuesStackPanel", new Thickness(15, 0, 10, 5));
      }
    }

    /// <summary>
    /// Hide unnecessary elements in Sequence extension UserControl.
    /// </summary>
    private static void HideSequenceElements(UserControl sequenceControl)
    {
      if (sequenceControl != null && sequenceControl.DataContext != null)
      {
        try
        {
          dynamic dataContext = sequenceControl.DataContext;
          dataContext.IsPreviewSelectionVisible = false;
        }
        catch (Exception ex)
        {
          ProxyLogger.Instance.Debug("GS1: Failed to set IsPreviewSelectionVisible on sequence VM", ex);
        }
      }
    }

    /// <summary>
    /// Import data from Excel file.
    /// </summary>
    private void OnExcelImportDataDrop(object parameter)
    {
      if (parameter is not ColumnDragData data ||
          data.DataScheme == null ||
          this.SelectedElementStringItem == null ||
          String.IsNullOrWhiteSpace(this.SelectedElementStringItem.Index))
      {
        return;
      }

      var columnTitle = data.ColumnTitle;
      var scheme = data.DataScheme;
      int colIndex = this.GetColumnIndexByTitle(scheme, columnTitle);

      if (colIndex < 0)
      {
        return;
      }

      this.ProcessDroppedDataFromExtension(scheme, colIndex);
    }

    /// <summary>
    /// Add sequence as data source.
    /// </summary>
    private void OnSequenceDataDrop(object parameter)
    {
      if (parameter is not UdfDataScheme scheme ||
          this.SelectedElementStringItem == null ||
          String.IsNullOrWhiteSpace(this.SelectedElementStringItem.Index))
      {
        return;
      }

      this.ProcessDroppedDataFromExtension(scheme);
    }

    /// <summary>
    /// Update nested data from single-label drop.
    /// </summary>
    private void OnCombineFieldsDataDrop(object parameter)
    {
      this.UpdateLabelDataOnSingleLabelDrop(parameter);
    }

    /// <summary>
    /// Update nested data from single-label drop.
    /// </summary>
    private void OnDateTimeDataDrop(object parameter)
    {
      this.UpdateLabelDataOnSingleLabelDrop(parameter);
    }

    /// <summary>
    /// Update nested label data with a drop source that outputs a single string.
    /// </summary>
    private void UpdateLabelDataOnSingleLabelDrop(object parameter)
    {
      string applicationIdentifier = this.SelectedElementStringItem?.Index ?? String.Empty;
      string dataString = parameter as string ?? String.Empty;

      // Empty drops and drops with no selected AI are ignored, so nothing is stored under an empty
      // key.
      if (String.IsNullOrWhiteSpace(dataString) || String.IsNullOrWhiteSpace(applicationIdentifier))
      {
        return;
      }

      Gs1LabelData currentLabelData = this.GetOrCreateLabelData(this.SelectedLabelIndex);
      currentLabelData.ElementStrings[applicationIdentifier] = dataString;
      this.UpdateLabelErrorState(this.SelectedLabelIndex, currentLabelData);
      this._previewEditorControl.EditorSurface.RefreshView();
    }

    /// <summary>
    /// Gets column index by header text.
    /// </summary>
    private int GetColumnIndexByTitle(UdfDataScheme scheme, string columnTitle)
    {
      if (scheme == null || String.IsNullOrEmpty(columnTitle))
      {
        return -1;
      }

      var columns = scheme.Columns;
      int index = -1;
      int i = 0;
      string normalizedTitle = columnTitle.Trim();

      foreach (var col in columns)
      {
        // Titles are compared after trimming and without regard to case, and the first match wins.
        if (String.Equals(col.Name?.Trim(), normalizedTitle, StringComparison.OrdinalIgnoreCase))
        {
          index = i;
          break;
        }
        i++;
      }

      return index;
    }

    /// <summary>
    ///  All dropped data from Excel file or sequence will be applied from the currently selected label onwards.
    /// </summary>
    /// <param name="scheme">dropped data scheme</param>
    /// <param name="colIndex">column index in referenced data scheme (table)</param>
    private void ProcessDroppedDataFromExtension(UdfDataScheme scheme, int colIndex = 0)
    {
      // A negative selection is treated as label 0, so a drop made with no label selected starts
      // at the first label.
      int currentLabel = this.SelectedLabelIndex >= 0 ? this.SelectedLabelIndex : 0;
      int row = 0;
      string applicationIdentifier = this.SelectedElementStringItem.Index;
      // The clone is taken once before the loop and shared by every source reference made in this
      // drop. Each reference tells its label apart by row number, not by its own copy. If the
      // scheme is null the clone is null and no references are written, but the foreach below
      // still reads scheme.ResultTable.
      UdfDataScheme originalScheme = scheme?.Clone();

      // Each row of the dropped table lands on its own label, starting at the selected one: with
      // the selected label at 3 and 4 rows, labels 3, 4, 5 and 6 are filled. Labels already
      // written before an exception here keep their values.
      foreach (UdfDataRow dataRow in scheme.ResultTable.RowData)
      {
        int labelIndex = currentLabel + row;

        // The limit check runs before any insert, so a table that runs past the surface's label
        // limit throws partway through instead of being cut short. Rows placed before that point
        // stay placed.
        if (labelIndex >= this._previewEditorControl.EditorSurface.MaximumSupportedLabels)
        {
          throw new InvalidOperationException(
            string.Format(
              Properties.Resources.GS1BarcodeBuilder_Extensions_DropTooLongSequenceError,
              this._previewEditorControl.EditorSurface.MaximumSupportedLabels));
        }

        // Only one label is inserted per row. This covers the gap only because the labels are
        // filled in order and each new index is at most one past the current total.
        if (labelIndex >= this._previewEditorControl.EditorSurface.TotalNumberOfLabels)
        {
          this._previewEditorControl.EditorSurface.InsertLabel(false);
        }

        var labelData = this.GetOrCreateLabelData(labelIndex);
        var dropValue = dataRow.GetData(colIndex)?.Text ?? String.Empty;
        labelData.ElementStrings[applicationIdentifier] = dropValue;

        // Only the first row is pushed into the visible element string list, because that row
        // belongs to the selected label, which is the one on screen.
        if (row == 0)
        {
          this.SetElementStringValue(applicationIdentifier, dropValue);
        }

        if (originalScheme is not null)
        {
          // Storing the source reference lets refresh settings be copied to this scheme later on.
          // Row and column point back into the cloned table for this label's value.
          labelData.ElementStringSourceReferences[applicationIdentifier] = new Gs1SourceReference(
            applicationIdentifier,
            originalScheme,
            row,
            colIndex);
        }

        this.UpdateLabelErrorState(labelIndex, labelData);
        row++;
      }

      this._previewEditorControl.EditorSurface.RefreshView();
    }

    /// <summary>
    /// Determines proper date format for element string.
    /// </summary>
    private string DetermineDateFormat()
    {
      // "yyMMdd" is the fallback whenever the AI has no usable format.
      string dateFormat = "yyMMdd";

      if (this.SelectedElementStringItem == null)
      {
        return dateFormat;
      }

      ElementStringComponents[] components = this.SelectedElementStringItem.ElementString?.components;
      if (components is null || components.Length == 0)
      {
        return dateFormat;
      }

      string format = components[0]?.format;

      if (String.IsNullOrWhiteSpace(format))
      {
        return dateFormat;
      }

      // format parts can be multiple
      if (components.Length > 1)
      {
        for (int i = 1; i < components.Length; i++)
        {
          string f = components[i]?.format;

          if (!String.IsNullOrWhiteSpace(f))
          {
            format += f;
          }
        }
      }

      // optional symbols
      format = format.Replace("ymm", "yMM")
                     .Replace("Md0", "Mdd")
                     .Replace("opt", "");

      // The joined format is used only if it is recognised as a date or time format. Otherwise the
      // fallback stays.
      if (SyranexGS1Service.IsDateOrTimeFormat(format))
      {
        dateFormat = format;
      }

      return dateFormat;
    }

    /// <summary>
    /// Sets value of element string by AI, for the first label.
    /// </summary>
    private void SetElementStringValue(string applicationIdentifier, string dataString)
    {
      // Here the AI is matched without regard to case, while the dictionaries use exact keys.
      var elementString = this.ElementStringsVM.ElementStringItems.Where(es => string.Equals(es.Index, applicationIdentifier, StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault();

      if (elementString is not null)
      {
        // Whitespace-only values are stored as empty on screen, while the label data keeps the raw
        // drop value.
        elementString.UserValue = !String.IsNullOrWhiteSpace(dataString) ? dataString : String.Empty;
      }
    }

    /// <summary>
    /// Ensures nested label data contains an entry for currently selected label.
    /// </summary>
    private void EnsureCurrentLabelIsTracked()
    {
      int labelIndex = this.SelectedLabelIndex >= 0 ? this.SelectedLabelIndex : 0;
      this.GetOrCreateLabelData(labelIndex);
    }

    /// <summary>
    /// Raises notifications for UI bindings that depend on tracked nested label data.
    /// </summary>
    private void RaiseTrackedLabelsChanged()
    {
      RaisePropertyChanged(nameof(LabelElementStringsXref));
      RaisePropertyChanged(nameof(TrackedLabelCount));
      RaisePropertyChanged(nameof(HasMultipleTrackedLabels));
    }

    /// <summary>
    /// Sets error state for one label in label errors viewmodel.
    /// </summary>
    private void SetLabelError(int labelIndex, bool inError)
    {
      this.LabelErrors.SetLabelError(labelIndex, inError);
    }

    /// <summary>
    /// Clears tracked label error state.
    /// </summary>
    private void ClearLabelErrors()
    {
      this.LabelErrors.Clear();
    }
  }
}
