/*
 * Loads label templates, sample data files and saved channel configurations into the mapping
 * editor, and prepares template designs for preview. Browse dialogs set the main template path or
 * add override templates. ReadTemplateFile and OnReadSampleFile compare the current path with
 * LastValidTemplateFilePath or LastValidSampleFilePath, so fields, mappings and columns are
 * rebuilt only when the path changes. LoadFromConfig restores a saved ChannelConfigExDto, picks
 * one of three restore paths depending on which files it names, and uses LoadMappings to reattach
 * saved bindings. The counter helpers keep serialized counters in step with per-scheme files in a
 * shared counters folder. EntitiesHandler locks the layout of each region, clears placeholder text
 * and copies each region into TemplateRegions.
 */
using Microsoft.Win32;
using TORVOVO.Common.Components;
using CounterInTemplateXML = TORVOVO.Common.Components.CounterInTemplateXML;
using TORVOVO.Core;
using TORVOVO.Core.Application;
using TORVOVO.Core.Services;
using TORVOVO.DataPipeline.App.Channels;
using TORVOVO.DataPipeline.App.Mvvm;
using TORVOVO.DataPipeline.App.Util;
using TORVOVO.Presentation;
using PrintEngine.Common;
using PrintEngine.Common.Framework.Extensions;
using PrintEngine.Renderers;
using PrintEngine.Renderers.UI.Wpf;
using PrintEngine.Renderers.UI.Wpf.Controls;
using PrintEngine.UDF;
using PrintEngine.UDF.DataAdapters;
using PrintEngine.UDF.Databinding;
using PrintEngine.UDF.Databinding.Databases;
using PrintEngine.UDF.Databinding.DataSource;
using PrintEngine.UDF.Databinding.SerializedData;
using PrintEngine.UDF.Extensions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using SolriVia;
using SolriVia.Common;
using SolriVia.DataMapping;
using TORVOVO.Common.Components.ErrorProcessing;
using TORVOVO.DataPipeline.App.DataMapping.CSV;
using TORVOVO.DataPipeline.App.DataMapping.Database;
using TORVOVO.DataPipeline.App.DataMapping.Excel;
using PrintEngine.BarcodeLibrary.Core;
using PrintEngine.LabelEditor;
using PrintEngine.LabelPartsDB;
using PrintEngine.LabelProperties;
using TORVOVO.DataPipeline.App.Properties;

namespace TORVOVO.DataPipeline.App.DataMapping
{
    public partial class EditMappingsViewModel : ViewModel, IDragSourceController
  {
    /// <summary>
    /// Builds the dialog filter from ValidTemplateFileExtensions, so extensions ".a" and ".b"
    /// become "*.a;*.b" inside the localized filter format.
    /// </summary>
    private void OnBrowseForTemplateFile()
    {
      string filter = string.Join(";", EditMappingsViewModel.ValidTemplateFileExtensions.Select(ext => string.Format("*{0}", ext)));
      OpenFileDialog openFileDialog = new OpenFileDialog()
      {
        Filter = string.Format(Properties.Resources.EditMappingsBrowseForSampleFileFilterTextFormat, filter),
        CheckFileExists = true
      };
      // GetValueOrDefault turns a null or false dialog result into false, so a cancelled dialog,
      // like a file that IsDesignOnlyPrinter rejects, leaves TemplateFilePath unchanged.
      if (!openFileDialog.ShowDialog().GetValueOrDefault() || IsDesignOnlyPrinter(openFileDialog.FileName))
      {
        return;
      }
      // The path is set before ReadTemplateFile because that method validates and reads
      // TemplateFilePath and uses no argument.
      this.TemplateFilePath = openFileDialog.FileName;
      this.ReadTemplateFile();
    }

