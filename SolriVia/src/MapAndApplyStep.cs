using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Printing;
using System.Reflection;
using System.Windows;
using System.Windows.Markup.Localizer;
using SolriVia.DataMapping;
using TORVOVO.Core.Application;
using PrintEngine.Common.Framework.Extensions;
using PrintEngine.Common.Extensions;
using PrintEngine.LabelEditor;
using PrintEngine.LabelEditor.Utility_Classes;
using PrintEngine.LabelEditor.ProcessOperations.Properties;
using PrintEngine.LabelPartsDB;
using PrintEngine.Renderers;
using PrintEngine.Renderers.AutoFit;
using PrintEngine.UDF;
using PrintEngine.UDF.Converters;
using PrintEngine.UDF.Databinding;
using PrintEngine.UDF.Databinding.CombinedFields;
using PrintEngine.UDF.Databinding.SerializedData;
using PrintEngine.UDF.Extensions;
using SimpleChannels;
using SimpleChannels.Exceptions;
using TORVOVO.Common.Components;
using SolriVia.Extensions;

using PrintEngine.UDF.DataAdapters.Transformations;


namespace SolriVia
{


    /// <summary>
    /// The channel step that applies a data scheme to a label design.
    /// </summary>
    public class MapAndApplyStep : ChannelStepBase
    {
        /// <summary>
        /// The text renderer.
        /// </summary>
        private ITextRenderer _textRenderer;

        /// <summary>
        /// The counters render.
        /// </summary>
        private CounterInTemplateXML _counterInTemplate;

        /// <summary>
        /// The program data common data folder path.
        /// </summary>
        private readonly string _programDataCommonDataFolderPath = Environment.GetFolderPath(
            Environment.SpecialFolder.CommonApplicationData) + @"\Syranex Corp\Syranex Workstation\CommonData\Counters";

        /// <summary>
        /// The _counter helper.
        /// </summary>
        private CounterPrintingHelper _counterHelper;

        /// <summary>
        /// The channel name.
        /// </summary>
        private string _channelName;

        /// <summary>
        /// The template file.
        /// </summary>
        private string _templateFile;

        /// <summary>
        /// The data has header row.
        /// </summary>
        private bool _dataHasHeaderRow;

        /// <summary>
        /// The print separator at start.
        /// </summary>
        private bool _printSeparatorAtStart;

        /// <summary>
        /// The print separator at end.
        /// </summary>
        private bool _printSeparatorAtEnd;

        /// <summary>
        /// The _mappings.
        /// </summary>
        private FieldMap _mappings;

        /// <summary>
        /// The _dispatch thread.
        /// </summary>
        private readonly DispatchThread _dispatchThread;


        private TemplateOverrideFieldMaps _templateOverrideFieldMaps;


        private bool isReprint;

        private int numberOfLabelCopies;

        private bool templateOverRideHasLabelCopiesDefined;



        /// <summary>
        /// Initializes a new instance of the <see cref="MapAndApplyStep" /> class.
        /// </summary>
        /// <param name="name">
        /// The name.
        /// </param>
        /// <param name="inQueue">
        /// The in Queue.
        /// </param>
        /// <param name="outQueue">
        /// The out Queue.
        /// </param>
        public MapAndApplyStep(string name, IWorkQueue inQueue, IWorkQueue outQueue)
            : base(name, Properties.Resources.MapAndApplyStepReportName, inQueue, outQueue)
        {
            _dispatchThread = new DispatchThread();
            _counterInTemplate = new CounterInTemplateXML();
            _counterHelper = new CounterPrintingHelper();
        }

        /// <summary>
        /// Initializes the specified channel configuration base.
        /// </summary>
        /// <param name="channelConfigBase">The channel configuration base.</param>
        public override void Init(ChannelConfigBase channelConfigBase)
        {
            var config = (ChannelConfig)channelConfigBase;
            _channelName = config.ChannelName;
            _templateFile = config.TemplateFile;
            _mappings = config.FieldMap;
            _dataHasHeaderRow = config.AdapterSettings.HasHeaderRow;
            _printSeparatorAtStart = config.SeparatorAtStart;
            _printSeparatorAtEnd = config.SeparatorAtEnd;
            _templateOverrideFieldMaps = config.TemplateOverrideFieldMaps;
        }

        /// <summary>
        /// The restore counter from reprint data.
        /// </summary>
        /// <param name="counterDictionary">
        /// The counter dictionary.
        /// </param>
        /// <param name="design">
        /// The design.
        /// </param>
        private void RestoreCounterFromReprintData(Dictionary<Guid, List<string>> counterDictionary, Design design)
        {
            // Restores saved counter values by position. The saved list must not be longer than
            // the adapter's counter list, or the indexer throws.
            var counterSchemes = design.GetDataSchemes(s => s.DataAdapter.TypeId == DataBindingConstants.SerializedCounterDataAdapterTypeId).ToList();
            foreach (var d in counterSchemes ?? Enumerable.Empty<UdfDataScheme>())
            {
                var counterAdapter = d.DataAdapter as SerializedCounterDataAdapter;
                List<string> counterDataForScheme;
                if (counterDictionary.TryGetValue(d.SchemeId, out counterDataForScheme))
                {
                    for (var i = 0; i < counterDataForScheme.Count; i++)
                    {
                        // The stored strings are applied in order, so the counter at index i gets
                        // the value saved at index i.
                        counterAdapter.Counters[i].CurrentValue = counterDataForScheme[i];
                    }
                }
            }
        }

        /// <summary>
        /// Processes the work item.
        /// </summary>
        /// <param name="incomingItem">The incoming item.</param>
        /// <returns></returns>
        /// <exception cref="ChannelRuntimeException">If element not found.</exception>
        /// <exception cref="ChannelRuntimeException">If element not found.</exception>
        /// <exception cref="ChannelRuntimeException">If element not found.</exception>
        protected override WorkItem ProcessWorkItem(WorkItem incomingItem)
        {
            {
                WorkItemType parentItem;                 // Get the type of result from the last step
                // Parent items go through unchanged, and only the child items get a design
                // applied.
                if (incomingItem.TryGetField("WorkItemType", out parentItem) && parentItem == WorkItemType.Parent)    // If the result item is a parent, we don't want to apply our label design to it
                {
                    return incomingItem;    // return it without modification to give it to the next stage
                }
                LabelDesignFile generatedLabelFile;                 // Get the label design from the incoming item
                if (!incomingItem.TryGetField("GeneratedLabelFile", out generatedLabelFile))
                {          // throw an exception if we can't get the label design for some reason
                    throw new ChannelRuntimeException(Properties.Resources.MapAndApplyStep_ProcessWorkItem_NoDesignFileAvailable);
                }
                var reprintCode = string.Empty;
                // The reprint code is upper-cased because it is printed on separators as the job
                // ID. If the field is missing, TryGetField leaves the out value at its default,
                // not the empty string set above.
                if (incomingItem.TryGetField("ReprintCode", out reprintCode))
                {
                    reprintCode = reprintCode.ToUpperInvariant();
                }
                string rawEplanJsonData;
                incomingItem.TryGetField("EplanJsonData", out rawEplanJsonData);

                string rawSourceFilePath;
                incomingItem.TryGetField("InputDataFilePath", out rawSourceFilePath);
                // For non-Eplan input only the file name is kept. When a reprint supplies an
                // original file name, that name replaces this one.
                if (string.IsNullOrEmpty(rawEplanJsonData) && !string.IsNullOrEmpty(rawSourceFilePath))
                {
                    rawSourceFilePath = Path.GetFileName(rawSourceFilePath);
                }
                if (incomingItem.HasField("ReprintOriginalFileName"))
                {
                    rawSourceFilePath = incomingItem.GetField<string>(
                        "ReprintOriginalFileName");
                }
                DateTime createTime;
                if (!incomingItem.TryGetField("CreateDateTime", out createTime))
                {
                    // When the item carries no creation time, the current time is used, so
                    // separators show the time this step ran.
                    createTime = DateTime.Now;
                }
                DefaultTemplateOverride defaultTemplateOverride;
                incomingItem.TryGetField("DefaultTemplateOverride", out defaultTemplateOverride);
                // These two values are kept in fields, not locals, because the counter helpers
                // called further down read them.
                incomingItem.TryGetField("NumberOfLabelCopies", out numberOfLabelCopies);
                incomingItem.TryGetField("ColumnCountValid", out templateOverRideHasLabelCopiesDefined);
                Design finalDesign = generatedLabelFile.UdfDesign;

                var counterSchemeDictionary = new Dictionary<Guid, List<string>>();
                // GetField is used here instead of TryGetField, so every incoming item must carry
                // IsReprint.
                isReprint = incomingItem.GetField<bool>("IsReprint");
                if (isReprint)
                {
                    // Saved counter values are only loaded on a reprint. Otherwise the dictionary
                    // stays empty and no restore happens.
                    incomingItem.TryGetField("CounterSchemeDictionary", out counterSchemeDictionary);
                }

                if (defaultTemplateOverride == null)
                {
                    UdfDataScheme detailScheme;
                    if (!incomingItem.TryGetField("ImportDataScheme", out detailScheme))     // Get the data scheme from the incoming item - this was populated in the DataImportStep.
                    {      // throw an exception if the scheme or data is null for some reason
                        throw new ChannelRuntimeException(Properties.Resources.MapAndApplyStep_ProcessWorkItem_NoUdfSchemeAvailable);
                    }
                    // Passing true makes a missing template entity for a mapping an error. The
                    // override path passes false.
                    ApplySchemeToDesign(generatedLabelFile, detailScheme, true, counterSchemeDictionary);     // Apply the scheme to the design
                    if (IsGraphicEntityPresent(finalDesign))
                    {
                        this.LoadDynamicGraphicsForImageEntities(finalDesign, detailScheme);
                    }
                }
                else
                {
                    this.ApplySchemesToDesigns(defaultTemplateOverride, counterSchemeDictionary,
                        this._templateOverrideFieldMaps);

                    // The sub-designs are merged into the final design only after each one has had
                    // its scheme applied, so the merged copies carry bound data.
                    this.MergeSubDesignsIntoFinalDesign(defaultTemplateOverride, finalDesign);

                    if (IsGraphicEntityPresent(finalDesign))
                    {
                        this.LoadDynamicGraphicsForImageEntities(finalDesign, defaultTemplateOverride);
                    }

                }

                // The human-readable text is regenerated after merging so it matches the final
                // barcode values.
                BarcodeHumanReadableEntitiesHelper.RegenerateHumanReadableText(finalDesign);

                var columnCountValid = false;
                incomingItem.TryGetField("ColumnCountValid", out columnCountValid);

                int copyCount;
                // A valid column count forces one copy. In that case the copies come from the
                // override's per-label list instead.
                if ((!incomingItem.TryGetField("CopyCount", out copyCount)) || columnCountValid) // CopyCount no value or ColumnCountValid has value - Sets copy cont to 1.
                {
                    copyCount = 1;
                }

                int labelCount;

                if (this.isReprint && this.templateOverRideHasLabelCopiesDefined)
                {
                    // On a reprint with per-label copies, the count is the sum of LabelCopies on
                    // the first region. This throws if the design has no regions.
                    labelCount = finalDesign.Regions.FirstOrDefault().LabelContents.Sum(x => x.LabelCopies);

                }
                else
                {
                    labelCount = generatedLabelFile.SetLabelCopyCount(copyCount);
                }
                
                // Autofit and the length calculation run before the separators are inserted, so
                // the separator labels keep their fixed length.
                AutoFitRichTextEntities(finalDesign);
                this.CalculateOverrideLabelLength(generatedLabelFile);
				BarcodeLayoutHelper.AdjustBarcodes(generatedLabelFile.UdfDesign);


                string currentDate = this.GetFormattedDate(createTime);
                string currentTime = this.GetFormattedTime(createTime);


                // Add separators
                if (this._printSeparatorAtStart)
                {
                    foreach (var region in finalDesign.Regions)
                    {
                        InsertLabelSeparator(region, 0, generatedLabelFile.PartInfo, reprintCode, currentDate, currentTime, rawSourceFilePath);
                    }
                }

                if (this._printSeparatorAtEnd)
                {
                    foreach (var region in finalDesign.Regions)
                    {
                        // Inserting at the current count appends the end separator after all the
                        // labels, including any start separator.
                        InsertLabelSeparator(region, region.LabelContents.Count, generatedLabelFile.PartInfo, reprintCode, currentDate, currentTime, rawSourceFilePath);
                    }
                }

                incomingItem.SetField("LabelCount", labelCount, true);

                if (string.IsNullOrEmpty(rawEplanJsonData))
                {
                    // This reads InputDataFilePath with GetField, so non-Eplan items must carry
                    // that field.
                    string fileName = Path.GetFileName(incomingItem.GetField<string>("InputDataFilePath"));
                    Registrar.GetInstance().Log.InfoFormat(0,
                        Properties.Resources.MapAndApplyStep_DataImportedIntoTemplate,
                        _channelName,
                        fileName,
                        _templateFile);
                }
                else
                {
                    string eplanCategory = incomingItem.GetField<string>("EplanCategory");
                    Registrar.GetInstance().Log.InfoFormat(0,
                        Properties.Resources.MapAndApplyStep_EplanDataImportedIntoTemplate, _channelName,
                        eplanCategory, _templateFile);
                }
                return incomingItem;
        }
        }

