using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime;
using PrintEngine.UDF.Databinding.SerializedData;

namespace PrintEngine.UDF.Databinding.SerializedData
{
    [Serializable()]
    public class SerializedDataAdapter : IUdfDataAdapter, ICloneable, IUdfSerializable
    {
        private readonly List<DataSourceTableMetadata> _tables;

        #region Constructor

        public SerializedDataAdapter()
        {
            TypeId = DataBindingConstants.SerializedDataAdapterTypeId;
            var column = new DataSourceColumnMetadata();
            // The default schema is one string column "C1" in table "T1". Subclasses use only
            // _tables[0].
            column.Name = "C1";
            column.DataType = typeof(string).ToString();
            var columns = new List<DataSourceColumnMetadata>();
            columns.Add(column);
            var table = new DataSourceTableMetadata("T1", string.Empty, columns);
            _tables = new List<DataSourceTableMetadata>();
            _tables.Add(table);
            Counters = new SerializedCounters();
            Prefix = string.Empty;
            Suffix = string.Empty;
        }
        #endregion
        #region Static Fields

        public static readonly int MaxLabelNumber = 9999;
        #endregion
        #region Public Properties

        public virtual Guid TypeId
        {
            get;
            private set;
        }

        public SerializedCounters Counters
        {
            get;
            protected set;
        }

        public virtual int NumberOfLabels { get;set; }

        public string Prefix
        {
            get;
            set;
        }

        public string Suffix
        {
            get;
            set;
        }
        #endregion
        #region Protected Properties

        protected List<DataSourceTableMetadata> SequenceTableMetadata
        {
            get
            {
                return _tables;
            }
        }
        #endregion
        #region ITableContainer Members

        public virtual IEnumerable<DataSourceTableMetadata> GetTablesInformation(UdfDataScheme scheme)
        {
            return _tables;
        }

