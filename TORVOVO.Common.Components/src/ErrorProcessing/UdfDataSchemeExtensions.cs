/*
 * Extension methods that move a data scheme's records into a label design and keep the design in
 * step with the scheme. RefreshDesignData reloads the scheme and writes each result-table cell
 * into its bound entities; entities whose row or column is out of range are cleared or removed.
 * Apply lets the scheme itself update the design and records the changes as history items:
 * deletions first, then the data-source change, then any auto-fit changes. AutoFit and
 * autoFitEntity resize bound rich-text and barcode entities so they fit the zone they overlap
 * most. Other helpers handle counter adapters, GS1 recombination, clearing bindings and refreshing
 * the scheme list of a MultiSchemeAdapter.
 */
using ImageProcessing;
using TORVOVO.Common.Components;
using TORVOVO.CommonData;
using TORVOVO.Enterprise.SchemeManagement;
using PrintEngine.Common;
using PrintEngine.Common.Framework.Extensions;
using PrintEngine.LabelEditor;
using PrintEngine.LabelEditor.CommandHistory;
using PrintEngine.LabelPartsDB;
using PrintEngine.UDF;
using PrintEngine.UDF.Databinding;
using PrintEngine.UDF.Databinding.CombinedFields;
using PrintEngine.UDF.Databinding.DateTimeData;
using PrintEngine.UDF.Databinding.SerializedData;
using PrintEngine.UDF.Databinding.Sql;
using PrintEngine.UDF.DataProvider;
using PrintEngine.UDF.DataProvider.Sql;
using PrintEngine.UDF.Exceptions;
using PrintEngine.UDF.UDFFilePropertiesView;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using TORVOVO.Common.Components.ErrorProcessing;
using TORVOVO.Common.Components.Extensions;
using log4net;
using TORVOVO.Core;
using TORVOVO.Presentation;
using TORVOVO.Common.Components.CustomApp;
using PrintEngine.LabelShapePropertiesControl;
using PrintEngine.Renderers;
using PrintEngine.UDF.Logic;
using System.ComponentModel.Composition;
using PrintEngine.UDF.Filters;
using PrintEngine.UDF.FilterEditor;
using PrintEngine.BarcodeLibrary;

namespace TORVOVO.Common.Components.ErrorProcessing
{
    public static class UdfDataSchemeExtensions
    {
        /// <summary>
        /// Rehook the correct recombine method for ensuring an exact roundtrip of entire record.
        /// </summary>
        public static void RehookGs1GeneratedAdapters(this Design design,
            Func<Gs1GeneratedDataAdapter, Func<IEnumerable<Gs1ResolvedElementString>, string>> recombineRowFactory)
        {
            // A null design or factory makes the call do nothing.
            if (design == null || recombineRowFactory == null)
            {
                return;
            }

            foreach (var scheme in design.GetDataSchemes(x => x.DataAdapter is Gs1GeneratedDataAdapter))
            {
                var dataAdapter = scheme.DataAdapter as Gs1GeneratedDataAdapter;
                if (dataAdapter != null)
                {
                    // The factory is called once per adapter, so each adapter can get a recombine
                    // function built for that adapter.
                    dataAdapter.RecombineRow = recombineRowFactory(dataAdapter);
                }
            }
        }

        public static void AutoFit(this UdfDataScheme data,
            Region region,
            IEnumerable<int> affectedLabels,
            LabelPartInfo partInfo,
            EditorSurface editorSurface)
        {
            // Works per column: each entity whose DataColumn equals the column's position in
            // data.Columns is fitted again on every affected label. The same work is repeated for
            // each of the column's formats.
            foreach (DataSourceColumnMetadata columnMetadata in data.Columns)
            {
                foreach (ColumnFormat columnFormat in columnMetadata.ColumnFormats)
                {
                    foreach (int labelNumber in affectedLabels)
                    {
                        var content = region.LabelContents.CreateLabelContent(labelNumber);
                        // The zones are rebuilt for each label number, because the zone chosen for
                        // an entity depends on the label.
                        var zones = UdfObjectOperations.CreateZones(region, labelNumber, partInfo);

                        //AutoFit should be applied to all entities including the Terminal strip ones, Use LabelEntities instead of GetDataAllBoundEntites.
                        //GetDataAllBoundEntites ignores the entities under Terminal strip zone.

                        if (editorSurface.IsLineMode)
                        {
                            // In line mode, each top-level entity of the content is cast to
                            // ZoneContainerEntity and its child entities are searched instead. An
                            // entity of any other type would fail the cast.
                            foreach (EntityBase zone in content.LabelEntities)
                            {
                                foreach (var entity in ((ZoneContainerEntity)zone).LabelEntities.OfType<IDataBoundEntity>())
                                {
                                    if ((entity.DataSchemeId == data.SchemeId)
                                        && (entity.DataColumn == data.Columns.ToList().IndexOf(columnMetadata)))
                                    {
                                        autoFitEntity(entity as EntityBase, zones, labelNumber, editorSurface);
                                    }
                                }
                            }
                            // Line mode skips the flat search below, so no entity is fitted twice.
                            continue;
                        }

                        foreach (var entity in content.LabelEntities.OfType<IDataBoundEntity>())
                        {
                            if ((entity.DataSchemeId == data.SchemeId)
                                && (entity.DataColumn == data.Columns.ToList().IndexOf(columnMetadata)))
                            {
                                autoFitEntity(entity as EntityBase, zones, labelNumber, editorSurface);
                            }
                        }
                    }
                }
            }
        }

