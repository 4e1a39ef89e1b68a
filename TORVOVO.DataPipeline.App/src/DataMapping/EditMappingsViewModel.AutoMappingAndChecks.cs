/*
 * Matches the template's placeholder fields to data columns, clears those mappings again, and
 * checks template, sample and override files before the editor goes on. Each matcher first gathers
 * placeholders: the top-level entities of each region, or in line mode only the children of zone
 * containers. For each placeholder it looks for a column whose trimmed header equals the entity
 * name, ignoring case. If none matches, it tries the hint text for rich text, or the template
 * prompt property for barcodes and images. MapAllFields works on the single template's Mappings,
 * while GenerateTemplateOverrideMappedFields writes into one override model's own mappings. The
 * checks report problems through the user interaction service, mostly by queuing the message on
 * the current dispatcher.
 */
using TORVOVO.DataPipeline.App.Commands;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using SolriVia.DataMapping;
using TORVOVO.Common.Components;
using TORVOVO.Core;
using TORVOVO.Core.Services;
using TORVOVO.DataPipeline.App.Mvvm;
using PrintEngine.LabelEditor;
using TORVOVO.MEF.Contracts;
using PrintEngine.Common;
using PrintEngine.UDF;
using PrintEngine.UDF.Databinding;
using PrintEngine.UDF.Extensions;
using MemoryStream = System.IO.MemoryStream;
using TORVOVO.DataPipeline.App.Helpers;
using TORVOVO.DataPipeline.App.Properties;
using TORVOVO.Presentation;
using TORVOVO.Presentation.Controls;
using PrintEngine.Renderers;
using PrintEngine.UDF.DataAdapters;