    /// <summary>
    /// Uses the fixed "*.BWT" filter rather than ValidTemplateFileExtensions, and allows several
    /// files to be picked at once.
    /// </summary>
    private void AddTemplateFileToOverrideList()
    {
      string filter = "*.BWT";
      OpenFileDialog openFileDialog = new OpenFileDialog()
      {
        Filter = string.Format(Properties.Resources.EditMappingsBrowseForSampleFileFilterTextFormat, filter),
        CheckFileExists = true,
        Multiselect = true
      };
      // The whole FileNames array goes to IsDesignOnlyPrinter, so when it returns true for the
      // selection, none of the picked files is added.
      if (!openFileDialog.ShowDialog().GetValueOrDefault() || IsDesignOnlyPrinter(openFileDialog.FileNames))
      {
        return;
      }
      string[] filenames = openFileDialog.FileNames;
      for (int index = 0; index < filenames.Length; ++index)
      {
        string path = filenames[index];
        // Duplicates are found by exact string equality of the path, so picking a file that is
        // already listed adds nothing.
        if (!this.TemplateOverrideModels.Any(x => x.TemplateOverrideFilePath == path))
        {
          TemplateOverrideViewModel overrideViewModel = new TemplateOverrideViewModel(path, Path.GetFileName(path), this);
          this.TemplateOverrideModels.Add(overrideViewModel);
        }
      }
      // Index 0 exists here: the dialog returned at least one file, and that file was either added
      // now or was already in the list.
      if (this.SelectedTemplateOverrideModel == null)
        this.SelectedTemplateOverrideModel = this.TemplateOverrideModels[0];
      this.UpdateColumnImage();
      // The explicit notification is for the collection property as a whole, so bindings that read
      // it again pick up the batch once the loop has finished.
      this.OnPropertyChanged(() => this.TemplateOverrideModels);
    }

