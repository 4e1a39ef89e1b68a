using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using TORVOVO.Core;
using PrintEngine.UDF;
using PrintEngine.UDF.Databinding;

namespace TORVOVO.CommonData
{
    /// <summary>
    /// Data adapter backed by a fixed list of generated GS1 strings, exposed as a
    /// single-column table so the data binding system can feed them to other elements.
    /// </summary>
    [Serializable]
    public sealed class Gs1GeneratedDataAdapter : IUdfDataAdapter, ICloneable, IUdfSerializable
    {
        /// <summary>
        /// The table and column names are fixed, so every adapter exposes one table with one string
        /// column.
        /// </summary>
        private const string DefaultTableName = "GS1";
        private const string DefaultColumnName = "GS1Value";

        // v1 wrote only Values. v2 also writes RowSourceReferences and RowElementStrings
        // after Values. Pre-v2 documents leave both empty.
        private const int SerializationVersion = 2;

        private static readonly ILog _log =
            BWServiceLocator.Current.GetLogger<Gs1GeneratedDataAdapter>();

        public Guid TypeId { get; } = new Guid("8DDBA6A9-7E6F-4A7C-9F7E-6E99AC7E0E5B");

        /// <summary>
        /// Row i of RowSourceReferences and RowElementStrings describes Values[i]. The lists may
        /// differ in length, and readers bound their index by the shorter list.
        /// </summary>
        public List<string> Values { get; private set; }

        /// <summary>
        /// Per-row source references, parallel to <see cref="Values"/>. Each row holds the
        /// <see cref="Gs1SourceReference"/>s the GS1 string was built from.
        /// </summary>
        public List<List<Gs1SourceReference>> RowSourceReferences { get; private set; }

        /// <summary>
        /// Per-row map of application identifier to element payload. Seeds the elements
        /// handed to the recombine callback before freshly read source values are overlaid.
        /// </summary>
        public List<Dictionary<string, string>> RowElementStrings { get; private set; }

        /// <summary>
        /// Recombine callback. Given resolved element strings for one row, returns the
        /// combined GS1 string. Not serialized.
        /// </summary>
        [NonSerialized]
        private Func<IEnumerable<Gs1ResolvedElementString>, string> _recombineRow;

        /// <summary>
        /// Must be set again after deserialization, because RefreshRows does nothing while it is
        /// null.
        /// </summary>
        public Func<IEnumerable<Gs1ResolvedElementString>, string> RecombineRow
        {
            get => _recombineRow;
            set => _recombineRow = value;
        }

        public Gs1GeneratedDataAdapter()
        {
            Values = new List<string>();
            RowSourceReferences = new List<List<Gs1SourceReference>>();
            RowElementStrings = new List<Dictionary<string, string>>();
        }

        public Gs1GeneratedDataAdapter(IEnumerable<string> values)
        {
            Values = values != null ? new List<string>(values) : new List<string>();
            RowSourceReferences = new List<List<Gs1SourceReference>>();
            RowElementStrings = new List<Dictionary<string, string>>();
        }

        /// <summary>
        /// Constructs an adapter pre-populated with values and their per-row source
        /// references. The two lists are kept parallel: index <i>i</i> in
        /// <paramref name="rowSourceReferences"/> describes where row <i>i</i>'s value
        /// came from.
        /// </summary>
        public Gs1GeneratedDataAdapter(IEnumerable<string> values,
                                       IEnumerable<List<Gs1SourceReference>> rowSourceReferences,
                                       IEnumerable<Dictionary<string, string>> rowElementStrings = null)
            : this(values)
        {
            // Overlay the empty lists with deep-cloned copies so later mutations to the
            // caller's lists cannot leak in.
            if (rowSourceReferences != null)
            {
                // A null row becomes an empty list, so the index still lines up with Values.
                RowSourceReferences = rowSourceReferences
                    .Select(row => row == null
                        ? new List<Gs1SourceReference>()
                        : row.Select(r => r.Clone()).ToList())
                    .ToList();
            }
            if (rowElementStrings != null)
            {
                RowElementStrings = rowElementStrings
                    .Select(row => row != null
                        ? new Dictionary<string, string>(row)
                        : new Dictionary<string, string>())
                    .ToList();
            }
        }