namespace TORVOVO.DataPipeline.App.DataMapping
{
    public partial class EditMappingsViewModel : ViewModel, IDragSourceController
    {
        /// <summary>
        /// Auto-maps the placeholders of one override template into the override model whose path
        /// equals the file's path, compared exactly and with case. Unlike MapAllFields, it neither
        /// refreshes the preview nor sets _hasMatchedFields.
        /// </summary>
        private void GenerateTemplateOverrideMappedFields(LabelDesignFile templateDesignFile)
        {
            var design = templateDesignFile.UDFDesign;
            InitializeEditorStateDto();
            var currentTemplateOverrideModel = TemplateOverrideModels.FirstOrDefault(c => string.Equals(c.TemplateOverrideFilePath, templateDesignFile.FilePath));
            var fieldsWithHintsFromUDF = new ObservableCollection<EntityBase>();
            // In line mode, top-level entities that are not zone containers are never looked at.
            // Only placeholders nested one level inside containers count.
            foreach (var region in design.Regions)
            {
                foreach (var item in region.LabelEntities)
                {
                    if (!design.IsLineMode())
                    {
                        if (item.IsTemplate && item.IsPlaceholder())
                        {
                            fieldsWithHintsFromUDF.Add(item);
                        }
                    }
                    else
                    {
                        var zce = item as ZoneContainerEntity;
                        if (zce != null)
                        {
                            foreach (var zceItem in zce.LabelEntities)
                            {
                                if (zceItem.IsTemplate && zceItem.IsPlaceholder())
                                {
                                    fieldsWithHintsFromUDF.Add(zceItem);
                                }
                            }
                        }
                    }
                }
            }
            foreach (var item in fieldsWithHintsFromUDF)
            {
                // Reset for every entity, so a prompt read for one barcode or image never carries
                // over to the next entity.
                var templatePrompt = string.Empty;
                switch (item)
                {
                    case RichTextEntity textEntity:
                        // Example: a column header " Serial " matches a field named "serial",
                        // because both sides are trimmed and case is ignored. Mappings are then
                        // picked by an exact, untrimmed TemplateFieldName comparison.
                        var dataColumn = DataColumns.FirstOrDefault(c => string.Equals(c.ColumnHeader.Trim(), textEntity.Name.Trim(), StringComparison.OrdinalIgnoreCase));
                        if (dataColumn != null)
                        {
                            // Every mapping that has this field name gets the column, so
                            // placeholders that share a name end up on the same column.
                            foreach (var mp in currentTemplateOverrideModel.Mappings.Where(m => m.TemplateFieldName == textEntity.Name))
                            {
                                mp.DataColumn = dataColumn;
                            }
                        }
                        else if (textEntity.HintText != null && !textEntity.HintText.IsEmpty)
                        {
                            // A hint that matches no column leaves any earlier mapping for the
                            // field in place, as MapAllFields does.
                            dataColumn = DataColumns.FirstOrDefault(c => string.Equals(c.ColumnHeader.Trim(), textEntity.HintText.Text.Trim(), StringComparison.OrdinalIgnoreCase));
                            if (dataColumn != null)
                            {
                                foreach (var mp in currentTemplateOverrideModel.Mappings.Where(m => m.TemplateFieldName == textEntity.Name))
                                {
                                    mp.DataColumn = dataColumn;
                                }
                            }
                        }

                        break;
                    case BarcodeEntity barcodeEntity:
                        dataColumn = DataColumns.FirstOrDefault(c =>
                                string.Equals(c.ColumnHeader.Trim(), barcodeEntity.Name.Trim(),
                                    StringComparison.OrdinalIgnoreCase));
                        if (dataColumn != null)
                        {
                            foreach (var mpt in currentTemplateOverrideModel.Mappings.Where(m =>
                                         m.TemplateFieldName == barcodeEntity.Name))
                            {
                                mpt.DataColumn = dataColumn;
                            }
                        }
                        else
                        {
                            // The prompt is compared untrimmed against the trimmed header, so a
                            // prompt " SKU" would not match a header "SKU".
                            if (barcodeEntity.ContainsStringPropertyKey(TEMPLATE_PROMPT_KEY))
                            {
                                templatePrompt = barcodeEntity.GetStringProperty(TEMPLATE_PROMPT_KEY);
                                dataColumn = DataColumns.FirstOrDefault(c =>
                                    string.Equals(c.ColumnHeader.Trim(), templatePrompt, StringComparison.OrdinalIgnoreCase));
                                // When the prompt matches no column, the field's existing
                                // mappings are kept.
                                if (dataColumn != null)
                                {
                                    foreach (var mpt in currentTemplateOverrideModel.Mappings.Where(m =>
                                                 m.TemplateFieldName == barcodeEntity.Name))
                                    {
                                        mpt.DataColumn = dataColumn;
                                    }
                                }
                            }
                        }

                        break;

                    case ImageEntity imageEntity:
                        dataColumn = DataColumns.FirstOrDefault(c =>
                            string.Equals(c.ColumnHeader.Trim(), imageEntity.Name.Trim(),
                                StringComparison.OrdinalIgnoreCase));
                        if (dataColumn != null)
                        {
                            foreach (var mpt in currentTemplateOverrideModel.Mappings.Where(m =>
                                         m.TemplateFieldName == imageEntity.Name))
                            {
                                mpt.DataColumn = dataColumn;
                            }
                        }
                        else
                        {
                            // Images use the same name-then-prompt order as barcodes.
                            if (imageEntity.ContainsStringPropertyKey(TEMPLATE_PROMPT_KEY))
                            {
                                templatePrompt = imageEntity.GetStringProperty(TEMPLATE_PROMPT_KEY);
                                dataColumn = DataColumns.FirstOrDefault(c =>
                                    string.Equals(c.ColumnHeader.Trim(), templatePrompt, StringComparison.OrdinalIgnoreCase));
                                if (dataColumn != null)
                                {
                                    // Besides mappings for this field, any mapping already bound
                                    // to a column whose header equals the prompt is also pointed
                                    // at the found column, whatever its field name.
                                    foreach (var mpt in currentTemplateOverrideModel.Mappings.Where(m =>
                                                 m.TemplateFieldName == imageEntity.Name || (m.DataColumn != null &&
                                                 string.Equals(m.DataColumn.ColumnHeader.Trim(), templatePrompt,
                                                 StringComparison.OrdinalIgnoreCase))))
                                    {
                                        mpt.DataColumn = dataColumn;
                                    }
                                }
                            }
                        }
                        break;
                }
            }
        }
        /// <summary>
        /// Auto-maps every placeholder of the single loaded template into Mappings, then refreshes
        /// the preview and marks fields as matched. Earlier mappings are only overwritten where a
        /// column is found.
        /// </summary>
        private void MapAllFields()
        {
            // Both flags must be set for the override path. It returns early, so the preview
            // refresh below is skipped there, but _hasMatchedFields is still set.
            if (UseSelectedTemplatesOverrideList && UseMultipleTemplates)
            {
                MapAllFieldsForTemplateOverride();
                _hasMatchedFields = true;
                return;
            }

            var design = LabelFile.UDFDesign;
            // Line mode is read from the editor state here, where the override version asks the
            // design directly.
            var editorState = InitializeEditorStateDto();
            var fieldsWithHintsFromUDF = new ObservableCollection<EntityBase>();
            foreach (var region in design.Regions)
            {
                foreach (var item in region.LabelEntities)
                {
                    if (!editorState.IsLineMode)
                    {
                        if (item.IsTemplate && item.IsPlaceholder())
                        {
                            fieldsWithHintsFromUDF.Add(item);
                        }
                    }
                    else
                    {
                        var zce = item as ZoneContainerEntity;
                        if (zce != null)
                        {
                            foreach (var zceItem in zce.LabelEntities)
                            {
                                if (zceItem.IsTemplate && zceItem.IsPlaceholder())
                                {
                                    fieldsWithHintsFromUDF.Add(zceItem);
                                }
                            }
                        }
                    }
                }
            }
            foreach (var item in fieldsWithHintsFromUDF)
            {
                var templatePrompt = string.Empty;
                switch (item)
                {
                    case RichTextEntity textEntity:
                        var dataColumn = DataColumns.FirstOrDefault(c => string.Equals(c.ColumnHeader.Trim(), textEntity.Name.Trim(), StringComparison.OrdinalIgnoreCase));
                        if (dataColumn != null)
                        {
                            // Select is lazy, so ToList is what actually runs the assignments.
                            // Without it, no mapping would change.
                            Mappings
                                .Where(m => m.TemplateFieldName == textEntity.Name)
                                .Select(m => m.DataColumn = dataColumn).ToList();
                        }
                        else if(textEntity.HintText != null && !textEntity.HintText.IsEmpty)
                        {
                            dataColumn = DataColumns.FirstOrDefault(c => string.Equals(c.ColumnHeader.Trim(), textEntity.HintText.Text.Trim(), StringComparison.OrdinalIgnoreCase));
                            if (dataColumn != null)
                            {
                                Mappings
                                    .Where(m => m.TemplateFieldName == textEntity.Name)
                                    .Select(m => m.DataColumn = dataColumn).ToList();
                            }
                            else
                            {
                                // Only the local variable takes the field's last existing column.
                                // Mappings themselves are left untouched when the hint finds no
                                // column.
                                dataColumn = Mappings.LastOrDefault(m => m.TemplateFieldName == textEntity.Name)?.DataColumn;
                            }
                        }

                        break;
                    case BarcodeEntity barcodeEntity:
                        dataColumn = DataColumns.FirstOrDefault(c =>
                                string.Equals(c.ColumnHeader.Trim(), barcodeEntity.Name.Trim(),
                                    StringComparison.OrdinalIgnoreCase));
                        if (dataColumn != null)
                        {
                            Mappings
                            .Where(m => m.TemplateFieldName == barcodeEntity.Name)
                                .Select(m => m.DataColumn = dataColumn).ToList();
                        }
                        else
                        {
                            if (barcodeEntity.ContainsStringPropertyKey(TEMPLATE_PROMPT_KEY))
                            {
                                templatePrompt = barcodeEntity.GetStringProperty(TEMPLATE_PROMPT_KEY);
                                dataColumn = DataColumns.FirstOrDefault(c =>
                                    string.Equals(c.ColumnHeader.Trim(), templatePrompt, StringComparison.OrdinalIgnoreCase));
                                if (dataColumn != null)
                                {
                                    Mappings
                                    .Where(m => m.TemplateFieldName == barcodeEntity.Name)
                                        .Select(m => m.DataColumn = dataColumn).ToList();
                                }
                                else
                                {
                                    dataColumn = Mappings.LastOrDefault(m => m.TemplateFieldName == barcodeEntity.Name)?.DataColumn;
                                }
                            }
                        }
                        break;
                    case ImageEntity imageEntity:
                        dataColumn = DataColumns.FirstOrDefault(c =>
                            string.Equals(c.ColumnHeader.Trim(), imageEntity.Name.Trim(),
                                StringComparison.OrdinalIgnoreCase));
                        if (dataColumn != null)
                        {
                            Mappings
                            .Where(m => m.TemplateFieldName == imageEntity.Name)
                                .Select(m => m.DataColumn = dataColumn).ToList();
                        }
                        else
                        {
                            if (imageEntity.ContainsStringPropertyKey(TEMPLATE_PROMPT_KEY))
                            {
                                templatePrompt = imageEntity.GetStringProperty(TEMPLATE_PROMPT_KEY);
                                dataColumn = DataColumns.FirstOrDefault(c =>
                                    string.Equals(c.ColumnHeader.Trim(), templatePrompt, StringComparison.OrdinalIgnoreCase));
                                if (dataColumn != null)
                                {
                                    // As in the override version, mappings already on a column
                                    // named like the prompt are moved to the found column too.
                                    Mappings
                                        .Where(m => m.TemplateFieldName == imageEntity.Name || (m.DataColumn != null &&
                                        string.Equals(m.DataColumn.ColumnHeader.Trim(), templatePrompt,
                                        StringComparison.OrdinalIgnoreCase)))
                                        .Select(m => m.DataColumn = dataColumn).ToList();
                                }
                                else
                                {
                                    dataColumn = Mappings.LastOrDefault(m => m.TemplateFieldName == imageEntity.Name)?.DataColumn;
                                }
                            }
                        }
                        break;
                }
            }
            // Runs after every assignment so the preview shows the final mapping state.
            UpdateTemplateMappingsPreview();
            _hasMatchedFields = true;
        }