         /// <summary>
         /// The update values on the label enties for template override.
         /// </summary>
         /// <param name="design">
         /// The design.
         /// </param>
         /// <param name="templateOverrideItem">
         /// The template override item.
         /// </param>
        private void UpdateValuesOnTheLabelEntiesForTemplateOverrideForReprint(Design design, TemplateOverrideItem templateOverrideItem)
         {
             if (templateOverrideItem != null)
             {

                 // Each entry in LabelCopiesList must parse as an integer, and there must be at
                 // least as many entries as labels on the first region.
                 List<int> numbertobeprint = templateOverrideItem.LabelCopiesList.Select(int.Parse).ToList(); // convert to array of int

                 // On a reprint each label keeps one content entry, and the copy count is written
                 // into LabelCopies.
                 for (int i = 0; i < design.Regions[0].LabelContents.Count(); i++) // loops through each labelArray index
                 {
                     int copies = numbertobeprint[i]; // # of copies to print
                     design.Regions[0].LabelContents[i].LabelCopies = copies;
                 }

                 IEnumerable<UdfDataScheme> counters = design.GetDataSchemes(s => s.DataAdapter is SerializedCounterDataAdapter);

                 for (var labelIndex = 0; labelIndex < design.Regions[0].LabelContents.Count(); labelIndex++)
                 {
                     List<Guid>
                         countersUpdatedForThisLabel =
                             new List<Guid>(); // used to track if the same counter is used mulitple time in the same label - should not count twice for the same label
                     foreach (var label in design.Regions[0].LabelContents[labelIndex]
                                 .LabelEntities.GetAllEntities()
                                 .Where(x => x is IDataBoundEntity && ((IDataBoundEntity)x).IsDataBound && counters.Any(y => y.SchemeId == ((IDataBoundEntity)x).DataSchemeId)))
                         {
                         var imageEntity = label as IDataBoundEntity;
                         var scheme = counters.Where(x => x.SchemeId == imageEntity.DataSchemeId)
                             .FirstOrDefault();
                         if (!countersUpdatedForThisLabel.Contains(scheme.SchemeId))
                         {
                             countersUpdatedForThisLabel.Add(scheme.SchemeId);
                         }


                         // Every entity bound to the same counter on one label shows the current
                         // value. The counter is only advanced once the label is finished.
                         var counterValue = ((SerializedCounterDataAdapter)scheme.DataAdapter).GetCurrentValue();

                         // update label values (due to template served as template, data not recorded) so the label value is still with counter value
                         if (label is RichTextEntity)
                         {
                             var richTextEntity = label as RichTextEntity;
                             richTextEntity.Value.Text = counterValue;
                             if (richTextEntity.IsVerticalInputEnabled)
                             {
                                 richTextEntity.Value = richTextEntity.Value.VerticalizeText();
                             }

                             if (richTextEntity.AutoFit)
                             {
                                 if (this._textRenderer == null)
                                 {
                                     this._textRenderer =
                                         RendererFactory.GetRenderer(richTextEntity.TypeId) as ITextRenderer;
                                 }

                                 Size renderSize = new Size(richTextEntity.Width.InchesToDots(), richTextEntity.Height.InchesToDots());
                                 this._textRenderer.AutoFitTextToBounds(richTextEntity, renderSize);

                             }

                         }
                         else if (label is BarcodeEntity)
                         {
                             var barcodeEntity = label as BarcodeEntity;
                             barcodeEntity.Value = counterValue;
                             BarcodeHumanReadableEntitiesHelper.UpdateValueForHumanReadableEntities(barcodeEntity);
                         }
                     }

                     foreach (var counter in counters.Where(x => countersUpdatedForThisLabel.Contains(x.SchemeId)))
                     {
                         ((SerializedCounterDataAdapter)counter.DataAdapter).AddNextValue();
                     }
                 }
             }
         }