        public object Clone()
        {
            // The recombine callback is shared by reference, while the lists and source schemes
            // are deep-copied.
            return new Gs1GeneratedDataAdapter(Values, RowSourceReferences, RowElementStrings)
            {
                RecombineRow = RecombineRow,
            };
        }

        /// <summary>
        /// Refreshes every source scheme referenced by <see cref="RowSourceReferences"/>,
        /// re-reads the source cells, and re-calls <see cref="RecombineRow"/> to rebuild
        /// <see cref="Values"/>. Gating uses each source scheme's own flags:
        ///
        ///   - On Open: only sources with RefreshDataWhenOpened=true are walked.
        ///   - On Print: only sources with RefreshDataBeforePrinted=true are walked.
        ///
        /// No-op when there are no source references or no <see cref="RecombineRow"/>
        /// callback.
        /// </summary>
        public void RefreshRows(UdfDataScheme owningScheme, bool isOpening)
        {
            if (RowSourceReferences == null
                || RowSourceReferences.Count == 0
                || RecombineRow == null)
            {
                return;
            }

            // Iterate the smaller of the two lengths defensively.
            var rowCount = Math.Min(Values.Count, RowSourceReferences.Count);
            for (var i = 0; i < rowCount; i++)
            {
                var refs = RowSourceReferences[i];
                if (refs == null || refs.Count == 0)
                {
                    continue;
                }

                // Seed with the row's persisted element strings; the refresh loop below
                // overlays freshly-read source values.
                var mergedElements = new Dictionary<string, string>();
                var rowElementStrings = (RowElementStrings != null && i < RowElementStrings.Count)
                    ? RowElementStrings[i]
                    : null;
                if (rowElementStrings != null)
                {
                    foreach (var kvp in rowElementStrings)
                    {
                        // A later write for the same AI replaces the seeded value. For example,
                        // with {"01":"A","10":"B"} seeded and a fresh "10" read as "C", the
                        // callback receives 01=A and 10=C.
                        mergedElements[kvp.Key] = kvp.Value;
                    }
                }

                foreach (var r in refs)
                {
                    var ai = r?.ApplicationIdentifier;
                    var src = r?.SourceScheme;
                    if (src == null || string.IsNullOrEmpty(ai))
                    {
                        continue;
                    }

                    // Skip sources that don't want this trigger.
                    if (isOpening && !src.RefreshDataWhenOpened) { continue; }
                    if (!isOpening && !src.RefreshDataBeforePrinted) { continue; }

                    try
                    {
                        // A scheme shared by several references is refreshed once per reference.
                        src.RefreshData();
                    }
                    catch (Exception ex)
                    {
                        // Keep the previously-bound element value so the current print can
                        // continue with last-known-good data.
                        _log?.Warn(
                            $"GS1 refresh: row {i} AI '{ai}' source scheme refresh failed; keeping previous value.",
                            ex);
                        continue;
                    }

                    var current = r.ReadCurrentValue();
                    // The value stored here can be null if the scheme has no result table. The
                    // callback must accept null values.
                    mergedElements[ai] = current;
                }

                // Empty only when nothing was seeded and no reference passed the gates.
                if (mergedElements.Count == 0)
                {
                    continue;
                }
                var elements = mergedElements.Select(kvp => new Gs1ResolvedElementString(kvp.Key, kvp.Value));
                // A null result from the callback keeps the previous value.
                Values[i] = RecombineRow(elements) ?? Values[i];
            }
        }

        public IEnumerable<DataSourceTableMetadata> GetTablesInformation(UdfDataScheme scheme)
        {
            var columns = new List<DataSourceColumnMetadata>
            {
                new DataSourceColumnMetadata
                {
                    Name = DefaultColumnName,
                    DataType = typeof(string).ToString(),
                },
            };
            return new[]
            {
                new DataSourceTableMetadata(DefaultTableName, string.Empty, columns),
            };
        }