        /// <summary>
        /// Resets mappings to the field names freshly read from the template files. In override
        /// mode every override model is emptied and rebuilt; otherwise only the single template's
        /// mappings are. Only the single-template branch also resets the drag and match flags and
        /// _TempFieldMap.
        /// </summary>
        private void ClearAllMappedFields()
        {
            if (UseSelectedTemplatesOverrideList && UseMultipleTemplates)
            {
                foreach (var tempOverride in TemplateOverrideModels)
                {
                    tempOverride.Mappings.Clear();
                    // Reload the field names before RegisterMappings, so the new mappings are
                    // built from this template's fields.
                    LoadFieldNamesFromUdf(tempOverride.TemplateOverrideFilePath, true);
                    RegisterMappings(tempOverride);
                    GenerateFieldMapResult();
                }

                // Built after the loop, so the result covers every override's rebuilt mappings.
                TempTemplateOverrideFieldMaps = GenerateTemplateOverrideFieldMapResult();
                // Loaded last so the field names left loaded belong to the selected override, not
                // to the last one in the loop. SelectedTemplateOverrideModel must be non-null
                // here.
                LoadFieldNamesFromUdf(SelectedTemplateOverrideModel.TemplateOverrideFilePath, true);
                UpdateColumnImage();
                FieldMapDtoCount = 0;
            }
            else
            {
                LoadFieldNamesFromUdf(TemplateFilePath, true);
                RegisterMappings();
                GenerateFieldMapResult();
                UpdateColumnImage();
                FieldMapDtoCount = 0;
                _hasDragDropped = false;
                _hasMatchedFields = false;
                _TempFieldMap = null;
            }

        }