         /// <summary>
         /// The update values on the label enties for template override.
         /// </summary>
         /// <param name="design">
         /// The design.
         /// </param>
         /// <param name="templateOverrideItem">
         /// The template override item.
         /// </param>
         private void UpdateValuesOnTheLabelEntiesForTemplateOverride(Design design, TemplateOverrideItem templateOverrideItem)
        {
            if (templateOverrideItem != null)
            {
                var labelArray = templateOverrideItem.LabelCopiesList;
                List<int> numbertobeprintList = labelArray.Select(int.Parse).ToList(); // convert to array of int
                    
                int indexOfLabelArray = 0; // sets index of labelArray to 0 since this is a new loop

                IEnumerable<UdfDataScheme> counters = design.GetDataSchemes(s => s.DataAdapter is SerializedCounterDataAdapter);

                for (var labelIndex = 0; labelIndex < design.Regions[0].LabelContents.Count(); labelIndex++)
                {
                    // The non-reprint path expects the copies to be laid out as consecutive
                    // contents. A value of n covers labels labelIndex to labelIndex+n-1, and the
                    // loop then jumps past them.
                    int numbertobeprint = numbertobeprintList[indexOfLabelArray]; // # of copies to print
                    indexOfLabelArray++;
                    List<Guid> countersUpdatedForThisLabel = new List<Guid>(); // used to track if the same counter is used mulitple time in the same label - should not count twice for the same label
                    for (int i = 0; i < numbertobeprint; i++) // if # 2, it should print the contents 2 times
                    {
                        // A copy count that reaches past the last content makes this index go out
                        // of range.
                        foreach (var label in design.Regions[0].LabelContents[labelIndex + i]
                                .LabelEntities.GetAllEntities()
                                .Where(x => x is IDataBoundEntity && ((IDataBoundEntity)x).IsDataBound && counters.Any(y => y.SchemeId == ((IDataBoundEntity)x).DataSchemeId)))
                        {
                            var imageEntity = label as IDataBoundEntity;
                            var scheme = counters.Where(x => x.SchemeId == imageEntity.DataSchemeId)
                                .FirstOrDefault();
                            if (!countersUpdatedForThisLabel.Contains(scheme.SchemeId))
                            {
                                countersUpdatedForThisLabel.Add(scheme.SchemeId);
                            }
                            // Every copy of a label shows the same current value. The counter is
                            // only advanced once the label is finished.
                            var counterValue = ((SerializedCounterDataAdapter)scheme.DataAdapter).GetCurrentValue();

                            // update label values (due to template served as template, data not recorded) so the label value is still with counter value
                            if (label is RichTextEntity)
                            {
                                var richTextEntity = label as RichTextEntity;
                                richTextEntity.Value.Text = counterValue;
                                if (richTextEntity.IsVerticalInputEnabled)
                                {
                                    richTextEntity.Value = richTextEntity.Value.VerticalizeText();
                                }

                                if (richTextEntity.AutoFit)
                                {
                                    if (this._textRenderer == null)
                                    {
                                        this._textRenderer =
                                            RendererFactory.GetRenderer(richTextEntity.TypeId) as ITextRenderer;
                                    }

                                    Size renderSize = new Size(
                                        richTextEntity.Width.InchesToDots(),
                                        richTextEntity.Height.InchesToDots());
                                    this._textRenderer.AutoFitTextToBounds(richTextEntity, renderSize);

                                }

                            }
                            else if (label is BarcodeEntity)
                            {
                                var barcodeEntity = label as BarcodeEntity;
                                barcodeEntity.Value = counterValue;
                                BarcodeHumanReadableEntitiesHelper.UpdateValueForHumanReadableEntities(barcodeEntity);
                            }
                        }

                    }

                    // Each counter used on the label is advanced exactly once, however many copies
                    // the label has.
                    foreach (var counter in counters.Where(x => countersUpdatedForThisLabel.Contains(x.SchemeId)))
                    {
                        // Need to move it ahead in the scheme based on this copycount
                        ((SerializedCounterDataAdapter)counter.DataAdapter).AddNextValue();
                    }

                    // With the loop's own ++, the next pass starts at the first content after this
                    // label's copies. A value of 0 would leave the index unchanged, so the same
                    // index is visited again with the next list entry.
                    labelIndex += numbertobeprint - 1;
                }
            }
        }


        /// <summary>
        /// The update and save counter with xml file.
        /// </summary>
        /// <param name="generatedDesignFile">
        /// The generated design file.
        /// </param>
        /// <param name="templateOverrideItem">
        /// The template override item.
        /// </param>
        private void UpdateAndSaveCounterWithXmlFile(LabelDesignFile generatedDesignFile, TemplateOverrideItem templateOverrideItem)
        {
            foreach (var counterScheme in
                generatedDesignFile.UdfDesign.GetDataSchemes(
                    s => s.DataAdapter.TypeId == DataBindingConstants.SerializedCounterDataAdapterTypeId)
                    .ToList())
            {
                // Each counter scheme needs a DragDropLayoutManager with a prototype entity,
                // copied from the first label that uses the counter on side 1, or failing that on
                // side 2.
                if (!(counterScheme.LayoutManager is DragDropLayoutManager))
                {
                    counterScheme.LayoutManager = new DragDropLayoutManager();
                }

                var entityBase = generatedDesignFile.UdfDesign.Regions[0].LabelContents[0].LabelEntities.GetNonContainerEntities().FirstOrDefault(x =>
                {
                    var entity = x as IDataBoundEntity;
                    return entity != null && entity.DataSchemeId == counterScheme.SchemeId;
                });

                if (generatedDesignFile.UdfDesign.Regions.Count > 1 && entityBase == null)
                {
                    entityBase = generatedDesignFile.UdfDesign.Regions[1].LabelContents[0].LabelEntities.GetNonContainerEntities().FirstOrDefault(x =>
                    {
                        var entity = x as IDataBoundEntity;
                        return entity != null && entity.DataSchemeId == counterScheme.SchemeId;
                    });

                }

                if (entityBase != null)
                {
                    counterScheme.LayoutManager.SetDefaultEntityProtoType(entityBase.Clone());
                }

            }

            // Counter values from the file on disk are loaded before any per-label update, so
            // numbering continues from the last saved run.
            this.LoadDifferentFileTypeWithCounterInXMLFile(generatedDesignFile);

            int numberOfLabels =
                generatedDesignFile.UdfDesign.Regions[0].LabelContents.Count();

            if (this.templateOverRideHasLabelCopiesDefined)
            {
                if (this.isReprint)
                {
                    this.UpdateValuesOnTheLabelEntiesForTemplateOverrideForReprint(generatedDesignFile.UdfDesign,
                        templateOverrideItem);
                }
                else
                {
                    this.UpdateValuesOnTheLabelEntiesForTemplateOverride(generatedDesignFile.UdfDesign,
                        templateOverrideItem);
                }
            }


            if (_counterInTemplate.IsDesignCountainsACounterScheme(generatedDesignFile.UdfDesign))
            {
                generatedDesignFile.UdfDesign.SetGenerateEmptyLabelContentsOnAllRegions(false);

                // The helper works on a clone of the counter schemes, so its own advancing does
                // not change the schemes in the design.
                this._counterHelper.CounterSchemes =
                    CounterPrintingHelper.CloneCounterSchemeList(
                    generatedDesignFile.UdfDesign.GetDataSchemes(
                        s => s.DataAdapter.TypeId == DataBindingConstants.SerializedCounterDataAdapterTypeId).ToList());

                this._counterHelper.UpdateCountersInLabels(generatedDesignFile.UdfDesign,
                generatedDesignFile.UdfDesign.Regions.FirstOrDefault(), numberOfLabels, this.templateOverRideHasLabelCopiesDefined);
            }

            // The two saves cover opposite cases. Reprints never write counter files, so
            // reprinting does not move the stored counters.
            if (this.templateOverRideHasLabelCopiesDefined && !this.isReprint)
            {
                this.SaveCounterToXmlFileForTemplateOverride(generatedDesignFile.UdfDesign);
            }

            if (!this.isReprint && !this.templateOverRideHasLabelCopiesDefined)
            {
                this.SaveCounterToXmlFile(generatedDesignFile.UdfDesign, numberOfLabels, this.templateOverRideHasLabelCopiesDefined);
            }
        }

        /// <summary>
        /// The load different file type with counter in xml file.
        /// </summary>
        /// <param name="labelDesign">
        /// The label design.
        /// </param>
        private void LoadDifferentFileTypeWithCounterInXMLFile(LabelDesignFile labelDesign)
        {
            if (IsDesignCountainsACounterScheme(labelDesign.UdfDesign))
            {
                UpdateCountersInTemplate(labelDesign);
            }
        }

        /// <summary>
        /// The update counters in template.
        /// </summary>
        /// <param name="labelDesign">
        /// The label design.
        /// </param>
        private void UpdateCountersInTemplate(LabelDesignFile labelDesign)
        {
            var counterSchemes =
                labelDesign.UdfDesign.GetDataSchemes(
                    s => s.DataAdapter.TypeId == DataBindingConstants.SerializedCounterDataAdapterTypeId).ToList();
            foreach (var counterScheme in counterSchemes ?? Enumerable.Empty<UdfDataScheme>())
            {
                var counterAdapter = counterScheme.DataAdapter as SerializedCounterDataAdapter;
                var CounterFilePath = Path.Combine(
                    this._programDataCommonDataFolderPath,
                    counterScheme.SchemeId + TORVOVO.Core.Application.ApplicationConstants.COUNTER_FILE_NAME);
                // A new reader is created for each scheme, and the field is overwritten, so later
                // checks use the last reader.
                this._counterInTemplate = new CounterInTemplateXML();
                // If a counter file fails to load, that scheme is skipped and keeps its design
                // values.
                if (!this._counterInTemplate.LoadFromFile(CounterFilePath))
                {
                    continue;
                }

                // Values from the file are copied by position, as far as the file holds counters.
                if (!isReprint) // On reprint, do NOT reset counter values and leave them at where they are. 
                {
                    for (int i = 0; i < counterAdapter.Counters.Count && i < this._counterInTemplate.UdfDataSchemeXML.Counters.Count; i++)
                    {
                        counterAdapter.Counters[i].CurrentValue =
                        this._counterInTemplate.UdfDataSchemeXML.Counters[i].CurrentValue;
                    }
                }

                List<LabelContent> allSideLabelContents = labelDesign.UdfDesign.Regions.SelectMany(x => x.LabelContents).ToList();
                foreach (var labelContents in allSideLabelContents)
                {
                    List<EntityBase> allEntites = labelContents.LabelEntities.Where(e => e is RichTextEntity || e is BarcodeEntity).ToList();
                    foreach (var entity in allEntites)
                    {
                        var cEntity = entity as RichTextEntity;
                        if (cEntity != null)
                        {
                            if (cEntity.DataSchemeId.Equals(counterScheme.SchemeId))
                            {
                                // Every text or barcode bound to this counter, in every region,
                                // takes the next value in turn.
                                var counterValue = counterAdapter.AddValueToScheme();

                                // update label values (due to template served as template, data not recorded) so the label value is still with counter value
                                cEntity.Value.Text = counterValue;
                                if (cEntity.IsVerticalInputEnabled)
                                {
                                    cEntity.Value = cEntity.Value.VerticalizeText();
                                }

                                if (cEntity.AutoFit)
                                {
                                    if (this._textRenderer == null)
                                    {
                                        this._textRenderer =
                                            RendererFactory.GetRenderer(cEntity.TypeId) as ITextRenderer;
                                    }

                                    Size renderSize = new Size(
                                        cEntity.Width.InchesToDots(),
                                        cEntity.Height.InchesToDots());
                                    this._textRenderer.AutoFitTextToBounds(cEntity, renderSize);

                                }
                            }
                        }
                        else
                        {
                            var barcode = entity as BarcodeEntity;
                            if (barcode != null)
                            {
                                if (barcode.DataSchemeId.Equals(counterScheme.SchemeId))
                                {
                                    var counterValue = counterAdapter.AddValueToScheme();
                                    barcode.Value = counterValue;
                                    BarcodeHumanReadableEntitiesHelper.UpdateValueForHumanReadableEntities(barcode);
                                }
                            }
                        }
                    }
                }

                var currentValueList = counterAdapter.Counters.Select(
                        c => new KeyValuePair<int, string>(counterAdapter.Counters.IndexOf(c), c.CurrentValue)).ToList();
                // The adapter's current values are written back into the scheme by index, after
                // the entities have consumed them.
                counterScheme.RestoreCounterCurrentValues(currentValueList, true);
            }
        }