    /// <summary>
    /// Path.GetExtension keeps the leading dot, so entries in ExcelExtensions match only if they
    /// also start with a dot; the comparison ignores case.
    /// </summary>
    public bool IsExcelFile(string file)
    {
      string ext = Path.GetExtension(file);
      return EditMappingsViewModel.ExcelExtensions.Any(x => string.Equals(x, ext, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Text is defined by exclusion: any extension that is in neither ExcelExtensions nor
    /// JsonExtensions counts as a text file.
    /// </summary>
    public bool IsTextFile(string file)
    {
      string ext = Path.GetExtension(file);
      return !EditMappingsViewModel.ExcelExtensions.Any(x => string.Equals(x, ext, StringComparison.OrdinalIgnoreCase)) && !EditMappingsViewModel.JsonExtensions.Any(x => string.Equals(x, ext, StringComparison.OrdinalIgnoreCase));
    }

    public bool IsJsonFile(string file)
    {
      string ext = Path.GetExtension(file);
      return EditMappingsViewModel.JsonExtensions.Any(x => string.Equals(x, ext, StringComparison.OrdinalIgnoreCase));
    }

    public bool IsValidTemplateFileExtension(string file)
    {
      string ext = Path.GetExtension(file);
      return EditMappingsViewModel.ValidTemplateFileExtensions.Any(x => string.Equals(x, ext, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Stops when SampleFileFullPath has validation errors. Mapped fields are cleared only when the
    /// path differs from the last one read successfully, so re-reading the same sample keeps the
    /// user's mappings. LastValidSampleFilePath is updated only after the columns have been
    /// reloaded.
    /// </summary>
    private void OnReadSampleFile(IModalDialogContent view)
    {
      if (!this.IsValidSampleFilePath())
        return;
      this.ValidateSampleFileIsJsonForEPlan();
      if (this.LastValidSampleFilePath != this.SampleFileFullPath)
        this.ClearAllMappedFields();
      this.OnUpdateColumns();
      this.LastValidSampleFilePath = this.SampleFileFullPath;
    }

    private void OnReadTemplateFile(IModalDialogContent view) => this.ReadTemplateFile();

    /// <summary>
    /// ValidateTemplateFileExtensions runs on every valid call. The expensive reload (fields from
    /// the UDF, registering mappings, the column image and the field map result) runs only when the
    /// path differs from LastValidTemplateFilePath.
    /// </summary>
    private void ReadTemplateFile()
    {
        if (!this.IsValidTemplateFilePath())
        {
            return;
        }

        this.ValidateTemplateFileExtensions();
        
        if (this.LastValidTemplateFilePath != this.TemplateFilePath)
        {
            this.TemplateFileName = Path.GetFileName(this.TemplateFilePath);
            this.LoadFieldNamesFromUdf(this.TemplateFilePath, true, null);
            this.RegisterMappings();
            
            this.UpdateColumnImage();
            this.GenerateFieldMapResult();
        }

        // The path is recorded even when nothing was reloaded, so a later call with the same path
        // skips the reload again.
        this.LastValidTemplateFilePath = this.TemplateFilePath;
    }
    
    private bool IsValidSampleFilePath() => !this.GetErrors(() => this.SampleFileFullPath).Any();

    private bool IsValidSampleFilePath(IModalDialogContent view) => !this.GetErrors(() => this.SampleFileFullPath).Any();

    private bool IsValidTemplateFilePath() => !this.GetErrors(() => this.TemplateFilePath).Any();

    private bool IsValidTemplateFilePath(IModalDialogContent view) => !this.GetErrors(() => this.TemplateFilePath).Any();

    /// <summary>
    /// Throws when config is null. Preview defaults and template fields are loaded first. The
    /// LastValid paths are then set to the loaded values, so a later ReadTemplateFile or
    /// OnReadSampleFile with the same paths neither reloads nor clears the restored mappings.
    /// </summary>
    private void LoadFromConfig(ChannelConfigExDto config)
    {
        ExceptionHelper.EnsureArgumentNotNull(config, nameof (config));
        TemplatePreviewDefaults();
        this.LoadFieldNamesFromUdf(config.ChannelConfig.TemplateFullPath, true, null);
        this.TemplateFileName = config.ChannelConfig.TemplateFile;
        this.TemplateFilePath = config.ChannelConfig.TemplateFullPath;
        this.LastValidTemplateFilePath = this.TemplateFilePath;
        this.SampleFileName = config.ChannelConfig.InputSampleFile;
        this.SampleFileFullPath = config.ChannelConfig.InputSampleFullPath;
        this.LastValidSampleFilePath = this.SampleFileFullPath;
        this.PrinterColumnName = config.ChannelConfig.PrinterColumnName;
        this.LabelCountColumnName = config.ChannelConfig.LabelCountColumnName;
        this.TemplateColumnName = config.ChannelConfig.TemplateColumnName;
        this.UseSelectedTemplatesOverrideList = config.ChannelConfig.UseSelectedTemplateList;
        // Example: UseSelectedTemplateList true gives list mode and no master override. False with
        // a TemplateColumnName of "T" gives master override only. False with an empty column name
        // turns both off.
        this.UseMasterTemplateOverride = !config.ChannelConfig.UseSelectedTemplateList && !string.IsNullOrEmpty(config.ChannelConfig.TemplateColumnName);
        // Without a FieldMap the method returns here, so the header flag, delimiter and mappings
        // are not restored.
        if (config.ChannelConfig.FieldMap == null)
          return;
        ChannelConfig channelConfig = config.ChannelConfig;
        if (channelConfig == null)
          return;
        // The header flag is true when there are no Excel settings. With Excel settings it comes
        // from IsFirstRowHeader if DatabaseFile is set, and from AdapterSettings.HasHeaderRow
        // otherwise.
        this.IsFirstRowHeader = channelConfig.ExcelAdapterSettings == null || (channelConfig.ExcelAdapterSettings.DatabaseFile != null ? channelConfig.ExcelAdapterSettings.IsFirstRowHeader : channelConfig.AdapterSettings.HasHeaderRow);
        // There are three cases: a sample plus a template or existing override models gives a full
        // restore; a sample with neither template nor overrides restores override maps and the
        // main map; anything else only registers mappings and sets the delimiter. The override
        // check sees the models that existed before this call, because config overrides are added
        // later.
        if (!string.IsNullOrEmpty(this.SampleFileFullPath) && (!string.IsNullOrEmpty(this.TemplateFilePath) || this.TemplateOverrideModels.Any()))
        {
          if (this.IsValidSampleFilePath())
            this.OnUpdateColumns();
          // The delimiter falls back to a comma when the config has no adapter settings.
          this.SetDelimiter(channelConfig.AdapterSettings != null ? channelConfig.AdapterSettings.Delimiter : ',');
          // LoadMappings only updates pairs that are already in Mappings and skips bindings with
          // no pair, so it has to run after RegisterMappings.
          this.RegisterMappings();
          this.DeclareControlVariables();
          this.LoadMappings(config.ChannelConfig.FieldMap, null);
          // When saved override maps exist they are loaded and the first one is selected if
          // nothing is selected. Otherwise the preview is filled from the main field map, but only
          // when the template path has no validation errors.
          if (config.ChannelConfig.TemplateOverrideFieldMaps.Count > 0)
          {
            this.LoadTemplateOverrideMappings(config.ChannelConfig.TemplateOverrideFieldMaps);
            if (this.SelectedTemplateOverrideModel == null && this.TemplateOverrideModels.Any())
              this.SelectedTemplateOverrideModel = this.TemplateOverrideModels[0];
          }
          else if (this.IsValidTemplateFilePath())
            this.PopulateSampleFileTemplate(this.LabelFile.UDFDesign, this._config.ChannelConfig.FieldMap, null);
          this.UpdateColumnImage();
          this.MissingFilesCheck();
        }
        else if (!string.IsNullOrEmpty(this.SampleFileFullPath) && string.IsNullOrEmpty(this.TemplateFilePath) && !this.TemplateOverrideModels.Any())
        {
          if (this.IsValidSampleFilePath())
            this.OnUpdateColumns();
          this.SetDelimiter(channelConfig.AdapterSettings != null ? channelConfig.AdapterSettings.Delimiter : ',');
          // In this case the override maps are loaded before RegisterMappings, which is the
          // reverse of the order used in the first case.
          this.LoadTemplateOverrideMappings(config.ChannelConfig.TemplateOverrideFieldMaps);
          this.RegisterMappings();
          this.DeclareControlVariables();
          this.LoadMappings(config.ChannelConfig.FieldMap, null);
          this.UpdateColumnImage();
        }
        else
        {
          // With no sample file there are no data columns, so saved bindings are not applied and
          // only the empty mappings are set up.
          this.RegisterMappings();
          this.DeclareControlVariables();
          this.UpdateColumnImage();
          this.SetDelimiter(channelConfig.AdapterSettings != null ? channelConfig.AdapterSettings.Delimiter : ',');
        }
    }

    /// <summary>
    /// Maps a typed "," or ";" to the matching predefined option; any other text leaves
    /// SelectedDelimiter as it is. The typed text is cleared in every case, columns are reloaded
    /// with the new delimiter, and the preview is rebuilt only when at least one field map entry
    /// exists.
    /// </summary>
    private void AutoSelectPredefinedDelimiter()
    {
        switch (_userDefinedDelimiter)
        {
            case ",":
                this.SelectedDelimiter = DelimiterOption.Comma;
                break;
            case ";":
                this.SelectedDelimiter = DelimiterOption.Semicolon;
                break;
        }

        _userDefinedDelimiter = string.Empty;

        OnUpdateColumns();

        if (this.FieldMapDtoCount <= 0)
        {
            return;
        }

        UpdateTemplateMappingsPreview();
    }

    /// <summary>
    /// The field map is regenerated first so the label design is filled with current bindings
    /// before the column image is refreshed.
    /// </summary>
    private void UpdateTemplateMappingsPreview()
    {
        var fieldMap = GenerateFieldMapResult();
        PopulateSampleFileTemplate(LabelFile.UDFDesign, fieldMap, null);
        UpdateColumnImage();
    }

    /// <summary>
    /// Each binding is matched to a pair by template field name, ignoring case, in input or else in
    /// Mappings. It is then matched to a data column by equal Index and trimmed Name. A binding
    /// with no matching pair or column is skipped and leaves the pair unchanged.
    /// </summary>
    private void LoadMappings(IEnumerable<Binding> bindings, ObservableCollection<MappedPairViewModel> input = null)
    {
        foreach (var dataColumn in bindings)
        {
            ObservableCollection<MappedPairViewModel> observableCollection = null;
            
            if (input == null)
            {
                observableCollection = this.Mappings;
            }
            else
            {
                observableCollection = input;
            }

            var mappedPairViewModel = observableCollection.FirstOrDefault(m => string.Equals(m.TemplateFieldName, dataColumn.Target.Key, StringComparison.InvariantCultureIgnoreCase));

            if (mappedPairViewModel == null)
            {
                continue;
            }

            // Example: a binding source {Index 2, Name "Qty "} matches column 2 named "Qty"
            // because both names are trimmed. The column's Model then becomes a new ColumnSource
            // holding the untrimmed "Qty ".
            var dataColumnViewModel = DataColumns.FirstOrDefault(c => c.Index == dataColumn.Source.Index && c.Model.Name.Trim() == dataColumn.Source.Name.Trim());
            if (dataColumnViewModel != null)
            {
                dataColumnViewModel.Model = new ColumnSource() { Index = dataColumn.Source.Index, Name = dataColumn.Source.Name };
            }

            if (dataColumnViewModel != null)
            {
                mappedPairViewModel.DataColumn = dataColumnViewModel;
            }
        }

        // Only the main Mappings regenerate the field map here; override collections are
        // summarized by GenerateTemplateOverrideFieldMapResult in LoadTemplateOverrideMappings.
        if (input == null)
        {
            this.GenerateFieldMapResult();
        }
    }

    /// <summary>
    /// Each saved override path gets a new view model. Mappings are registered on it, its saved
    /// bindings are loaded into its own Mappings, and only then is it added. The collection is not
    /// checked for an existing entry with the same path here.
    /// </summary>
    private void LoadTemplateOverrideMappings(TemplateOverrideFieldMaps templateFieldMap)
    {
      foreach (KeyValuePair<string, FieldMap> keyValuePair in templateFieldMap.TemplateOverrideMappings)
      {
        TemplateOverrideViewModel overrideViewModel = new TemplateOverrideViewModel(keyValuePair.Key, Path.GetFileName(keyValuePair.Key), this);
        this.RegisterMappings(overrideViewModel);
        this.LoadMappings(keyValuePair.Value, overrideViewModel.Mappings);
        this.TemplateOverrideModels.Add(overrideViewModel);
      }
      // The snapshot is taken once, after every saved override has been loaded.
      this.TempTemplateOverrideFieldMaps = this.GenerateTemplateOverrideFieldMapResult();
    }

    /// <summary>
    /// For each serialized-counter scheme, makes sure the counters folder exists and tries to load
    /// the scheme's counter file. When the load fails, every counter is reset to its StartValue and
    /// a new file is written from the scheme. warningShown limits the warning to one per call,
    /// however many files are missing.
    /// </summary>
    internal void ResetCounterIfCounterInTemplateXmlNotExists(Design design)
    {
      bool warningShown = false;
      List<UdfDataScheme> itemsList = design.GetDataSchemes(s => s.DataAdapter.TypeId == DataBindingConstants.SerializedCounterDataAdapterTypeId).ToList();
      if (itemsList != null && itemsList.Count() > 0)
      {
        foreach (UdfDataScheme scheme in itemsList ?? Enumerable.Empty<UdfDataScheme>())
        {
          IUdfDataAdapter dataAdapter = scheme.DataAdapter;
          if (!Directory.Exists(this._countersCommonDataFolderPath))
            Directory.CreateDirectory(this._countersCommonDataFolderPath);
          // The file name is the scheme id followed by the COUNTER_FILE_NAME constant, so each
          // scheme has its own file.
          string counterFilePath = Path.Combine(this._countersCommonDataFolderPath, scheme.SchemeId.ToString() + ApplicationConstants.COUNTER_FILE_NAME);
          if (!new CounterInTemplateXML().LoadFromFile(counterFilePath))
          {
            if (!warningShown)
            {
              IUserInteractionService userInteractionService = BWServiceLocator.Current.GetUserInteractionService();
              userInteractionService?.ShowWarning(string.Format(global::TORVOVO.Common.Components.Properties.Resources.CounterInTemplateXmlNotExists_Error_Revised), null);
              warningShown = true;
            }
            SerializedCounterDataAdapter counterAdapter = dataAdapter as SerializedCounterDataAdapter;
            // The cast assumes that every scheme matching the serialized-counter type id really is
            // a SerializedCounterDataAdapter. Otherwise counterAdapter is null and this line throws.
            for (int index = 0; index < counterAdapter.Counters.Count; ++index)
              counterAdapter.Counters[index].CurrentValue = counterAdapter.Counters[index].StartValue;
            // After this save, a later call finds the file and leaves the counters of this scheme
            // untouched.
            new CounterInTemplateXML(scheme).SaveToDisk(counterFilePath);
          }
        }
      }
    }

    /// <summary>
    /// For each counter scheme whose file loads, every rich text and barcode entity bound to that
    /// scheme, across all label contents, gets a fresh value from AddValueToScheme, one call per
    /// entity. The counters' current values are then written back to the scheme.
    /// </summary>
    private void UpdateCountersInTemplate(Design labelDesign)
    {
      IEnumerable<UdfDataScheme> itemsList = labelDesign.GetDataSchemes(s => s.DataAdapter.TypeId == DataBindingConstants.SerializedCounterDataAdapterTypeId).ToList();
      foreach (UdfDataScheme dataScheme in itemsList ?? Enumerable.Empty<UdfDataScheme>())
      {
        SerializedCounterDataAdapter dataAdapter = dataScheme.DataAdapter as SerializedCounterDataAdapter;
        string counterFilePath = Path.Combine(this._countersCommonDataFolderPath, dataScheme.SchemeId.ToString() + ApplicationConstants.COUNTER_FILE_NAME);
        // break ends the whole loop, so the first scheme whose file fails to load also stops
        // updates for the schemes after it.
        if (!new CounterInTemplateXML().LoadFromFile(counterFilePath))
          break;
        foreach (LabelContent labelContent in labelDesign.Regions.SelectMany(x => x.LabelContents).ToList())
        {
          foreach (EntityBase labelEntity in labelContent.LabelEntities.Where(e => e is RichTextEntity || e is BarcodeEntity).ToList())
          {
            if (labelEntity is RichTextEntity richTextEntity)
            {
              if (richTextEntity.DataSchemeId.Equals(dataScheme.SchemeId))
              {
                richTextEntity.Value.Text = dataAdapter.AddValueToScheme();
                // Vertical conversion runs after the new text is set and before auto-fit, so
                // fitting measures the final text in bounds converted from inches to dots.
                if (richTextEntity.IsVerticalInputEnabled)
                  richTextEntity.Value = TextManipulationUtilities.VerticalizeText(richTextEntity.Value);
                if (richTextEntity.AutoFit)
                {
                  ITextRenderer textRenderer = RendererFactory.GetRenderer(richTextEntity.TypeId) as ITextRenderer;
                  Size bounds = new Size(richTextEntity.Width.InchesToDots(), richTextEntity.Height.InchesToDots());
                  textRenderer.AutoFitTextToBounds(richTextEntity, bounds);
                }
              }
            }
            else if (labelEntity is BarcodeEntity barcodeEntity && barcodeEntity.DataSchemeId.Equals(dataScheme.SchemeId))
            {
              barcodeEntity.Value = dataAdapter.AddValueToScheme();
              // Human-readable entities linked to the barcode are refreshed so they show the new
              // counter value.
              BarcodeHumanReadableEntitiesHelper.UpdateValueForHumanReadableEntities(barcodeEntity);
            }
          }
        }
        // Each pair holds a counter's position in Counters and its CurrentValue, for example (0,
        // value of the first counter), which RestoreCounterCurrentValues applies to the scheme.
        List<System.Collections.Generic.KeyValuePair<int, string>> values = dataAdapter.Counters.Select(c => new System.Collections.Generic.KeyValuePair<int, string>(dataAdapter.Counters.IndexOf(c), c.CurrentValue)).ToList();
        dataScheme.RestoreCounterCurrentValues(values, true);
      }
    }

    /// <summary>
    /// Prepares a template design for preview in the mapping editor. TemplateRegions and
    /// CachedBarcodeTemplates are cleared first so repeated calls do not pile up entries. For L6T
    /// templates, each entity, and one level of entities inside zone containers, is marked as a
    /// template.
    /// </summary>
    private void EntitiesHandler(PrintEngine.UDF.Design templateDesign, bool isL6tExtension)
    {
        templateDesign.TemplateRegions.Clear();
        CachedBarcodeTemplates.Clear();
        templateDesign.GetDataSchemes(x => true).ToArray();

        foreach (Region region in templateDesign.Regions)
        {
            region.OwnerDesign = templateDesign;

            if (isL6tExtension)
            {
                foreach (EntityBase entityBase in region.LabelEntities)
                {
                    entityBase.IsTemplate = true;
                    if (entityBase is ZoneContainerEntity entity)
                    {
                        foreach (EntityBase labelEntity in entity.LabelEntities)
                        {
                            labelEntity.IsTemplate = true;
                        }
                    }
                }
            }

            if (region.HasMirrorLinkedEntities)
            {
                foreach (LabelContent labelContent in region.LabelContents)
                {
                    region.EnsureEntitiesAreMirrorLinked(labelContent);
                }
            }

            // Every top-level entity is fixed in place and drawn without a border, but stays
            // selectable until the checks below turn selection off.
            foreach (EntityBase entity in region.LabelEntities)
            {
                entity.CanMove = false;
                entity.ResizePattern = ResizeHandleType.None;
                entity.CanResize = false;
                entity.CanSelect = true;
                entity.BorderWidth = 0.0;
                entity.DrawBorder = false;
            }

            // Placeholder barcodes stay selectable and are cached by trimmed name with their
            // current value; every other barcode becomes unselectable.
            foreach (BarcodeEntity barcodeEntity in region.LabelEntities.GetNonContainerEntities<BarcodeEntity>())
            {
                if (barcodeEntity.IsPlaceholder())
                {
                    barcodeEntity.DrawBorder = false;
                    barcodeEntity.IsLocked = false;
                    barcodeEntity.CanSelect = true;
                    KeyValuePair<string, string> item = new KeyValuePair<string, string>(barcodeEntity.Name.Trim(), barcodeEntity.Value);
                    CachedBarcodeTemplates.Add(item);
                }
                else
                {
                    barcodeEntity.CanSelect = false;
                }
            }

            foreach (RichTextEntity richTextEntity in region.LabelEntities.GetNonContainerEntities<RichTextEntity>())
            {
                // The original text is saved in the "TemplateValueText" property before it is
                // cleared. For entities that are not date-time entities, each paragraph is cut to
                // its first run and that run is emptied, so its formatting stays. Example: runs
                // "Lot: " and "123" become one empty run.
                if (richTextEntity.IsPlaceholder() || richTextEntity.HasPickList())
                {
                    richTextEntity.IsLocked = false;
                    richTextEntity.IsFixedSize = true;
                    richTextEntity.SetProperty("TemplateValueText", richTextEntity.Value.Text);

                    if (!richTextEntity.IsDateTimeEntity(templateDesign))
                    {
                        foreach (RichTextParagraph paragraph in richTextEntity.Value.Paragraphs)
                        {
                            while (paragraph.Runs.Count > 1)
                            {
                                paragraph.Runs.RemoveAt(1);
                            }

                            if (paragraph.Runs.Count == 1)
                            {
                                if (paragraph.Runs[0].Text == string.Empty && !richTextEntity.IsPlaceholder() && !richTextEntity.HasPickList())
                                {
                                    richTextEntity.CanSelect = false;
                                }

                                paragraph.Runs[0].Text = string.Empty;
                            }
                        }
                    }
                }
                else
                {
                    // Fixed text cannot be selected. When it is mirror-linked and editable, it is
                    // cleared if any linked entity is a placeholder or has a pick list; otherwise
                    // its value is refreshed from the links.
                    richTextEntity.CanSelect = false;

                    if (richTextEntity.HasMirrorLinkedEntitiesKey() && !richTextEntity.IsReadOnly)
                    {
                        var mirrorLinkedEntities = region.GetAllMirrorLinkedEntities(richTextEntity);
                        if (mirrorLinkedEntities.Any(e => e.IsPlaceholderOrHasPickList()))
                        {
                            RichTextDocument value = richTextEntity.Value;
                            value.Text = string.Empty;
                            richTextEntity.Value = value;
                        }
                        else
                        {
                            richTextEntity.UpdateValueForMirrorLinkedEntities();
                        }
                    }
                }
            }

            // Only placeholder images and groups are unlocked; all other images and groups keep
            // their lock state.
            foreach (EntityBase entity in region.LabelEntities.GetNonContainerEntities().Where<EntityBase>(x => x is ImageEntity || x is GroupEntity))
            {
                if (entity.IsPlaceholder())
                {
                    entity.IsLocked = false;
                }
            }

            // The copy is taken after every change above, so TemplateRegions holds the prepared
            // form of this region.
            templateDesign.TemplateRegions.Add(region.Clone(true));

            // This loop runs over all template regions on each pass, so earlier copies are visited
            // again; setting Parent to the same container again leaves them unchanged.
            foreach (Region templateRegion in templateDesign.TemplateRegions)
            {
                foreach (ZoneContainerEntity zoneContainer in templateRegion.LabelEntities.Where<EntityBase>(le => le is ZoneContainerEntity))
                {
                    foreach (RichTextEntity le in zoneContainer.LabelEntities)
                    {
                        le.Parent = zoneContainer;
                    }
                }
            }
        }
    }
  }
}