        public static void RefreshDesignData(this UdfDataScheme udfDataScheme, Design design)
        {
            RefreshDesignData(udfDataScheme, design, false);
        }

        public static void RefreshDesignData(this UdfDataScheme udfDataScheme, Design design, bool isLayoutAcrossTerminalStripZones)
        {
            ExceptionHelper.EnsureArgumentNotNull(udfDataScheme, "udfDataScheme");
            ExceptionHelper.EnsureArgumentNotNull(design, "design");

            // A null result table is treated as an error and throws. An empty table does not
            // throw; its entities go to the out-of-range branch instead.
            if (udfDataScheme.ResultTable == null)
            {
                //NB It quite possibly that adapter failed to retrieve data hence result table is null for this scheme.
                //Empty result table is not exception.
                throw new NullReferenceException("udfDataScheme.ResultTable is null");
            }

            // this flag is a workaround for a curious situation.
            // In case of this issue we can have DataBoundEntities right after RefreshData and before SetDefaultEntityProtoType we can have few DataBoundEntities with DataScheme lined up by DragDropAcrossZonesLayoutManager right before GetDefaultProtoType.{0D9608E3-7C5B-4E77-82C4-EBC54BC25BEB}    
            bool defaultEntityProtoTypeSet = false;
            {
                // Reloads the scheme's data before any entity is updated; every check below uses
                // the reloaded ResultTable.
                udfDataScheme.RefreshData();
                //Dependent schemes can't have this combination of adapters due to the way MultiSchemeAdapter works: it changes Parent record on every record in its result table
                foreach (var region in design.Regions)
                {
                    var dataBoundEntites = region.GetDataAllBoundEntites(udfDataScheme.SchemeId).Cast<IDataBoundEntity>();
                    if (udfDataScheme.DataAdapter is DateTimeDataAdapter)
                    {
                        // For date-time schemes, only rich-text entities whose text is not empty
                        // are updated. Other entities bound to the scheme are left as they are.
                        dataBoundEntites = dataBoundEntites.Where(x => (x as RichTextEntity) != null && (x as RichTextEntity).Value.Text != string.Empty);
                    }

                    foreach (var item in dataBoundEntites)
                    {
                        // "result" table may have less rows or columns than in "UDF" table
                        if (item.DataRow < udfDataScheme.ResultTable.RowCount && item.DataColumn < udfDataScheme.ResultTable.ColumnCount)
                        {
                            RichTextDocument record = null;
                            if (udfDataScheme.DataAdapter is MultiSchemeAdapter)
                            {
                                // For a MultiSchemeAdapter the row comes from the label number of
                                // the entity's first content, not from DataRow; it must lie
                                // between 0 and RowCount - 1.
                                int? parentRow = ((EntityBase)item).Contents.FirstOrDefault()?.LabelNumber;
                                if (parentRow != null && parentRow >= 0 && parentRow < udfDataScheme.ResultTable.RowCount)
                                {
                                    {
                                        // A template entity is filled only when the table has more
                                        // than one row. With a single row, only entities that are
                                        // not templates get the record.
                                        if (udfDataScheme.ResultTable.RowCount > 1 || !((EntityBase)item).IsTemplate)
                                        {
                                            record = udfDataScheme.ResultTable.GetRow((int)parentRow).GetData(item.DataColumn);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // The flag is local to this call and covers all regions, so the
                                // prototype check runs at most once per refresh, on the first
                                // entity that reaches this branch.
                                if (udfDataScheme.LayoutManager is DragDropAcrossZonesLayoutManager && !defaultEntityProtoTypeSet)
                                {
                                    if ((udfDataScheme.LayoutManager as DragDropAcrossZonesLayoutManager).GetDefaultEntityProtoType() == null)
                                    {
                                        // The first such entity becomes the layout manager's
                                        // default prototype, but only if no prototype has been set
                                        // yet.
                                        udfDataScheme.LayoutManager.SetDefaultEntityProtoType(item as EntityBase);
                                    }
                                    defaultEntityProtoTypeSet = true;
                                }
                                record = udfDataScheme.ResultTable.GetRow(item.DataRow).GetData(item.DataColumn);
                            }


                            // A null record leaves the entity's value unchanged, but its
                            // human-readable text is still updated.
                            if (record != null)
                            {
                                item.SetValueFromData(record);
                            }
                            BarcodeHumanReadableEntitiesHelper.UpdateValueForHumanReadableEntities(item);
                        }
                        else
                        {
                            if (isLayoutAcrossTerminalStripZones)
                            {
                                //PrintEngine uses empty data to draw an object.
                                item.SetValueFromData(new RichTextDocument());
                                // When layout spans terminal-strip zones, the entity is kept with
                                // empty data and unbound from the scheme instead of being removed.
                                item.DataSchemeId = Guid.Empty;
                            }
                            else if (!(udfDataScheme.DataAdapter is SerializedCounterDataAdapter))
                            {
                                region.RemoveLabelEntity((EntityBase)item);
                                //Remove the human readable text which was associated with this entity. 
                                BarcodeHumanReadableEntitiesHelper.RemoveHumanReadableText(item);
                            }
                        }
                    }
                }
            }
        }

        public static void Apply(this UdfDataScheme udfDataScheme, LabelDesignFile designFile, Action<IHistoryItem> pushHistory)
        {
            ExceptionHelper.EnsureArgumentNotNull(udfDataScheme, "udfDataScheme");
            ExceptionHelper.EnsureArgumentNotNull(designFile, "design");

            // The affected labels are worked out from the first side's columns per sheet.
            var affectedLabels = udfDataScheme.BuildListOfAffectedLabelNumbers(designFile.UDFDesign.FirstSide.PageProperties.ColumnsPerSheet);

            Apply(udfDataScheme, designFile, pushHistory, affectedLabels);
        }

        public static void Apply(this UdfDataScheme udfDataScheme, LabelDesignFile designFile, Action<IHistoryItem> pushHistory, int[] affectedLabelNumbers)
        {
            int[] ignored;
            // Calls the full overload and discards the list of labels that lost entities.
            Apply(udfDataScheme, designFile, affectedLabelNumbers, pushHistory, out ignored);
        }

        public static void Apply(this UdfDataScheme udfDataScheme, LabelDesignFile designFile, int[] affectedLabelNumbers, Action<IHistoryItem> pushHistory, out int[] labelsWithRemovedEntities)
        {
            ExceptionHelper.EnsureArgumentNotNull(udfDataScheme, "udfDataScheme");
            ExceptionHelper.EnsureArgumentNotNull(designFile, "design");

            // The design's current scheme with this id is looked up before ApplyDataSchemeToDesign
            // runs, and is then passed with the applied scheme to the data-source history item.
            var scheme = designFile.UDFDesign.GetDataScheme(udfDataScheme.SchemeId);
            var deletedEntities = udfDataScheme.ApplyDataSchemeToDesign(designFile.UDFDesign, affectedLabelNumbers).ToArray();
            // Lists each label number that had an entity deleted, once per label, for callers that
            // need to refresh those labels.
            labelsWithRemovedEntities = deletedEntities.SelectMany(x => x.GetLabelNumbers()).Distinct().ToArray();

            // History is pushed in a fixed order: deleted entities, then the data-source change,
            // then each auto-fit change returned by EnsureAutoFit.
            pushHistory(new DeleteSelectionHistoryItem(deletedEntities));
            pushHistory(new AddDbDataSourceHistoryItem(designFile.UDFDesign, udfDataScheme, scheme));
            designFile.EnsureAutoFit(udfDataScheme, affectedLabelNumbers).ForEach(pushHistory);
        }

        public static void CleanDataFromUdfDataScheme(this UdfDataScheme udfDataScheme, Design design, Guid schemeId)
        {
            // Guid.Empty is skipped, so only entities bound to a real scheme id are cleared. The
            // passed scheme's own data is not used.
            if (schemeId != Guid.Empty)
            {
                foreach (var region in design.Regions)
                {
                    foreach (var item in region.GetDataAllBoundEntites(schemeId).Cast<IDataBoundEntity>())
                    {
                        item.SetValueFromData(new RichTextDocument());
                        // Entities are not removed; each gets an empty document and is unbound
                        // from the scheme.
                        item.DataSchemeId = Guid.Empty;
                    }
                }
            }
        }

        public static void FillCounterResultTableToNumberOfElements(this UdfDataScheme udfDataScheme, int numberOfElements)
        {
            SerializedCounterDataAdapter counterdataAdapter = udfDataScheme.DataAdapter as SerializedCounterDataAdapter;
            if (counterdataAdapter != null)
            {
                // The loop bound is inclusive, so AddNextValue runs numberOfElements + 1 times;
                // for example, 3 gives four calls. Adapters that are not counters are ignored.
                for (int i = 0; i <= numberOfElements; i++)
                {
                    counterdataAdapter.AddNextValue();
                }
            }
        }

        public static List<KeyValuePair<int, string>> GetCounterCurrentValues(this UdfDataScheme udfDataScheme)
        {
            return CounterHelper.GetCounterCurrentValues(udfDataScheme);
        }

        public static void RestoreCounterCurrentValues(this UdfDataScheme udfDataScheme, List<KeyValuePair<int, string>> currentValues, bool isResetTable)
        {
            CounterHelper.RestoreCounterCurrentValues(udfDataScheme, currentValues, isResetTable);
        }

        public static void ResetCounterDataScheme(this UdfDataScheme udfDataScheme)
        {
            SerializedCounterDataAdapter counterdataAdapter = udfDataScheme.DataAdapter as SerializedCounterDataAdapter;
            // The counter is reset only when its adapter is set to reset on open.
            if (counterdataAdapter != null && counterdataAdapter.IsResetOnOpen)
            {
                counterdataAdapter.ResetCounter();
            }
        }

        /// ‘MultiSchemeAdapter’ works with a list of ‘UdfDataScheme’ instances. 
        /// These ‘UdfDataScheme’ instances are in part stored in the UDF file.
        /// Unfortunately this will contain inconsistencies. 
        /// EG, the currently applied scheme needs to have the latest records in its result table, but the ‘UdfDataScheme’ related to the selected scheme (in ‘MultiSchemeAdapter’) holds old records in the result table.
        /// To solve this problem, we’re replacing all ‘UdfDataScheme’ instances found in the list by the latest version found in the ‘PrintEngine.UDF.Design’ instance.
        public static void UpdateSchemesToLatestVersionInMultiSchemeAdapter(this UdfDataScheme udfDataScheme, Design design)
        {
            MultiSchemeAdapter multiSchemeAdapter = udfDataScheme.DataAdapter as MultiSchemeAdapter;
            if (multiSchemeAdapter != null)
            {
                // The replacements are collected in a separate list first, because Schemes is
                // being enumerated and cannot be changed until the loop ends.
                var schemes = new List<UdfDataScheme>();
                foreach (var scheme in multiSchemeAdapter.Schemes)
                {
                    // Looks for a scheme with the same SchemeId among all of the design's schemes;
                    // if none is found, the adapter's own copy is kept. The order of Schemes does
                    // not change.
                    UdfDataScheme foundScheme = design.GetDataSchemes(ds => true).FirstOrDefault(ds => ds.SchemeId == scheme.SchemeId);
                    if (foundScheme != null)
                    {
                        schemes.Add(foundScheme);
                    }
                    else
                    {
                        schemes.Add(scheme);
                    }
                }
                multiSchemeAdapter.Schemes.Clear();
                multiSchemeAdapter.Schemes.AddRange(schemes);
            }
        }

        private static void autoFitEntity(EntityBase entity, List<ZoneItem> zones, int labelNumber, EditorSurface editorSurface)
        {
            try
            {
                // The entity's renderer measures the entity, and that size is placed at the
                // entity's position converted from inches to dots.
                var measuredSize = RendererFactory.GetRenderer(entity.TypeId).Measure(entity);
                var entityRect = new Rect(entity.Position.InchesToDots(), measuredSize);
                // The zone overlapping the measured rectangle the most is chosen. If no zone is
                // found, the entity is left as it is.
                var zone = UdfObjectOperations.GetZoneWithLargestIntersection(zones, entityRect, Size.Empty);
                if (zone == null)
                {
                    return;
                }

                // The rectangle is cut to the zone's bounds, so the fit size never goes past the
                // zone.
                entityRect.Intersect(zone.BoundsRect);

                var richTextEntity = entity as RichTextEntity;
                if (richTextEntity != null)
                {
                    AutoFitEditorError.Fit(richTextEntity, entityRect.Size);
                }

                var barcodeEntity = entity as BarcodeEntity;
                if (barcodeEntity != null)
                {
                    // The rich-text and barcode checks are independent, so an entity that is
                    // neither is measured but not changed.
                    BarcodeAutoFitEditorError.Fit(barcodeEntity, labelNumber, editorSurface, entityRect);
                }
            }
            catch (Exception ex)
            {
                // Any failure during fitting is logged, if a logger is available, and then
                // swallowed, so one entity that fails does not stop AutoFit for the others.
                var logger = BWServiceLocator.Current.GetLogger<CustomExtensionBase>();
                if (logger != null)
                {
                    logger.Error(ex);
                }
            }
        }
    }
}