        public virtual UdfDataTable GetDataTable(DataSourceTableMetadata tableInfo, UdfDataScheme scheme)
        {
            var dt = new UdfDataTable();
            var serializedTableInfo = new List<DataSourceColumnMetadata>();
            foreach (var column in _tables[0].Columns)
            {
                serializedTableInfo.Add(column.Clone());
            }
            var newTableInfo = new DataSourceTableMetadata(_tables[0].Name, _tables[0].Schema, serializedTableInfo);
            dt.TableInfo = newTableInfo;
			// A zero-based running label position within the batch. It starts one below
			// StartLabelNumber and is increased before it is checked.
			int curLabelNumInBatch = scheme.DataPlacement.StartLabelNumber - 1;

			//  cache the counters that will be used when calculating the next sequence value.
			var counterArray = Counters.GetCountersByOrder().ToArray();
			// Both arrays hold the same counter objects. One orders the text, the other orders the
			// carry when incrementing.
			var countersByPriority = Counters.GetCountersByPriority().ToArray();
			// Each generated table starts from the counters' start values, whatever state they
			// held before.
			Counters.ResetCounterValues();

			//  this will keep track of counters that will need to be reset when
			//  the sequence repeats.  
			//  Normally after every LabelStep labels are produced, the the first
			//  counter is incremented.  This may cause a counter to set on its
			//  end value.  If SequenceRepeats is more than zero, this counter 
			//  will be ignored (which may cause it to wrap).  When the sequence 
			//  repeats, however, all of these counters should just be reset to 
			//  their starting values together, including the counters that caused
			//  this to reset.
			var countersToResetOnRepeat = new List<SerializedCounter>();

			//  if the data adapter is trying to select specific records, make a list.
			//  be sure to not cause an exception when writing records per inch labels
			//  if not all of the records specified by Records Per Inch exist.
			HashSet<int> selected = null;
			// Records are selected by zero-based label index. Past the highest selected index, the
			// loop stops early.
			int? max = null;
			if (scheme.SelectedRecords != null)
			{
				if (scheme.SelectedRecords.Count > 0)
				{
					selected = new HashSet<int>();
					foreach (var record in scheme.SelectedRecords)
					{
						selected.Add(record);
					}
					max = selected.Max();
				}
			}

            for (var i = 0; i < NumberOfLabels; i++)
            {
				//  determine whether this label should be added or not (when selecting
				//  specific records).
				bool add = (selected == null) || selected.Contains(i);

				//  running count of how far we are into each "printing run".
				curLabelNumInBatch += scheme.DataPlacement.LabelStep * scheme.DataPlacement.NumberOfCopies;

				//  Originally these two numbers were the same, but with SerializedCounterDataAdapter
				//  it may no longer be so.  Some day we may want to remove NumberOfLabels altogehther,
				//  and just use PageSize to decide where to stop; this would mean that the same
				//  label adapter could be used for any number of inserts when using data placement.
				if (curLabelNumInBatch > MaxLabelNumber)
				{
					// Shrinks NumberOfLabels to the count actually produced, which changes
					// TableHasData and later calls.
					NumberOfLabels = i;
					break;
				}

				if (max != null && i > max.GetValueOrDefault())
					break;

                if (add)
				{
					var sb = new System.Text.StringBuilder();
					sb.Append(Prefix);
					foreach (var counter in counterArray)
						sb.Append(counter.CurrentValue);
					sb.Append(Suffix);

					var row = dt.AddNewRow();
					var item = new RichTextDocument();
					item.Text = sb.ToString();
					row.SetData(0, item);
				}
				// Counters advance even for labels that are skipped, so selected records keep
				// their sequence values.
				CounterHelper.Increment(countersByPriority, 1);  //  increast the first digit of the last counter
				if (scheme.DataPlacement.SequenceRepeats > 1)
				{
					// Counters sitting on their end value are remembered, then reset together on
					// the first step where none is at its end.
					var lastCounters = counterArray.Where(item => item.EndValue == item.CurrentValue).ToArray();
					if (lastCounters.Any())
					{
						//  save the last counter for resetting when this sequence repeats.
						countersToResetOnRepeat.AddRange(lastCounters);
					}
					else
					{
						if (countersToResetOnRepeat.Any())
						{
							foreach (var counter in countersToResetOnRepeat)
							{
								counter.CurrentValue = counter.StartValue;
							}
							countersToResetOnRepeat.Clear();
						}
					}
				}
				else if (countersToResetOnRepeat.Any())
				{
					foreach (var counter in countersToResetOnRepeat)
					{
						counter.CurrentValue = counter.StartValue;
					}
					countersToResetOnRepeat.Clear();
				}
			}
            return dt;
        }

        public virtual bool TableHasData(DataSourceTableMetadata tableInfo, UdfDataScheme scheme)
        {
            return NumberOfLabels > 0;
        }
        #endregion
        #region Cloneable Methods

        object ICloneable.Clone()
        {
            return Clone();
        }

        public virtual SerializedDataAdapter Clone()
        {
            var clone = new SerializedDataAdapter();

            CopyFields(clone);

            return clone;
        }

        protected virtual void CopyFields(SerializedDataAdapter destination)
        {
            destination.NumberOfLabels = NumberOfLabels;
            // Prefix and Suffix must be non-null here, or Clone throws. The constructor sets them
            // to empty.
            destination.Prefix = (string)Prefix.Clone();
            destination.Suffix = (string)Suffix.Clone();
            destination.Counters = Counters.Clone();
        }
        #endregion
        #region IUdfSerializable Members

        public virtual void Deserialize(UdfBinaryReader reader, UdfSerializationContext context)
        {
            NumberOfLabels = reader.ReadInt32();
            Prefix = reader.ReadString();
            Suffix = reader.ReadString();
            Counters.Deserialize(reader, context);
        }

        public virtual void Serialize(UdfBinaryWriter writer, UdfSerializationContext context)
        {
            writer.Write(NumberOfLabels);
            writer.Write(Prefix);
            writer.Write(Suffix);
            Counters.Serialize(writer, context);
        }
        #endregion
    }
}