        /// <summary>
        /// The save counter to xml file.
        /// </summary>
        /// <param name="uDFDesign">
        /// The u d f design.
        /// </param>
        /// <param name="numberOfLabels">
        /// The number of labels.
        /// </param>
        /// <param name="templateOverRideHasLabelCopiesDefined">
        /// The template over ride has label copies defined.
        /// </param>
        private void SaveCounterToXmlFile(Design uDFDesign, int numberOfLabels, bool templateOverRideHasLabelCopiesDefined)
        {
            if (this._counterInTemplate.IsDesignCountainsACounterScheme(uDFDesign))
            {
                var counterList = uDFDesign.GetDataSchemes(
                     s => s.DataAdapter is SerializedCounterDataAdapter);

                // move counter to next one
                if (templateOverRideHasLabelCopiesDefined)
                {
                    // With per-label copies the counters were already advanced label by label, so
                    // they move only one step here.
                    numberOfLabels = 1; // move it ahead once only since part count is moved ahead in the code above
                }
             
                this.MoveCounterToNextValuesAfterPrint(counterList, numberOfLabels);

                // If counterList were null, this would iterate null and throw, so GetDataSchemes
                // is relied on to return a sequence.
                foreach (var counterScheme in counterList != null ? counterList.ToList() : null)
                {
                    if (uDFDesign.GetDataSchemes(s => s.DataAdapter.TypeId == DataBindingConstants.SerializedCounterDataAdapterTypeId).Any())
                    {
                        // check if the file path exist on disk
                        if (!Directory.Exists(this._programDataCommonDataFolderPath))
                        {
                            Directory.CreateDirectory(this._programDataCommonDataFolderPath);
                        }
                        // There is one file per counter scheme, named by its SchemeId in the
                        // common data folder. The load in UpdateCountersInTemplate reads the same
                        // path.
                        var counterFilePath = Path.Combine(this._programDataCommonDataFolderPath, counterScheme.SchemeId + TORVOVO.Core.Application.ApplicationConstants.COUNTER_FILE_NAME);
                        var counterInTemplate = new CounterInTemplateXML(counterScheme);
                        counterInTemplate.SaveToDisk(counterFilePath);
                    }
                }
            }
        }

        /// <summary>
        /// The save counter to xml file for template override.
        /// </summary>
        /// <param name="uDFDesign">
        /// The u d f design.
        /// </param>
        private void SaveCounterToXmlFileForTemplateOverride(Design uDFDesign)
        {
            if (this._counterInTemplate.IsDesignCountainsACounterScheme(uDFDesign))
            {
                var counterList = uDFDesign.GetDataSchemes(
                     s => s.DataAdapter is SerializedCounterDataAdapter);

                foreach (var counterScheme in counterList != null ? counterList.ToList() : null)
                {
                    if (uDFDesign.GetDataSchemes(s => s.DataAdapter.TypeId == DataBindingConstants.SerializedCounterDataAdapterTypeId).Any())
                    {
                        // check if the file path exist on disk
                        if (!Directory.Exists(this._programDataCommonDataFolderPath))
                        {
                            Directory.CreateDirectory(this._programDataCommonDataFolderPath);
                        }
                        var counterFilePath = Path.Combine(this._programDataCommonDataFolderPath, counterScheme.SchemeId + TORVOVO.Core.Application.ApplicationConstants.COUNTER_FILE_NAME);
                        var counterInTemplate = new CounterInTemplateXML(counterScheme);
                        counterInTemplate.SaveToDisk(counterFilePath);
                    }
                }
            }
        }

        /// <summary>
        /// The move counter to next values after print.
        /// </summary>
        /// <param name="counterSchemes">
        /// The counter schemes.
        /// </param>
        /// <param name="numberOfLabels">
        /// The number of labels.
        /// </param>
        private void MoveCounterToNextValuesAfterPrint(
            IEnumerable<UdfDataScheme> counterSchemes, int numberOfLabels)
        {
            foreach (var scheme in counterSchemes != null ? counterSchemes.ToList() : null)
            {
                var counterAdapter = scheme.DataAdapter as SerializedCounterDataAdapter;
                if (counterAdapter != null)
                {
                    for (int i = 0; i < numberOfLabels; i++)
                    {
                        counterAdapter.AddNextValue();
                    }
                }
            }
        }