        public UdfDataTable GetDataTable(DataSourceTableMetadata tableInfo, UdfDataScheme scheme)
        {
            var dataTable = new UdfDataTable
            {
                TableInfo = tableInfo
            };

            foreach (var value in Values)
            {
                var row = dataTable.AddNewRow();
                // A null value is shown as empty text.
                row.SetData(0, new RichTextDocument { Text = value ?? string.Empty });
            }

            return dataTable;
        }

        public bool TableHasData(DataSourceTableMetadata tableInfo, UdfDataScheme scheme)
        {
            // Empty input means zero output.
            return Values.Any();
        }

        public void Serialize(UdfBinaryWriter writer, UdfSerializationContext context)
        {
            writer.Write(SerializationVersion);
            writer.Write(Values.Count);
            foreach (var value in Values)
            {
                // Null strings are written as empty, so they deserialize as "" and not null.
                writer.Write(value ?? string.Empty);
            }

            // v2 extension: per-row source references, indexed identically to Values.
            writer.Write(RowSourceReferences.Count);
            foreach (var refs in RowSourceReferences)
            {
                var list = refs ?? new List<Gs1SourceReference>();
                writer.Write(list.Count);
                foreach (var r in list)
                {
                    r.Serialize(writer, context);
                }
            }

            // v2 extension: per-row element string maps.
            writer.Write(RowElementStrings.Count);
            foreach (var elements in RowElementStrings)
            {
                var map = elements ?? new Dictionary<string, string>();
                writer.Write(map.Count);
                foreach (var kvp in map)
                {
                    writer.Write(kvp.Key ?? string.Empty);
                    writer.Write(kvp.Value ?? string.Empty);
                }
            }
        }

        public void Deserialize(UdfBinaryReader reader, UdfSerializationContext context)
        {
            // Clears all three lists first, so a pre-v2 stream leaves the reference and element
            // lists empty.
            Values.Clear();
            RowSourceReferences.Clear();
            RowElementStrings.Clear();

            var version = reader.ReadInt32();
            var valueCount = reader.ReadInt32();
            for (var i = 0; i < valueCount; i++)
            {
                Values.Add(reader.ReadString());
            }

            if (version >= 2)
            {
                var refsCount = reader.ReadInt32();
                for (var i = 0; i < refsCount; i++)
                {
                    var perRowCount = reader.ReadInt32();
                    var refs = new List<Gs1SourceReference>(perRowCount);
                    for (var j = 0; j < perRowCount; j++)
                    {
                        var sref = new Gs1SourceReference();
                        sref.Deserialize(reader, context);
                        refs.Add(sref);
                    }
                    RowSourceReferences.Add(refs);
                }

                var elementsRowCount = reader.ReadInt32();
                for (var i = 0; i < elementsRowCount; i++)
                {
                    var perRowCount = reader.ReadInt32();
                    var map = new Dictionary<string, string>(perRowCount);
                    for (var j = 0; j < perRowCount; j++)
                    {
                        var key = reader.ReadString();
                        var value = reader.ReadString();
                        // A duplicate key in the stream keeps the last value.
                        map[key] = value;
                    }
                    RowElementStrings.Add(map);
                }
            }
        }

        public override string ToString() => "GS1 Generated Data";
    }

    /// <summary>
    /// (application-identifier, value) pair handed to a GS1 row's recombine callback.
    /// </summary>
    public struct Gs1ResolvedElementString
    {
        /// <summary>
        /// Pairs an AI with its value. The value may be null when a source cell could not be read.
        /// </summary>
        public Gs1ResolvedElementString(string applicationIdentifier, string value)
        {
            ApplicationIdentifier = applicationIdentifier;
            Value = value;
        }

        public string ApplicationIdentifier { get; }
        public string Value { get; }
    }
}