        /// <summary>
        /// Clears the template path and the sample path when they name files that no longer exist,
        /// and queues an error for each. Both checks run independently, so up to two messages can
        /// be queued.
        /// </summary>
        private void MissingFilesCheck() 
        {
            // File.Exists returns false for an empty path, so the IsNullOrEmpty test keeps an
            // unset path from raising an error.
            if (!File.Exists(TemplateFilePath) && !string.IsNullOrEmpty(TemplateFilePath))
            {
                TemplateFilePath = string.Empty;
                TemplateFileName = string.Empty;
                var userInteraction = BWServiceLocator.Current.GetUserInteractionService();
                var response = new MessageViewModel(Resources.ErrorTemplateFileMissing, MessageBoxButton.OK,
                    MessageBoxImage.Error);
                // BeginInvoke queues the message on the calling thread's dispatcher, so it shows
                // after the current work finishes instead of in the middle of the check.
                Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                {
                    userInteraction.Show(response, Resources.DataPipeline_Title);
                }));
            }

            if (!File.Exists(SampleFileFullPath) && !string.IsNullOrEmpty(SampleFileFullPath))
            {
                SampleFileFullPath = string.Empty;
                var userInteraction = BWServiceLocator.Current.GetUserInteractionService();
                var response = new MessageViewModel(Resources.ErrorInputSampleFileMissing, MessageBoxButton.OK,
                    MessageBoxImage.Error);
                Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                {
                    userInteraction.Show(response, Resources.DataPipeline_Title);
                }));
            }
        }

        /// <summary>
        /// Returns true outside override mode. In override mode it returns true when every override
        /// shares the same part Id, or otherwise when a printer column is set. It returns false
        /// when stored part info cannot be parsed. A malformed template file is raised as
        /// ArgumentException.
        /// </summary>
        private bool TemplateOverrideAndPrinterOverrideSupplyCheck()
        {
            if (!UseMultipleTemplates || !UseSelectedTemplatesOverrideList)
            {
                return true;
            }
            // Cleared on each call so part names from earlier runs don't pile up. Only templates
            // whose PartInfo is loaded here add a name.
            _labelPartNumbers.Clear();
            foreach (var tempOverride in TemplateOverrideModels)
            {
                if (tempOverride.LabelFile.PartInfo == null)
                {
                    // PartInfo is read from the file only when the model lacks it, so later calls
                    // reuse the cached value. The stream is disposed after each template.
                    using (var fileStream = File.OpenRead(tempOverride.TemplateOverrideFilePath))
                    {
                        Dictionary<string, string> udfMetadata;
                        var udfSerializer = new UdfSerializer();
                        try
                        {
                            udfSerializer.Deserialize(fileStream, out udfMetadata);
                        }
                        catch (Exception exception)
                            when (exception is EndOfStreamException || exception is InvalidFileFormatException)
                        {
                            // Only end-of-stream and format errors are wrapped with the
                            // bad-template message; other exceptions pass through unchanged.
                            throw new ArgumentException(Resources.ErrorMessageBadTemplateFile, exception);
                        }

                        if (udfMetadata != null && udfMetadata.ContainsKey("PartInfo"))
                        {
                            try
                            {
                                var partInfo = PrintEngine.LabelPartsDB.LabelPartInfo.CreateFromBasicData(udfMetadata["PartInfo"]);
                                tempOverride.LabelFile.PartInfo = partInfo;
                                _labelPartNumbers.Add(partInfo.Name);
                            }
                            catch
                            {
                                return false;
                            }
                        }
                    }
                }
            }
            // A template whose metadata has no PartInfo keeps a null PartInfo, which compares
            // as a missing Id below. An empty override list makes First throw.
            var labelPartInfo = TemplateOverrideModels.First().LabelFile;
            // Example: part Ids A, A, B are not all equal, so the result depends on
            // PrinterColumnName; Ids A, A, A return true. Two null PartInfos compare equal.
            if (TemplateOverrideModels.All(x => x.LabelFile.PartInfo?.Id == labelPartInfo.PartInfo?.Id))
            {
                return true;
            }
            return !string.IsNullOrEmpty(PrinterColumnName);
        }
        /// <summary>
        /// Warns about the sample file from what data holds. Null gives the update warning, a list
        /// of column metadata or strings gives the missing-mappings warning, and any other value
        /// shows nothing.
        /// </summary>
        private void SampleFileChangesCheck(object data)
        {
            if (data == null)
            {
                var userInteraction = BWServiceLocator.Current.GetUserInteractionService();
                var response = new MessageViewModel(Resources.ErrorInputSampleFileUpdate, MessageBoxButton.OK,
                    MessageBoxImage.Warning);
                Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                {
                    userInteraction.Show(response, Resources.DataPipeline_Title);
                }));
            }
            else if (data.GetType() == typeof(List<DataSourceColumnMetadata>) || data.GetType() == typeof(List<string>))
            {
                var userInteraction = BWServiceLocator.Current.GetUserInteractionService();
                var response = new MessageViewModel(Resources.ErrorMissingMappings, MessageBoxButton.OK,
                    MessageBoxImage.Warning);
                Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                {
                    userInteraction.Show(response, Resources.DataPipeline_Title);
                }));
            }
        }
        /// <summary>
        /// Returns every placeholder on the preview editor's design whose name equals the selected
        /// entity's, comparing exactly and with case. Regions and zone containers are walked as the
        /// matchers do. The selected entity itself is included when it sits on that design.
        /// </summary>
        private ObservableCollection<EntityBase> GetSameNamedEntityBases(EntityBase selectedEntity)
        {
            var sameNamedItems = new ObservableCollection<EntityBase>();
            foreach (var region in TemplatePreviewEditor.EditorSurface.LabelDesign.Regions)
            {
                foreach (var item in region.LabelEntities)
                {
                    if (!TemplatePreviewEditor.EditorSurface.LabelDesign.IsLineMode())
                    {
                        if (item.IsTemplate && item.IsPlaceholder() && item.Name == selectedEntity.Name)
                        {
                            sameNamedItems.Add(item);
                        }
                    }
                    else if (TemplatePreviewEditor.EditorSurface.LabelDesign.IsLineMode())
                    {
                        var zce = item as ZoneContainerEntity;
                        if (zce != null)
                        {
                            foreach (var zceItem in zce.LabelEntities)
                            {
                                if (zceItem.IsTemplate && zceItem.IsPlaceholder() && zceItem.Name == selectedEntity.Name)
                                {
                                    sameNamedItems.Add(zceItem);
                                }
                            }
                        }
                    }
                }
            }

            return sameNamedItems;
        }
        /// <summary>
        /// On a bad extension it shows the error first, then reverts to the last valid template
        /// path if there is one, or else clears it.
        /// </summary>
        private void ValidateTemplateFileExtensions()
        {
            if (!IsValidTemplateFileExtension(TemplateFilePath))
            {
                var isPriorFile = !string.IsNullOrEmpty(LastValidTemplateFilePath);
                ShowInvalidFileTypeError(Resources.Error_IncorrectTemplateExtension, isPriorFile);
                TemplateFilePath = isPriorFile ? LastValidTemplateFilePath : string.Empty;
            }
        }

        /// <summary>
        /// When a prior file exists, the retaining-file note is added on a new line. Unlike the
        /// other checks, this message is shown by a direct call rather than queued on the
        /// dispatcher.
        /// </summary>
        private void ShowInvalidFileTypeError(string errorMessage, bool isPriorFile)
        {
            var responseViewModel = new MessageViewModel(
                isPriorFile ? errorMessage + Environment.NewLine + Resources.RetainingFile : errorMessage,
                MessageBoxButton.OK, MessageBoxImage.Error);
            BWServiceLocator.Current.GetUserInteractionService().Show(responseViewModel,
                Resources.Error_InvalidFileType);
        }
    }
}