        /// <summary>
        /// The is design countains a counter scheme.
        /// </summary>
        /// <param name="design">
        /// The design.
        /// </param>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        private bool IsDesignCountainsACounterScheme(Design design)
        {
            if (design.GetDataSchemes(s => s.DataAdapter.TypeId == DataBindingConstants.SerializedCounterDataAdapterTypeId).Any())
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// The merge sub designs into final design.
        /// </summary>
        /// <param name="templateOverride">
        /// The template override.
        /// </param>
        /// <param name="finalDesign">
        /// The final design.
        /// </param>
        private void MergeSubDesignsIntoFinalDesign(DefaultTemplateOverride templateOverride, Design finalDesign)
        {
            var labelIndex = 0;
            var templateCounter = new Dictionary<string, int>();
            // MasterList gives the order of output labels. Each entry adds one label at
            // labelIndex, built from the next unused content of that template.
            foreach (var templateKey in templateOverride.MasterList)
            {
                if (!templateCounter.ContainsKey(templateKey))
                {
                    templateCounter.Add(templateKey, 0);
                }
                // The key must be present in the override, or dataSet.Value is null and the next
                // line throws.
                var dataSet = templateOverride.FirstOrDefault(x => x.Key.Equals(templateKey));
                var designToMerge = dataSet.Value.DesignFile.UdfDesign;
                var regionIndex = 0;
                foreach (var region in designToMerge.Regions)
                {
                    // The templateCounter value picks which content of the template to use.
                    // Repeated keys step through 0, 1, 2, and so on.
                    var srcLabelContent = region.LabelContents.Find(templateCounter[dataSet.Key]);
                    region.LabelContents.CreateLabelContent(labelIndex);
                    foreach (var entity in srcLabelContent?.LabelEntities ?? Enumerable.Empty<EntityBase>())
                    {
                        var clonedEntity = entity.Clone();

                        finalDesign.Regions[regionIndex]
                            .AddLabelEntity(clonedEntity, labelIndex);   // Add to the first label of the new design

                        //update override label length of label contents if override exists
                        LabelContent richLabelContents = entity.Contents.FirstOrDefault();
                        LabelContent clonedContents = clonedEntity.Contents.FirstOrDefault();
                        if (richLabelContents != null && clonedContents != null)
                        {
                            if (richLabelContents.OverrideLabelLength != null)
                            {
                                clonedContents.OverrideLabelLength =
                                    richLabelContents.OverrideLabelLength.Value;
                            }
                        }


                        if (clonedEntity is ZoneContainerEntity)
                        {
                            foreach (var zoneEntity in ((ZoneContainerEntity)clonedEntity).LabelEntities)
                            {
                                zoneEntity.ParentRegion = finalDesign.Regions[regionIndex];
                            }
                        }
                        // Barcode copies in the template region take the TemplateObjectId as their
                        // ID. All other entities keep the ID of the clone.
                        if (entity is BarcodeEntity && ((BarcodeEntity)entity).HumanReadableEntities != null)
                        {
                            var entityClone = clonedEntity.Clone();
                            entityClone.ID = clonedEntity.TemplateObjectId;

                            finalDesign.TemplateRegions[regionIndex]
                                .AddLabelEntity(entityClone, labelIndex);
                        }
                        else
                        {
                            var entityClone = clonedEntity.Clone();
                            entityClone.ID = clonedEntity.ID;

                            finalDesign.TemplateRegions[regionIndex]
                                .AddLabelEntity(entityClone, labelIndex);

                            if (entityClone is ZoneContainerEntity)
                            {
                                foreach (var zoneEntity in ((ZoneContainerEntity)entityClone).LabelEntities)
                                {
                                    zoneEntity.ParentRegion = finalDesign.TemplateRegions[regionIndex];
                                }
                            }
                        }

                    }

                    LabelContent labelContentDestination = finalDesign.Regions[regionIndex].LabelContents.Find(labelIndex);
                    if (labelContentDestination != null)
                    {
                        // The copy count comes from the source content. srcLabelContent must
                        // exist, or this throws.
                        labelContentDestination.LabelCopies = srcLabelContent.LabelCopies;
                    }

                    regionIndex++;
                }

                templateCounter[templateKey]++;
                labelIndex++;
            }

            foreach (var templateOverrideItem in templateOverride)
            {
                var designToMerge = templateOverrideItem.Value.DesignFile.UdfDesign;

                if (designToMerge.TemplateRegions.Count > 0)
                {
                    // get first template element
                    var firstTemplateEntityInTemplateRegion =
                        designToMerge.TemplateRegions.FirstOrDefault()?.LabelEntities?.FirstOrDefault();

                    // copy "all" template entities to new side
                    var templateRegionInFinalDesign = finalDesign.TemplateRegions.FirstOrDefault();

                    if (firstTemplateEntityInTemplateRegion != null && templateRegionInFinalDesign != null)
                    {
                        // Each override's template entities are copied into the final template
                        // region only once, checked by the ID of its first entity.
                        if (!templateRegionInFinalDesign.LabelEntities.Any(e =>
                            e.ID == firstTemplateEntityInTemplateRegion.ID))
                        {
                            int labelIndexInFinalDesign = templateRegionInFinalDesign.LabelContents.Count;

                            foreach (var entity in designToMerge.TemplateRegions[0].LabelContents[0].LabelEntities)
                            {
                                var clonedEntity = entity.Clone();
                                clonedEntity.ID = entity.ID;

                                templateRegionInFinalDesign.AddLabelEntity(clonedEntity, labelIndexInFinalDesign);
                            }
                        }
                    }
                }

                var templateOverrideSchemes = designToMerge.GetDataSchemes(x => x.DataAdapter.TypeId == DataBindingConstants.SerializedCounterDataAdapterTypeId).ToList();
                var finalDesignSchemes = finalDesign.GetDataSchemes(x => x.DataAdapter.TypeId == DataBindingConstants.SerializedCounterDataAdapterTypeId).ToList();
                foreach (var dataScheme in templateOverrideSchemes)
                {
                    SerializedCounterDataAdapter dataAdapter = dataScheme.DataAdapter as SerializedCounterDataAdapter;
                    UdfDataScheme existingScheme = finalDesignSchemes.FirstOrDefault(s => s.SchemeId == dataScheme.SchemeId);
                    if (existingScheme == null)
                    {
                        finalDesign.AddDataScheme(dataScheme);
                    }
                    else
                    {
                        // Replace the template override version of the counter with the existing one
                        existingScheme.DataAdapter = dataAdapter;
                    }
                }

                var templateOverrideMulitSchemes = designToMerge.GetDataSchemes(x => x.DataAdapter.TypeId == DataBindingConstants.MultiSchemeAdapterTypeId).ToList();
                var finalDesignMultiSchemes = finalDesign.GetDataSchemes(x => x.DataAdapter.TypeId == DataBindingConstants.MultiSchemeAdapterTypeId).ToList();
                foreach (var field in templateOverrideMulitSchemes)
                {
                    MultiSchemeAdapter fieldAdapter = field.DataAdapter as MultiSchemeAdapter;
                    UdfDataScheme existingScheme = finalDesignMultiSchemes.FirstOrDefault(s => s.SchemeId == field.SchemeId);
                    if (existingScheme == null)
                    {
                        finalDesign.AddDataScheme(field);
                    }
                    else
                    {
                        // Do nothing
                        // MultiScheme fields create themselves while applying the Data Scheme to the Design
                        // It is imperative that this is done as peoples custom made MultiScheme Transformation
                        // Implementations can throw exceptions due to trying to apply the data to non-existent
                        // Fields from different Data Schemes
                    }
                }

            }
        }

        /// <summary>
        /// The apply schemes to designs.
        /// </summary>
        /// <param name="templateOverride">
        /// The template override.
        /// </param>
        /// <param name="counterSchemes">
        /// The counter schemes.
        /// </param>
        /// <param name="selectedTemplateList">
        /// The selected template list
        /// </param>
        private void ApplySchemesToDesigns(DefaultTemplateOverride templateOverride, Dictionary<Guid, List<string>> counterSchemes, TemplateOverrideFieldMaps selectedTemplateList = null)
        {
            foreach (var item in templateOverride)
            {
                var overrideItem = item.Value;
                var labelFile = overrideItem.DesignFile;
                FieldMap currentSelectedFieldMaps = null; 
                // Only a NullReferenceException is caught, so any other exception from the lookup
                // still propagates.
                try
                {
                    currentSelectedFieldMaps = _templateOverrideFieldMaps.TemplateOverrideMappings?
                        .FirstOrDefault(x => String.Equals(overrideItem.TemplateFile, x.Key, StringComparison.OrdinalIgnoreCase)).Value;
                }
                catch (NullReferenceException)
                {
                    currentSelectedFieldMaps = null; 
                }
                this.ApplySchemeToDesign(labelFile, overrideItem.DataScheme, false, counterSchemes,
                    overrideItem, currentSelectedFieldMaps);
            }
        }

        /// <summary>
        /// The apply scheme to design.
        /// </summary>
        /// <param name="labelFile">The label file.</param>
        /// <param name="scheme">The scheme.</param>
        /// <param name="verifyExistenceOfMappedTemplateEntity">if set to <c>true</c> [verify existence of mapped template entity].</param>
        /// <param name="counterSchemes">The counter schemes.</param>
        /// <param name="templateOverrideItem">The template override item.</param>
        /// <exception cref="ChannelRuntimeException">
        /// </exception>
        private void ApplySchemeToDesign(
            LabelDesignFile labelFile, 
            UdfDataScheme scheme, 
            bool verifyExistenceOfMappedTemplateEntity,
            Dictionary<Guid, List<string>> counterSchemes,
            TemplateOverrideItem templateOverrideItem = null,
            FieldMap selectedListMapping = null)
        {


            var design = labelFile.UdfDesign;
            // The scheme is added before mapping so the design holds it when the columns are
            // bound.
            design.AddDataScheme(scheme);

            var templateEntities = design.TemplateRegions
                .SelectMany(region => region.LabelEntities.GetNonContainerEntities())
                .ToList();

            var side1Region = design.TemplateRegions[0];

            IList<EntityBase> boundEntities;
            if (selectedListMapping == null)
            {
                MapColumnsToEntities(this._mappings, scheme, templateEntities, side1Region, this._dataHasHeaderRow, out boundEntities, verifyExistenceOfMappedTemplateEntity);

                // The check happens after mapping, so a mapping that binds nothing to the scheme
                // is rejected.
                if (!scheme.Columns.Any())
                {
                    throw new ChannelRuntimeException(Properties.Resources.MapAndApplyStep_ProcessWorkItem_NoFieldsMapped);
                }
            }
            else
            {
                MapColumnsToEntities(selectedListMapping, scheme, templateEntities, side1Region, this._dataHasHeaderRow, out boundEntities, verifyExistenceOfMappedTemplateEntity);

                if (!scheme.Columns.Any())
                {
                    throw new ChannelRuntimeException(Properties.Resources.MapAndApplyStep_ProcessWorkItem_NoFieldsMapped);
                }
            }


            // Determine which labels need to be prepared for printing - llabelContents in stencil is originally no labels
            var labelsToPrepare = scheme.BuildListOfAffectedLabelNumbers(labelFile.PartInfo.ColumnsPerSheet);
            var isContinuous = labelFile.PartInfo.IsContinuous;
            // Prepare all label contents and extend template info as needed
            PrepareLabelContents(design.Regions, design.TemplateRegions, labelsToPrepare, boundEntities, isContinuous);

            foreach (var region in design.Regions)
            {
                if (region.LabelEntities.GetNonContainerEntities().Any(e => e.HasMirrorLinkedEntitiesKey()))
                {
                    region.HasMirrorLinkedEntities = true;
                }
            }

            // Saved values are restored before UpdateAndSaveCounterWithXmlFile, which on a reprint
            // skips the reset from the file and so keeps these values.
            if (this.isReprint && counterSchemes != null && counterSchemes.Count > 0)
            {
                this.RestoreCounterFromReprintData(counterSchemes, labelFile.UdfDesign);
            }

            this.UpdateAndSaveCounterWithXmlFile(
                    labelFile,
                    templateOverrideItem);

            // The data is applied after the counters are set, so the counter entities already hold
            // their final values.
            scheme.ApplyDataSchemeToDesign(design, labelsToPrepare);

            // Update the combined fields with the updated detail scheme
            foreach (var combinedScheme in labelFile.UdfDesign.GetDataSchemes(x => x.DataAdapter.TypeId == DataBindingConstants.MultiSchemeAdapterTypeId))
            {
                labelFile.UdfDesign.UpdateCombinedFields(combinedScheme.SchemeId);
            }
            // Only side 1 is resized. IsFixedSize is turned off for the measurement and then put
            // back.
            this.ResizeCounterFieldForeachEntity(design);
        }

        /// <summary>
        /// The resize counter field foreach entity.
        /// </summary>
        /// <param name="design">
        /// The design.
        /// </param>
        private void ResizeCounterFieldForeachEntity(Design design)
        {
            IEnumerable<UdfDataScheme> counters = design.GetDataSchemes(s => s.DataAdapter is SerializedCounterDataAdapter);

            foreach (LabelContent labelContentOnSideOne in design.Regions[0].LabelContents) // only resize entitty on side 1
            {
                foreach (EntityBase entity in labelContentOnSideOne.LabelEntities.GetNonContainerEntities()) // only resize entitty on side 1
                {
                    RichTextEntity rte = entity as RichTextEntity;
                    if (rte != null)
                    {
                        var renderer = RendererFactory.GetRenderer(rte.TypeId) as ITextRenderer;
                        var fitSize = new System.Windows.Size();

                        if (rte != null && rte.IsDataBound && counters.Any(y => y.SchemeId == rte.DataSchemeId))
                        {
                            var isFixedSize = rte.IsFixedSize;

                            if (isFixedSize)
                            {
                                rte.IsFixedSize = false;
                            }

                            fitSize = renderer.CalculateBounds(rte, false).Size;

                            rte.Width = fitSize.DotsToInches().Width;
                            rte.Height = fitSize.DotsToInches().Height;

                            // Return IsAutoFit back to user selected
                            rte.IsFixedSize = isFixedSize;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Inserts separator zones into the specified label and region.
        /// </summary>
        /// <param name="region">The region.</param>
        /// <param name="labelNumber">The label number.</param>
        /// <param name="partInfo">The part information.</param>
        /// <param name="jobID">The optional job ID text.</param>
        /// <param name="currentDate">The optional date text.</param>
        /// <param name="currentTime">The optional time text.</param>
        /// <param name="fileName">The optional file name.</param>
        /// <exception cref="ChannelRuntimeException">
        /// </exception>
        private void InsertLabelSeparator(Region region, int labelNumber, LabelPartInfo partInfo, string jobID, string currentDate, string currentTime, string fileName)
        {
            // Insert the label which will be capable of holding the zone. This should cause no issues as tags can only have one label with zones on them
            for (var i = 0; i < partInfo.ColumnsPerSheet; i++)
            {
                // One label is inserted per column, so a separator fills a whole row of the sheet.
                // All of them are inserted at the same index.
                region.InsertLabel(labelNumber);
            }

            // If it's a continuous label, it needs to be full length to print the zone at the end
            if (partInfo.IsContinuous)
            {
                var labelContent = region.LabelContents.Find(labelNumber);
                if (labelContent != null)
                {
                    // On continuous media the separator label is given a long fixed length so the
                    // zone at its end can be reached. CalculateOverrideLabelLength only
                    // recalculates lengths on labels that already have an override value.
                    labelContent.OverrideLabelLength = 10000; // more than 3 feet should be more than enough
                }
            }

            // Try to create a zone bounds rectangle, but ensure that it's not a printable zone - exceptions will be thrown if it is because it's a template
            List<ZoneItem> printableZones = null;
            // Zone creation runs on the dispatch thread started in PrepareBeforeRun, so this must
            // not be called before that or after DoCleanup. Only zones of type PrintableZone are
            // kept; the template zones are dropped.
            var action = new Action(() => printableZones = UdfObjectOperations.CreateZones(region, labelNumber, partInfo).Where(x => x.Type == ZoneType.PrintableZone).ToList());
            this._dispatchThread.Invoke(action);

            // If nothing has been assigned, the method leaves without adding any separator
            // content, but the inserted labels stay in the region.
            if (printableZones == null)
            {
                // Something very wrong has happened - there is no printable zone, only template
                return;
            }

            foreach (var zone in printableZones)
            {
                Point? nextStartingPoint = null;
                Point? backupNextPoint = null;
                Point? finalNextPoint = null;
                Point? finalXtraNextPoint = null;

                var zoneBounds = zone.BoundsRectInInches;
                if (zone.LabelZoneInfo != null && zone.LabelZoneInfo.Shape == ZoneShape.Circle)
                {
                    // A Circle will have bounds of the entire square they are contained in, we need to reduce that to a bounds that actually contains all points of the circle.
                    var originalWidth = zoneBounds.Width;

                    // Reduces the bounding square of a circle to the square inscribed in it. For
                    // example, a width of 1.0 gives sqrt(1.0 / 2) ≈ 0.707.
                    var newWidth = Math.Sqrt(Math.Pow(originalWidth, 2.0) / 2.0); // at some angle, multiply radius*2 by the square root of Radius^2 / 2 derived from pythagoras

                    // Centres the reduced square on the middle of the original bounds, so it stays
                    // inside the circle.
                    var newPoint = new Point((zoneBounds.MiddleX() - (newWidth / 2.0)), (zoneBounds.MiddleY() - (newWidth / 2.0)));

                    zoneBounds = new Rect(newPoint.X, newPoint.Y, newWidth, newWidth);
                }

                const double normalTopLineThickness = 0.07;
                this.AddLinesToRegion(region, labelNumber, zoneBounds, normalTopLineThickness);

                // This is 0.005 * 8 = 0.04, so the line spacing becomes 0.07 + 0.04 = 0.11 inches.
                const double differenceInThicknesses = (0.005 * 8.0);
                const double lineSpacing = normalTopLineThickness + differenceInThicknesses;

                // Adjust the position by the width of the line, and make sure we don't overwrite the line
                zoneBounds.Width -= lineSpacing * 2.0;
                zoneBounds.X += lineSpacing;

                var texts = new List<RichTextEntity>();
                // The texts are chained in a fixed order: job ID, then time, then date, then file
                // name. Each one is added only if the one before it left at least 0.1 inch below
                // it, so a short zone can drop the later texts.
                texts.Add(this.BuildSeparatorTextEntity(region, labelNumber, zoneBounds, zoneBounds.TopLeft, jobID, out nextStartingPoint));
                if (nextStartingPoint != null)
                {
                    texts.Add(this.BuildSeparatorTextEntity(region, labelNumber, zoneBounds, (Point)nextStartingPoint, currentTime, out backupNextPoint));
                }
                if (backupNextPoint != null)
                {
                    texts.Add(this.BuildSeparatorTextEntity(region, labelNumber, zoneBounds, (Point)backupNextPoint, currentDate, out finalNextPoint));
                }
                if (finalNextPoint != null)
                {
                    texts.Add(this.BuildSeparatorTextEntity(region, labelNumber, zoneBounds, (Point)finalNextPoint, fileName, out finalXtraNextPoint));
                }

                double totalTextHeight = 0;
                foreach (var text in texts)
                {
                    totalTextHeight += text.Height;
                }

                // Shifts every text by the same amount so the whole block is vertically centred in
                // the zone. For example, a zone 2.0 high holding 0.8 of text moves each text down
                // by 0.6. If the texts are taller than the zone, the shift is negative.
                double center = zoneBounds.Height / 2.0;

                double halfTextHeight = totalTextHeight / 2.0;
                double repositionVector = center - halfTextHeight;

                foreach (var text in texts)
                {
                    text.Position = new Point(text.Position.X, text.Position.Y + repositionVector);

                    region.AddLabelEntity(text, labelNumber);
                }
            }
        }

        /// <summary>
        /// Builds a separator rich text entity.
        /// </summary>
        /// <param name="region">The region.</param>
        /// <param name="labelNumber">The label number.</param>
        /// <param name="zoneBounds">The zone bounds.</param>
        /// <param name="startingPoint">The starting point.</param>
        /// <param name="entityText">The entity text.</param>
        /// <param name="nextStartingPoint">The next starting point.</param>
        /// <returns></returns>
        private RichTextEntity BuildSeparatorTextEntity(Region region, int labelNumber, Rect zoneBounds, Point startingPoint, string entityText, out Point? nextStartingPoint)
        {
            nextStartingPoint = null;

            var textEntity = new RichTextEntity();

            var document = new RichTextDocument();
            document.Text = entityText;
            var documentFont = document.Font;
            documentFont.Size = 12;
            document.SetFont(documentFont, 0, document.Text.Length);
            textEntity.Value = document;

            textEntity.Position = startingPoint;

            var textBounds = RendererFactory.GetRenderer(textEntity.TypeId).CalculateBounds(textEntity, false).DotsToInches();
            textEntity.Height = textBounds.Height;
            // If the measured text runs past the bottom of the zone, its height is cut to the
            // space that remains below the starting point.
            if (textBounds.Bottom > zoneBounds.Bottom)
            {
                textEntity.Height = zoneBounds.Height - startingPoint.Y;
            }
            textEntity.Width = zoneBounds.Width;

            AutoFitEngine.Instance.AutoSizeFixedRichTextEntity(region, textEntity, labelNumber, null);

            // After autosizing, the font is never allowed below 7 points. Centring is applied only
            // when autosizing did not go below that floor.
            if (textEntity.Value.Font.Size < 7)
            {
                var size = textEntity.Value.Font;
                size.Size = 7;
                textEntity.Value.SetFont(size, 0, textEntity.Value.Text.Length);
            }
            else
            {
                textEntity.Value.TextAlignment = TextAlignment.Center;

                foreach (var paragraph in textEntity.Value.Paragraphs)
                {
                    paragraph.TextAlignment = TextAlignment.Center;
                }
            }

            textEntity.IsFixedSize = true;

            // Another text can follow only when at least 0.1 inch remains below this one.
            // Otherwise the out value stays null and the chain in InsertLabelSeparator stops here.
            if (zoneBounds.Height - textBounds.Bottom >= 0.1)
            {
                nextStartingPoint = textBounds.BottomLeft;
            }

            return textEntity;
        }

        /// <summary>
        /// Adds the lines to region.
        /// </summary>
        /// <param name="region">The region.</param>
        /// <param name="labelNumber">The label number.</param>
        /// <param name="zoneBounds">The zone bounds.</param>
        /// <param name="thickness">The thickness.</param>
        private void AddLinesToRegion(Region region, int labelNumber, Rect zoneBounds, double thickness)
        {
            var topLine = new LineEntity();
            var botLine = new LineEntity();

            // Both lines are vertical and run the full zone height. Each is set in from its zone
            // edge by its own thickness.
            var topLeftWithPadding = zoneBounds.TopLeft;
            topLeftWithPadding.X += thickness;
            topLine.Position = topLeftWithPadding;
            topLine.Height = zoneBounds.Height;
            topLine.LineThickness = thickness;

            var topRightWithPadding = zoneBounds.TopRight;
            topRightWithPadding.X -= thickness;
            botLine.Position = topRightWithPadding;
            botLine.Height = zoneBounds.Height;
            botLine.LineThickness = thickness;

            region.AddLabelEntity(topLine, labelNumber);
            region.AddLabelEntity(botLine, labelNumber);
        }

        /// <summary>
        /// Builds a string from the date.
        /// </summary>
        /// <param name="dateTime">The date time.</param>
        /// <returns></returns>
        private string GetFormattedDate(DateTime dateTime)
        {
            return dateTime.ToString("d"); // shorthand date
        }

        /// <summary>
        /// Builds a string from the time.
        /// </summary>
        /// <param name="dateTime">The date time.</param>
        /// <returns></returns>
        private string GetFormattedTime(DateTime dateTime)
        {
            return dateTime.ToString("T"); // shorthand time
        }

        /// <summary>
        /// All rich text entities are automatically fit to their content.
        /// </summary>
        /// <param name="design">The design.</param>
        private static void AutoFitRichTextEntities(Design design)
        {
            foreach (var region in design.Regions)
            {
                foreach (var entity in region.LabelEntities.GetNonContainerEntities())
                {
                    var rte = entity as RichTextEntity;
                    // Only named, fixed-size, autofit text is sized again, and always against
                    // label 0.
                    if (rte != null && rte.AutoFit && rte.IsFixedSize && !string.IsNullOrEmpty(rte.Name))
                    {
                        AutoFitEngine.Instance.AutoSizeFixedRichTextEntity(region, rte, 0, null);
                    }
                }
            }
        }

        /// <summary>
        /// Checks the design to see if a placeholder
        /// graphic entity is present.
        /// </summary>
        /// <param name="design">The incoming design</param>
        /// <returns><c>true</c> if has graphic entity; otherwise <c>false</c>.</returns>
        private bool IsGraphicEntityPresent(Design design, bool includePrePrintedGraphics = false)
        {
            if (design != null)
            {
                foreach (var r in design.Regions)
                {
                    foreach (var e in r.LabelEntities)
                    {
                        ImageEntity imageEntity = e as ImageEntity;
                        // Only image entities with one of these two shape type IDs count.
                        // Preprinted graphics are skipped unless asked for.
                        if (imageEntity != null && (e.ShapeTypeId == new Guid("006A4243-C44E-47D3-86E4-690ADD99A87E") ||
                            e.ShapeTypeId == new Guid("A01C2EE7-92DC-4E37-B440-D677516414B1")))
                        {
                            if (!imageEntity.IsPreprintedGraphic() || includePrePrintedGraphics)
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }

        private void LoadDynamicGraphicsForImageEntities(Design design, DefaultTemplateOverride templateOverride)
        {
            bool isTemplateOverride = true;
            foreach (var item in templateOverride)
            {
                UdfDataScheme dataScheme = item.Value.DataScheme;
                this.LoadDynamicGraphicsForImageEntities(design, dataScheme, isTemplateOverride);
            }
        }

        private void LoadDynamicGraphicsForImageEntities(Design design, UdfDataScheme scheme, bool isTemplateOverride = false)
        {
            if (design == null || scheme == null)
            {
                return;
            }

            List<ImageEntity> imageEntities = new List<ImageEntity>();
            foreach (PrintEngine.UDF.Region region in design.TemplateRegions)
            {
                foreach (EntityBase entity in region.LabelEntities)
                {
                    if (entity is ImageEntity)
                    {
                        imageEntities.Add(entity as ImageEntity);
                    }
                }
            }

            List<EntityBase> entities = new List<EntityBase>();
            foreach (PrintEngine.UDF.Region region in design.Regions)
            {
                entities.AddRange(region.LabelEntities);
            }

            if (imageEntities.Count() < 1 || entities.Count() < 1)
            {
                return;
            }
            foreach (ImageEntity imageEntity in imageEntities)
            {
                if (imageEntity.IsPlaceholder())
                {
                    List<ImageEntity> EntitesToUpdate = new List<ImageEntity>();
                    if (isTemplateOverride)
                    {
                        // Under an override, entities are matched by the same ID and by this
                        // scheme. Otherwise they are matched by their template object ID.
                        EntitesToUpdate = entities.Where(ne => ne.ID == imageEntity.ID && ne is ImageEntity && ((ImageEntity)ne).DataSchemeId == scheme.SchemeId)
                                .OfType<ImageEntity>().ToList();
                    }
                    else
                    {
                        EntitesToUpdate = entities.Where(ne => ne.TemplateObjectId == imageEntity.ID)
                                .OfType<ImageEntity>().ToList();
                    }

                    string defaultImageFolderpath = string.Empty;
                    if (imageEntity.ContainsStringPropertyKey("DEFAULT_IMAGE_PATH"))
                    {
                        defaultImageFolderpath = imageEntity.GetStringProperty("DEFAULT_IMAGE_PATH").TrimEnd('\\') + "\\";
                    }

                    // verify if ImageEntites to update has anything
                    if (EntitesToUpdate != null && EntitesToUpdate.Count > 0)
                    {
                        foreach (ImageEntity enitityToUpdate in EntitesToUpdate)
                        {
                            // A DataColumn of -1 means the entity is not bound, and it keeps its
                            // image.
                            if (enitityToUpdate.DataColumn != -1)
                            {
                                // incoming data should be a file path
                                RichTextDocument dataFilePath = scheme.ResultTable.GetRecord(enitityToUpdate.DataColumn, enitityToUpdate.DataRow);
                                //Trim the whitespace and \\
                                dataFilePath.Text = dataFilePath.Text.Trim();
                                dataFilePath.Text = dataFilePath.Text.TrimEnd('\\');
                                // Relative paths get the default folder in front. Full paths are
                                // left as they are.
                                if (!string.IsNullOrWhiteSpace(defaultImageFolderpath) && !dataFilePath.Text.IsValidFullPath())
                                {
                                    dataFilePath.Text = defaultImageFolderpath + dataFilePath.Text;
                                }
                                DynamicGraphicsEntitiesHelper.LoadImageEntityFromData(enitityToUpdate, dataFilePath);
                            }

                        }
                    }
                }
            }
        }

        /// <summary>
        /// Maps the columns to entities.
        /// </summary>
        /// <param name="bindings">The bindings.</param>
        /// <param name="scheme">The scheme.</param>
        /// <param name="templateEntities">The template entities.</param>
        /// <param name="side1Region">The side 1 region.</param>
        /// <param name="matchColumnsByHeaderName">if set to <c>true</c> [match columns by header name].</param>
        /// <param name="boundEntities">The bound entities.</param>
        /// <param name="verifyExistenceOfMappedTemplateEntity">if set to <c>true</c> [verify existence of mapped template entity].</param>
        /// <exception cref="ChannelRuntimeException">
        /// </exception>
        private static void MapColumnsToEntities(IEnumerable<Binding> bindings, UdfDataScheme scheme, List<EntityBase> templateEntities, Region side1Region, bool matchColumnsByHeaderName, out IList<EntityBase> boundEntities, bool verifyExistenceOfMappedTemplateEntity)
        {
            var table = scheme.TableToUse;

            boundEntities = new List<EntityBase>();
            foreach (var binding in bindings)
            {
                List<EntityBase> entities = FindEntitiesForBinding(binding, templateEntities);

                // With verification off, a mapping with no target is skipped. It still needs a
                // source column, or the step throws.
                if (verifyExistenceOfMappedTemplateEntity && entities.Count == 0)
                {
                    throw new ChannelRuntimeException(string.Format(Properties.Resources.BindingFindTargetFailedFormat, binding.Target.Key));
                }

                DataSourceColumnMetadata column = FindUdfColumn(binding, table.Columns, matchColumnsByHeaderName);

                if (column == null)
                {
                    throw new ChannelRuntimeException(string.Format(Properties.Resources.BindingFindSourceFailedFormat, binding.Source.Name));
                }

                foreach (var entity in entities)
                {
                    // Any entity not in side 1 is treated as side index 1.
                    int sideIndex = !ReferenceEquals(entity.ParentRegion, side1Region) ? 1 : 0;

                    // An entity without a template link is linked to itself, so that later clones
                    // keep the reference.
                    if (entity.TemplateObjectId == Guid.Empty)
                    {
                        entity.TemplateObjectId = entity.ID;
                    }

                    var format = new ColumnFormat
                    {
                        Column = column,
                        TemplateObjectId = entity.ID,
                        EntityTypeId = entity.TypeId,
                        SideIndex = sideIndex
                    };

                    if (entity.Parent != null && entity.Parent is ZoneContainerEntity)
                    {
                        format.ZoneId = ((ZoneContainerEntity)entity.Parent).ZoneId;
                        // Entities inside a zone are assumed to be rich text. Any other type
                        // throws on this cast.
                        format.LineNumber = ((RichTextEntity)entity).LineNumber;
                    }

                    column.AddColumnFormat(format);
                    scheme.AddUdfDataColumnInfo(column);
                    boundEntities.Add(entity);
                }
            }
        }

        /// <summary>
        /// Finds the entities for binding.
        /// </summary>
        /// <param name="binding">The binding.</param>
        /// <param name="allEntities">All entities.</param>
        /// <returns></returns>
        private static List<EntityBase> FindEntitiesForBinding(Binding binding, IEnumerable<EntityBase> allEntities)
        {
            if (binding == null || binding.Target == null || allEntities == null)
            {
                return null;
            }

            var entities = new List<EntityBase>();
            var hasUnnamedEntity = false;
            foreach (var entity in allEntities)
            {
                if (string.IsNullOrEmpty(entity.Name))
                {
                    // Unnamed entities get their ID as a name. From that point on, every entity
                    // that matches by name is bound, placeholder or not.
                    entity.Name = entity.ID.ToString();
                    hasUnnamedEntity = true;
                }

                // Names are compared trimmed and without regard to case.
                if (string.Equals(entity.Name.Trim(), binding.Target.Key.Trim(), StringComparison.InvariantCultureIgnoreCase))
                {
                    if (entity.IsPlaceholder() || hasUnnamedEntity || IsWiremarkGenerated(entity)) // Only bind to empty fields, unnamed ones, or ones we added.
                    {
                        entities.Add(entity);
                    }
                }
            }

            return entities;
        }

        private static bool IsWiremarkGenerated(EntityBase entity)
        {
            RichTextEntity richEntity = entity as RichTextEntity;
            return richEntity != null && richEntity.IsWiremarkGenerated();
        }

        /// <summary>
        /// Finds the design file column for the given binding.
        /// </summary>
        /// <param name="binding">The binding.</param>
        /// <param name="columns">The columns.</param>
        /// <returns>
        /// The column.
        /// </returns>
        private static DataSourceColumnMetadata FindUdfColumn(Binding binding, IList<DataSourceColumnMetadata> columns, bool matchColumnsByHeaderName)
        {
            if (binding == null || binding.Source == null || columns == null)
            {
                return null;
            }

            if (matchColumnsByHeaderName)
            {
                return columns.FirstOrDefault(c => string.Equals(c.Name.Trim(), binding.Source.Name.Trim(), StringComparison.InvariantCultureIgnoreCase));
            }

            // Index-based source positions start at 1. Values out of range give null, and the
            // caller turns that into an exception.
            var columnIndex = binding.Source.Index - 1;
            if (columnIndex < 0 || columnIndex >= columns.Count)
            {
                return null;
            }
            return columns[columnIndex];
        }

        private void CalculateOverrideLabelLength(LabelDesignFile finalDesignFile)
        {
            try
            {
                if (!finalDesignFile.PartInfo.IsContinuous)
                {
                    return; // non continuous calculation does not need this logic because it's already fixed size
                }

                foreach (var region in finalDesignFile.UdfDesign.Regions)
                {
                    foreach (var labelContent in region.LabelContents.Where(l => l.OverrideLabelLength.HasValue))
                    {
                        double closestshapePostionInInches = 0;
                        // The ref arguments are swapped at the call: the "furthest" value starts
                        // at infinity and takes the smallest offset, and the "closest" value takes
                        // the largest end. So the sum is the start plus the end. With no
                        // measurable entity it stays infinite and the length is left unchanged.
                        double furthestShapePositionInInches = double.PositiveInfinity;

                        foreach (var entity in labelContent.LabelEntities)
                        {
                            this.CalculateShapePositions(entity, ref furthestShapePositionInInches, ref closestshapePostionInInches, finalDesignFile.PartInfo);
                        }

                        // A negative start is clamped to 0, so content placed before the origin
                        // does not shorten the length.
                        if (furthestShapePositionInInches < 0)
                        {
                            furthestShapePositionInInches = 0;
                        }
                        double position = furthestShapePositionInInches + closestshapePostionInInches;
                        if (!double.IsInfinity(position))
                        {
                            labelContent.OverrideLabelLength = position.PartDimensionInTenThousandths();
                        }
                    }
                }
            }
            catch
            {
                // failing to calculate a proper length is OK, fall back to preset length
            }
        }

        private void CalculateShapePositions(EntityBase entity, ref double closestShapePositionInInches, ref double furthestShapePositionInInches, LabelPartInfo partInfo)
        {
            IRenderer renderer = RendererFactory.GetRenderer(
                entity.TypeId);

            try
            {
                var bounds = renderer.CalculateBounds(
                    entity,
                    true).DotsToInches();

                // PortraitCCW output measures the length along X. Every other orientation measures
                // along Y.
                var xAxis = partInfo.OutputOrientation == LabelOutputOrientation.PortraitCCW;

                double offset = xAxis ? bounds.Left : bounds.Top;
                double length = xAxis ? bounds.Width : bounds.Height;

                if (offset < closestShapePositionInInches)
                {
                    closestShapePositionInInches = offset;
                }

                if (offset + length > furthestShapePositionInInches)
                {
                    furthestShapePositionInInches = offset + length;
                }
            }
            catch
            {
                // some graphics may fail to calculate bounds; they are skipped
            }
        }

        /// <summary>
        /// Prepares the label contents so that content array is added in correct position (for multiple arrays), 
        /// except if the template is a multiple-side printing.
        /// </summary>
        /// <param name="contentRegions">The content regions.</param>
        /// <param name="templateRegions">The template regions.</param>
        /// <param name="labelsToPrepare">The labels to prepare.</param>
        /// <param name="boundEntities">The bound entities.</param>
        /// <param name="isContinuous">Determine if it's a continuous job. We need a way to differenciate it since we don't know if the content regions has been populated or not.</param>
        private static void PrepareLabelContents(IEnumerable<Region> contentRegions, IEnumerable<Region> templateRegions, int[] labelsToPrepare, IEnumerable<EntityBase> boundEntities, bool isContinuous)
        {
            // Zip pairs each content region with the template at the same position. Any extra
            // regions on either side are ignored.
            foreach (var entity in contentRegions.Zip(templateRegions, (content, template) => new { Region = content, Template = template }))
            {
                entity.Region.LabelContents.LastPrintableLabelNbr = labelsToPrepare.Max();
                foreach (var labelNumber in labelsToPrepare)
                {
                    var contents = entity.Region.LabelContents.CreateLabelContent(labelNumber);
                    if (isContinuous)
                    {
                        var templateContents = entity.Template.LabelContents.Find(0);
                        if (templateContents != null)
                        {
                            if (templateContents.OverrideLabelLength.HasValue)
                            {
                                contents.OverrideLabelLength =
                                    templateContents.OverrideLabelLength;
                            }
                        }
                    }
                }

                if (entity.Template.LabelEntities.FirstOrDefault(entity1 => entity1 is ZoneContainerEntity) == null)   // Styles without any zones on them
                {
                    // Template entities that are not bound placeholders are copied onto every
                    // prepared label. Human-readable texts are left out because they come from
                    // their barcodes.
                    var entities = entity.Template.LabelEntities.GetNonContainerEntities().Where(entity1 => (!boundEntities.Select(e => e.Name).Contains(entity1.Name, StringComparer.InvariantCultureIgnoreCase) || !entity1.IsPlaceholder())
                    && !BarcodeHumanReadableEntitiesHelper.IsHumanReadableText(entity1)).ToList();

                        foreach (var labelNumber in labelsToPrepare)
                    {
                        // Now put zones in - important if the style is a zone style and the data or zone printable artwork doesn't match up
                        foreach (var entityToAdd in entities)
                        {
                            var newEntity = entityToAdd.Clone();
                            newEntity.TemplateObjectId = entityToAdd.ID;

                            entity.Region.AddLabelEntity(newEntity, labelNumber);
                        }
                    }
                }
                else
                {
                    foreach (var mergeEntity in entity.Template.LabelEntities)
                    {
                        if (mergeEntity is ZoneContainerEntity)
                        {
                            foreach (var labelNumber in labelsToPrepare)
                            {
                                // Zone containers are cloned once per label and added without the
                                // duplicate check.
                                var clonedEntity = ((ZoneContainerEntity)mergeEntity).Clone(true);
                                var labelsWithin = new[] { labelNumber };
                                entity.Region.AddLabelEntityWithoutDuplicateChecking(clonedEntity, labelsWithin);
                            }
                        }
                    }
                }
            }
            
        }
        #region DispatchThread

        /// <summary>
        /// This channel step needs to use a dispatcher
        /// in run for the 'Get Zone Bounds' functions.
        /// </summary>
        public override void PrepareBeforeRun()
        {
            this._dispatchThread.Start();
        }

        /// <summary>
        /// We need to clean up after the run to release the dispatcher.
        /// </summary>
        public override void CleanupAfterRun()
        {
            this.DoCleanup();
        }

        /// <summary>
        /// We should clean up the dispatcher in case we outlive it.
        /// </summary>
        public override void CleanupBeforeShutDown()
        {
            this.DoCleanup();
        }

        /// <summary>
        /// Do the resource cleanup
        /// </summary>
        private void DoCleanup()
        {
            this._dispatchThread.Stop();
        }

        #endregion
    }
}
