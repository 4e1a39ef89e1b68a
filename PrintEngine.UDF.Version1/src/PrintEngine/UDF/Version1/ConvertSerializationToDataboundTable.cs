/*
 * Converts an entity whose "Value" property is bound to a counter or combined data item into a
 * DataboundTable added to the entity's region. Run first builds a SerializationSchemeObject from
 * the data item, using one counter for a counter item or one counter per component for a combined
 * item. It then copies each stored label value into a single RichTextDocument column and links the
 * entity to that column. For combined items, the CountMonitorSource links between components are
 * followed to number the counter priorities. Malformed input raises InvalidFileFormatException,
 * ArgumentException or InvalidOperationException.
 */
namespace PrintEngine.UDF.Version1
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.Linq;
    using PrintEngine.UDF.Version1.LinkedData;
    using PrintEngine.UDF.Version1.LinkedData.SchemeObjects;

    internal class ConvertSerializationToDataboundTable
    {
        /// <summary>
        /// Name of the only column that Run adds to the table; it holds one RichTextDocument per
        /// row.
        /// </summary>
        private const string SerializatedDataColumnName = "SerializedData";

        /// <summary>
        /// Converts the serialization to databound table.
        /// </summary>
        /// <param name="region">The region.</param>
        /// <param name="entity">The entity.</param>
        internal static void Run(Region region, EntityBase entity)
        {
            // Only entities that have a data binding on their "Value" property are converted;
            // others are left as they are.
            var dataItemInfo = entity.DataBoundPropertyInfoCollection.Find("Value");
            if (dataItemInfo == null)
                return;

            var scheme = ConvertSerializationScheme(dataItemInfo.DataItem, entity);
            var table = new DataboundTable();
            table.Scheme = scheme;

            var dataColumn = new DataboundColumn(SerializatedDataColumnName, typeof(RichTextDocument));
            table.Table.Columns.Add(dataColumn);

            // Each entry's Key is passed as the first row element, and its bound "Value" data is
            // passed as the second.
            foreach (var labelEntityDataEntry in entity.LabelEntityDataCollection)
            {
                var dataCollection = (LabelObjectBoundDataCollection)labelEntityDataEntry.Value;
                var rowData = dataCollection.Find("Value").Data;

                var data = rowData as RichTextDocument;
                if (data == null)
                {
                    // A plain string is wrapped in a new RichTextDocument with the same text. Any
                    // type other than a string or a RichTextDocument falls through to the
                    // exception below.
                    if (rowData is String)
                    {
                        data = new RichTextDocument();
                        data.Text = (string)rowData;
                    }
                }

                if (data == null)
                    throw new InvalidFileFormatException("unexpected data type found in property value pair: " + rowData.GetType().Name);

                table.UpdateOrCreateRowData(new object[] { labelEntityDataEntry.Key, data });
            }

            // This replaces the StartLabelNumber that the scheme converters copied from the data
            // item with the smallest label number present in the column.
            scheme.StartLabelNumber = dataColumn.LabelNumbers.Min();

            region.DataboundTables.Add(table);

            // link databound entity
            entity.DataboundColumnID = dataColumn.ColumnId;
        }

        /// <summary>
        /// Converts the serialization scheme.
        /// </summary>
        /// <param name="dataItem">The data item.</param>
        /// <param name="entity">The entity.</param>
        /// <returns></returns>
        private static SerializationSchemeObject ConvertSerializationScheme(IDataItem dataItem, EntityBase entity)
        {
            // ICounterDataItem is tested first, so an item that implements both interfaces is
            // treated as a simple counter. Any other item type throws.
            if (dataItem is ICounterDataItem)
            {
                return ConvertSimpleSerializationScheme((ICounterDataItem)dataItem, entity);
            }
            else if (dataItem is ICombinedDataItem)
            {
                return ConvertAdvancedSerializationScheme((ICombinedDataItem)dataItem, entity);
            }
            else
            {
                throw new InvalidOperationException("Invalid dataItem type");
            }
        }

        /// <summary>
        /// Converts the simple serialization scheme.
        /// </summary>
        /// <param name="dataItem">The data item.</param>
        /// <param name="entity">The entity.</param>
        /// <returns></returns>
        private static SerializationSchemeObject ConvertSimpleSerializationScheme(ICounterDataItem dataItem, EntityBase entity)
        {
            var scheme = new SerializationSchemeObject();
            // Only barcode entities pass on their barcode type; every other entity keeps the
            // scheme's default.
            scheme.BarcodeType = (entity is BarcodeEntity) ? ((BarcodeEntity)entity).BarcodeType : scheme.BarcodeType;

            var counter = new UdfCounter();
            ReadToCounter(dataItem, counter);
            scheme.Counters.Add(counter);

            scheme.DataInfo110Block = dataItem.DataInfoFor110Block;
            scheme.DuplicateSideData = dataItem.DuplicateSideData;
            scheme.LabelStep = dataItem.LabelStep;
            scheme.NumberOfCopies = dataItem.ProcessFrequency;

            // When a 110 block is present, its StartValue overrides the counter start set by
            // ReadToCounter, and its StripQty sets the label count.
            if (scheme.DataInfo110Block != null)
            {
                counter.StartValue = scheme.DataInfo110Block.StartValue;
                scheme.NumberOfLabels = scheme.DataInfo110Block.StripQty;
            }
            else
            {
                if (dataItem.NumberOflabels.HasValue)
                    scheme.NumberOfLabels = dataItem.NumberOflabels.Value;
                else
                {
                    // This is a ceiling division of entries by copies. For example, 10 entries
                    // with 3 copies gives 10/3 = 3; since 3*3 = 9 < 10, the result becomes 4
                    // labels.
                    scheme.NumberOfLabels = entity.LabelEntityDataCollection.Count / scheme.NumberOfCopies;
                    if ((scheme.NumberOfLabels * scheme.NumberOfCopies) < entity.LabelEntityDataCollection.Count)
                        scheme.NumberOfLabels++;
                }
            }

            scheme.ObjectType = dataItem.ElementType;
            scheme.Prefix = dataItem.Prefix;
            scheme.ProcessingDirection = entity.DataboundLabelProcessingDir;
            // A 110 block switches the mode to Serial; without one, the mode is Simple.
            scheme.SerializationMode = dataItem.DataInfoFor110Block == null ? SerializationType.Simple : SerializationType.Serial;
            scheme.StartLabelNumber = dataItem.StartLabelNumber;
            scheme.Suffix = dataItem.Suffix;
            scheme.VerticalLabelsDown = dataItem.VerticalLabelsDown;

            return scheme;
        }

        /// <summary>
        /// Converts the advanced serialization scheme.
        /// </summary>
        /// <param name="dataItem">The data item.</param>
        /// <param name="entity">The entity.</param>
        /// <returns></returns>
        private static SerializationSchemeObject ConvertAdvancedSerializationScheme(ICombinedDataItem dataItem, EntityBase entity)
        {
            var scheme = new SerializationSchemeObject();
            scheme.BarcodeType = (entity is BarcodeEntity) ? ((BarcodeEntity)entity).BarcodeType : scheme.BarcodeType;

            // Every component must be an ICounterDataItem, or ReadCountersToSerializationScheme
            // throws.
            var componentEntities = dataItem.DependentDataEntities;
            var countersByDataItems = ReadCountersToSerializationScheme(componentEntities, scheme);
            CalculateCountersPriorities(countersByDataItems);

            scheme.DuplicateSideData = dataItem.DuplicateSideData;
            scheme.LabelStep = dataItem.LabelStep;

            // The first component frequency above 1 is used. For frequencies 1, 3, 2 this gives 3.
            // If none is above 1, FirstOrDefault yields 0 and the scheme's default copy count
            // stays.
            var processFrequency = componentEntities.Select(c => ((ICounterDataItem)c).ProcessFrequency).FirstOrDefault(freq => freq > 1);
            if (processFrequency > 1)
                scheme.NumberOfCopies = processFrequency;

            if (dataItem.NumberOflabels.HasValue)
                scheme.NumberOfLabels = dataItem.NumberOflabels.Value;
            else
            {
                // This uses the same ceiling division as the simple case, so a partial final group
                // of copies still counts as a label.
                scheme.NumberOfLabels = entity.LabelEntityDataCollection.Count / scheme.NumberOfCopies;
                if ((scheme.NumberOfLabels * scheme.NumberOfCopies) < entity.LabelEntityDataCollection.Count)
                    scheme.NumberOfLabels++;
            }

            scheme.ObjectType = dataItem.ElementType;
            // The prefix comes from the first component and the suffix from the last, so the
            // component order decides how the combined value is framed.
            scheme.Prefix = ((IDataItem)componentEntities.First()).Prefix;
            scheme.ProcessingDirection = entity.DataboundLabelProcessingDir;
            scheme.SerializationMode = SerializationType.AdvancedSerialization;
            scheme.StartLabelNumber = dataItem.StartLabelNumber;
            scheme.Suffix = ((IDataItem)componentEntities.Last()).Suffix;
            scheme.VerticalLabelsDown = dataItem.VerticalLabelsDown;

            return scheme;
        }

        /// <summary>
        /// Reads the counter data item into a UDF v2 counter object.
        /// </summary>
        /// <param name="counterDataItem">The counter data item being read.</param>
        /// <param name="counter">The counter being read into.</param>
        private static void ReadToCounter(ICounterDataItem counterDataItem, UdfCounter counter)
        {
            // A step of zero marks the counter as sequential. In that case the base type is not
            // consulted, and EndValue is cleared below.
            bool isSequential = (counterDataItem.StepValue == 0);
            counter.BaseSequenceType = isSequential ? Enumerations.BaseSequenceType.Sequential : GetBaseSequenceTypeByBaseType(counterDataItem.BaseTypeValue);

            // A negative step swaps the range and stores the step as positive. For example, min 1,
            // max 100, step -5 gives start 100, end 1, step 5.
            bool isAscending = counterDataItem.StepValue >= 0;
            counter.StartValue = isAscending ? counterDataItem.MinimumValue : counterDataItem.MaximumValue;
            counter.EndValue = isAscending ? counterDataItem.MaximumValue : counterDataItem.MinimumValue;
            counter.StepValue = Math.Abs(counterDataItem.StepValue);

            if (isSequential)
                counter.EndValue = null;

            // The custom base sequence is copied only when the base type maps to Custom.
            if (counter.BaseSequenceType == Enumerations.BaseSequenceType.Custom)
                counter.CustomBaseSequence = counterDataItem.BaseSequence;
        }

        #region Counters

        /// <summary>
        /// Reads the counters to serialization scheme.
        /// </summary>
        /// <param name="componentEntities">The component entities.</param>
        /// <param name="scheme">The scheme.</param>
        /// <exception cref="System.ArgumentException">Error_ReadCountersToSerializationScheme_InvalidDataItems;componentEntities</exception>
        private static Dictionary<IDataEntity, UdfCounter> ReadCountersToSerializationScheme(IEnumerable<IDataEntity> componentEntities, SerializationSchemeObject scheme)
        {
            // This maps each component to its counter for the priority pass. A component that
            // appears twice makes Dictionary.Add throw.
            Dictionary<IDataEntity, UdfCounter> resultCounters = new Dictionary<IDataEntity, UdfCounter>();

            foreach (var dataEntity in componentEntities)
            {
                if (!(dataEntity is ICounterDataItem))
                    throw new ArgumentException("Error_ReadCountersToSerializationScheme_InvalidDataItems", "componentEntities");

                var component = (ICounterDataItem)dataEntity;
                var counter = new UdfCounter();

                ReadToCounter(component, counter);
                // Counters are added to the scheme in component order; their priorities are set
                // later by CalculateCountersPriorities.
                scheme.Counters.Add(counter);
                resultCounters.Add(component, counter);
            }

            return resultCounters;
        }

        /// <summary>
        /// Calculates the counters priorities.
        /// </summary>
        /// <param name="countersByDataItems">The counters by data items.</param>
        /// <exception cref="System.ArgumentException">Error_InvalidMonitoringLinks;countersByDataItems</exception>
        private static void CalculateCountersPriorities(IDictionary<IDataEntity, UdfCounter> countersByDataItems)
        {
            // If no component ends a monitoring chain, no counter priorities are assigned.
            var lowestPriorityDataItem = (ICounterDataItem)FindLowestPriorityDataItem(countersByDataItems.Keys);
            if (lowestPriorityDataItem != null)
                CalculateCountersPriorities(countersByDataItems, lowestPriorityDataItem);
        }

        /// <summary>
        /// Finds the lowest priority data item.
        /// </summary>
        /// <param name="componentEntities">The component entities.</param>
        /// <returns></returns>
        /// <exception cref="System.ArgumentException">Error_InvalidMonitoringLinks;componentEntities</exception>
        private static IDataEntity FindLowestPriorityDataItem(IEnumerable<IDataEntity> componentEntities)
        {
            // The lowest-priority item has a CountMonitorSource but is not itself any component's
            // source. For example, with B monitoring A and C monitoring B, the sources are {null,
            // A, B}, the items with a source are {B, C}, and the difference is {C}. More than one
            // such item throws.
            var notContributableCounterDataItems = componentEntities.Select(dataEntity => ((ICounterDataItem)dataEntity).CountMonitorSource);
            var contributableCounterDataItems = componentEntities.Where(dataEntity => ((ICounterDataItem)dataEntity).CountMonitorSource != null);
            var lowestPriorityCounterDataItems = contributableCounterDataItems.Except(notContributableCounterDataItems);
            if (lowestPriorityCounterDataItems.Count() > 1)
                throw new ArgumentException("Error_InvalidMonitoringLinks", "componentEntities");

            return lowestPriorityCounterDataItems.FirstOrDefault();
        }

        /// <summary>
        /// Calculates the counters priorities.
        /// </summary>
        /// <param name="countersByDataItems">The counters by data items.</param>
        /// <param name="lowestPriorityDataItem">The lowest priority data item.</param>
        /// <exception cref="System.ArgumentException">countersByDataItems
        /// or
        /// countersByDataItems</exception>
        private static void CalculateCountersPriorities(IDictionary<IDataEntity, UdfCounter> countersByDataItems, ICounterDataItem lowestPriorityDataItem)
        {
            // The walk starts at the lowest-priority item and follows CountMonitorSource back,
            // inserting each counter at the front. The chain C→B→A therefore becomes [A, B, C],
            // giving priorities A=1, B=2, C=3.
            List<UdfCounter> orderCounters = new List<UdfCounter>();
            var counterDataItem = lowestPriorityDataItem;

            while (counterDataItem != null)
            {
                // A source that is not one of the components breaks the chain and throws.
                if (!countersByDataItems.ContainsKey(counterDataItem))
                    throw new ArgumentException("Error_InvalidMonitoringLinks", "countersByDataItems");

                var counter = countersByDataItems[counterDataItem];
                // A counter seen twice means the monitoring links form a cycle, so the walk throws
                // instead of looping forever.
                if (orderCounters.Contains(counter))
                    throw new ArgumentException("Error_InvalidMonitoringLinks", "countersByDataItems");

                orderCounters.Insert(0, counter);
                counterDataItem = (ICounterDataItem)counterDataItem.CountMonitorSource;
            }

            // Only counters on the walked chain receive a priority; any other counters keep their
            // existing value.
            for (int i = 0; i < orderCounters.Count; i++)
                orderCounters[i].Priority = i + 1;
        }
        #endregion Counters

        /// <summary>
        /// Gets the base sequence type by base type.
        /// </summary>
        /// <param name="baseType">Type of the base.</param>
        /// <returns></returns>
        /// <exception cref="System.ArgumentException">Unknown BaseType enum value.</exception>
        public static Enumerations.BaseSequenceType GetBaseSequenceTypeByBaseType(BaseType baseType)
        {
            // Each BaseType maps to the BaseSequenceType of the same name, and any value not
            // listed throws.
            switch (baseType)
            {
                case BaseType.Numeric:
                    return Enumerations.BaseSequenceType.Numeric;
                case BaseType.Alphabetic:
                    return Enumerations.BaseSequenceType.Alphabetic;
                case BaseType.AlphaNumeric:
                    return Enumerations.BaseSequenceType.AlphaNumeric;
                case BaseType.Hex:
                    return Enumerations.BaseSequenceType.Hex;
                case BaseType.Octal:
                    return Enumerations.BaseSequenceType.Octal;
                case BaseType.Binary:
                    return Enumerations.BaseSequenceType.Binary;
                case BaseType.Custom:
                    return Enumerations.BaseSequenceType.Custom;
                default:
                    throw new ArgumentException("Unknown BaseType enum value.", "baseType");
            }
        }
    }
}
