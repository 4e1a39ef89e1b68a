using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using SolriVia.DataMapping;
using TORVOVO.DataPipeline.App.Mvvm;
using TORVOVO.MEF.Contracts;
using PrintEngine.UDF;

namespace TORVOVO.DataPipeline.App.DataMapping
{
    /// <summary>
    /// The template preview of the field-mapping editor: the mapped template fields show the first
    /// record of the sample file, and a data column dropped on a template field maps it to that field.
    /// </summary>
    public partial class EditMappingsViewModel
    {
        /// <summary>The template value of each field the preview has filled, to put back once the field is unmapped.</summary>
        private readonly ConditionalWeakTable<EntityBase, object[]> _sampleFileOriginalValues = new ConditionalWeakTable<EntityBase, object[]>();

        /// <summary>
        /// Fills the template fields of the design with the sample file's first record: each field that
        /// the mappings (when given, those of a template override) or else the field map pair with a data
        /// column shows that column's first value; a field filled earlier and mapped no more gets its
        /// template value back.
        /// </summary>
        private void PopulateSampleFileTemplate(Design design, FieldMap fieldMap, ObservableCollection<MappedPairViewModel> mappings = null)
        {
            if (design == null)
            {
                return;
            }

            var columnsByField = new Dictionary<string, DataColumnViewModel>(StringComparer.InvariantCultureIgnoreCase);
            if (mappings != null)
            {
                foreach (var mapping in mappings.Where(m => m.DataColumn != null && m.DataColumn.Index > 0 && !string.IsNullOrWhiteSpace(m.TemplateFieldName)))
                {
                    columnsByField[mapping.TemplateFieldName.Trim()] = mapping.DataColumn;
                }
            }
            else if (fieldMap != null)
            {
                foreach (var binding in fieldMap.Where(b => b.Target != null && b.Source != null && !string.IsNullOrWhiteSpace(b.Target.Key)))
                {
                    var column = DataColumns.FirstOrDefault(c => c.Index > 0 && c.Index == binding.Source.Index)
                                 ?? DataColumns.FirstOrDefault(c => c.Index > 0 && string.Equals(c.ColumnHeader, binding.Source.Name, StringComparison.InvariantCultureIgnoreCase));
                    if (column != null)
                    {
                        columnsByField[binding.Target.Key.Trim()] = column;
                    }
                }
            }

            var entities = design.Regions.SelectMany(r => r.LabelEntities.GetNonContainerEntities()).OfType<IDataBoundEntity>().Cast<EntityBase>().ToList();
            foreach (var entity in entities)
            {
                var textEntity = entity as IEntitySupportsText;
                if (!string.IsNullOrWhiteSpace(entity.Name) && columnsByField.TryGetValue(entity.Name.Trim(), out var column))
                {
                    var sample = column.ColumnsRowData.OfType<RichTextDocument>().FirstOrDefault();
                    if (sample == null)
                    {
                        continue;
                    }

                    if (textEntity != null && !_sampleFileOriginalValues.TryGetValue(entity, out _))
                    {
                        var original = textEntity.ValueAsObject;
                        _sampleFileOriginalValues.Add(entity, new[] { original is RichTextDocument document ? document.Clone() : original });
                    }

                    ((IDataBoundEntity)entity).SetValueFromData(sample);
                }
                else if (textEntity != null && _sampleFileOriginalValues.TryGetValue(entity, out var originalValue))
                {
                    textEntity.ValueAsObject = originalValue[0] is RichTextDocument document ? document.Clone() : originalValue[0];
                    _sampleFileOriginalValues.Remove(entity);
                }
            }
        }

        /// <summary>
        /// Applies a drop on the template preview: a data column dragged from the data preview onto a
        /// template field maps the column to that field (in the template override's mappings while an
        /// override is edited) and the preview shows its sample value. The design stays the same
        /// object; no entity is created or deleted and the data scheme is unchanged, so the history
        /// holds nothing to undo in the editor.
        /// </summary>
        private Design ManipulateDesignInPreview(Design design, EditorStateDto editorState, IDataObject dropDataObject, out UndoHistoryDto historyInformation)
        {
            historyInformation = new UndoHistoryDto();
            var dropped = dropDataObject?.GetData(typeof(ImportDataObject)) as ImportDataObject;
            if (design == null || dropped?.Column == null || editorState?.SelectedEntityIds == null)
            {
                return design;
            }

            var targetIds = new HashSet<Guid>(editorState.SelectedEntityIds);
            var target = design.Regions.SelectMany(r => r.LabelEntities.GetNonContainerEntities()).FirstOrDefault(e => targetIds.Contains(e.ID));
            var column = DataColumns.FirstOrDefault(c => c.Index > 0 && c.ColumnHeader == dropped.Column.Name);
            if (target == null || column == null || string.IsNullOrWhiteSpace(target.Name))
            {
                return design;
            }

            var overrideMappings = UseSelectedTemplatesOverrideList && SelectedTemplateOverrideModel != null ? SelectedTemplateOverrideModel.Mappings : null;
            var mapping = (overrideMappings ?? Mappings).FirstOrDefault(m => string.Equals(m.TemplateFieldName?.Trim(), target.Name.Trim(), StringComparison.InvariantCultureIgnoreCase));
            if (mapping == null)
            {
                return design;
            }

            mapping.DataColumn = column;
            _TempFieldMap = overrideMappings != null ? GenerateFieldMapResult(overrideMappings) : GenerateFieldMapResult();
            PopulateSampleFileTemplate(design, _TempFieldMap, overrideMappings);
            UpdateColumnImage();
            return design;
        }
    }
}
