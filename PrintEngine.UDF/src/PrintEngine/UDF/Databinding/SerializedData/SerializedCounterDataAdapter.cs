/*
 * Turns a set of counters into label text, one value per call. Each value is the counters' current
 * values joined in collection order, padded on the left to a minimum length, then wrapped in the
 * prefix and suffix. Calls that add a value also append it as a row to a one-column table that is
 * kept across calls. AddNextValue records the value and then advances the counters by one step in
 * priority order, while AddValueToScheme and GetCurrentValue leave the counters unchanged.
 * GetDataTable returns that same accumulated table, and ResetCounter discards it and returns every
 * counter to its start value.
 */
using System;
using System.Text;
using PrintEngine.UDF.Databinding.SerializedData;
using System.Linq;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace PrintEngine.UDF.Databinding.SerializedData
{
    [Serializable()]
    public class SerializedCounterDataAdapter : SerializedDataAdapter, ICloneable
	{
        /// <summary>
        /// Accumulates one row per value produced by AddNextValue or AddValueToScheme; its
        /// TableInfo stays null until the first value is added or GetDataTable sets it.
        /// </summary>
        private UdfDataTable _counterTable = new UdfDataTable();

        #region Constructore

        public SerializedCounterDataAdapter()
            : base()
        { }

        #endregion
        #region Public Properties

        /// <summary>
        /// Applies only together with a non-empty PaddingCharacter, and counts the joined counter
        /// values alone, not the prefix or suffix.
        /// </summary>
        public int ? MinimumNumberOfCharacters
        {
            get;
            set;
        }

        /// <summary>
        /// The whole string is inserted on each pass, so a multi-character pad can overshoot:
        /// minimum 4, pad "ab" and value "7" give "ab7", then "abab7".
        /// </summary>
        public string PaddingCharacter
        {
            get;
            set;
        }


        public bool IsResetOnOpen
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the number of labels that this data adapter can produce.
        /// </summary>
        /// <remarks>Returns -1 because this data adapter uses counters that can produce an unlimited number of labels.</remarks>
        public override int NumberOfLabels { get { return -1; } }

        /// <summary>
        /// Gets the Id of the data adapter type.
        /// </summary>
        public override Guid TypeId { get { return DataBindingConstants.SerializedCounterDataAdapterTypeId; } }

        public UdfDataTable CounterTable
        {
            get {
                return _counterTable;
            }
            private set
            {
                _counterTable = value;
            }
        }
        #endregion
        #region Public Methods

        /// <summary>
        /// Without the one-shot "UseCurrentDataTable" flag, only the column metadata is rebuilt
        /// from clones of the first sequence table; with the flag, the flag is removed and the
        /// metadata is left alone. Either way the existing rows are kept, the same instance is
        /// returned and tableInfo is ignored.
        /// </summary>
        public override UdfDataTable GetDataTable(DataSourceTableMetadata tableInfo, UdfDataScheme scheme)
        {
            //  Auto incrimenting Counter values are reset for second print
            // because we return zero.  If this table is empty we get the table info from the
            // serialized table that does havethe generation time value..
            if (!scheme.DynamicProperties.ContainsBooleanPropertyKey("UseCurrentDataTable"))
            {
                var serializedTableInfo = new List<DataSourceColumnMetadata>();
                foreach (var column in SequenceTableMetadata[0].Columns)
                {
                    serializedTableInfo.Add(column.Clone());
                }
                var newTableInfo = new DataSourceTableMetadata(SequenceTableMetadata[0].Name,
                                                               SequenceTableMetadata[0].Schema, (serializedTableInfo));
                _counterTable.TableInfo = newTableInfo;
            }
            else
            {
                scheme.DynamicProperties.RemoveBoolProperty("UseCurrentDataTable");
            }
            return _counterTable;
        }

        /// <summary>
        /// Values are produced on demand, so there is no label count to test.
        /// </summary>
        public override bool TableHasData(DataSourceTableMetadata tableInfo, UdfDataScheme scheme)
        {
            return true;
		}
		/// <summary>
		/// Gets the next value for this counter and incements all of the counters.
		/// </summary>
		public string AddNextValue()
		{
			// On first use after construction or ResetCounter, the counters go back to their start
			// values before the first row is added.
			if (_counterTable.TableInfo == null)
			{
				Counters.ResetCounterValues();
				var serializedTableInfo = new List<DataSourceColumnMetadata>();
				foreach (var column in SequenceTableMetadata[0].Columns)
				{
					serializedTableInfo.Add(column.Clone());
				}
				var newTableInfo = new DataSourceTableMetadata(SequenceTableMetadata[0].Name, SequenceTableMetadata[0].Schema, serializedTableInfo);
				_counterTable.TableInfo = newTableInfo;
			}
			// The value is taken before the counters are stepped, so the string returned is the
			// one the counters held when the call began.
			var strValue = CalculateNextValue();
			var newRow = _counterTable.AddNewRow();
			var item = new RichTextDocument();
			item.Text = strValue.ToString();
			newRow.SetData(0, item);
			// Priority order decides which counter takes the step and where its overflow carries;
			// counters with priority zero are each given the full step on their own.
			var counterArray = Counters.GetCountersByPriority().ToArray();
			CounterHelper.Increment(counterArray, 1);
			return strValue.ToString();
		}

		/// <summary>
		/// Gives the value the next AddNextValue would return, without adding a row or moving any
		/// counter.
		/// </summary>
		public string GetCurrentValue()
		{
			return CalculateNextValue().ToString();
		}

		public void ResetCounter()
		{
			// The new table has null TableInfo, so the next add rebuilds the metadata and all
			// earlier rows are dropped.
			_counterTable = new UdfDataTable();
			Counters.ResetCounterValues();
		}
        public void	UpdateCounters(SerializedCounters counters,UdfDataTable counterTable)
        {
			
            // Both are stored by reference, so later adds and steps change the caller's objects.
            Counters = counters;
            CounterTable = counterTable;
        }
		#endregion

		#region Utility Methods

		protected override void CopyFields(SerializedDataAdapter destination)
		{
			// The counter table is not copied, so a clone starts with no rows.
			base.CopyFields(destination);
			var dest = destination as SerializedCounterDataAdapter;
			if (dest == null) return;
			dest.PaddingCharacter = (string)PaddingCharacter?.Clone();
			dest.IsResetOnOpen = IsResetOnOpen;
            dest.MinimumNumberOfCharacters = this.MinimumNumberOfCharacters;

        }

		private StringBuilder CalculateNextValue()
		{
			// Worked example: counters "A" and "07", minimum 5, pad "0", prefix "X-" give "A07",
			// then "00A07", then "X-00A07".
			var counterArray = Counters.GetCountersByOrder().ToArray();
			var sb = new StringBuilder();
			foreach (var counter in counterArray)
				sb.Append(counter.CurrentValue);
			if (MinimumNumberOfCharacters.HasValue && !string.IsNullOrEmpty(PaddingCharacter))
			{
				while (sb.Length < MinimumNumberOfCharacters)
				{
					sb.Insert(0, PaddingCharacter);
				}
			}
			sb.Insert(0, Prefix);
			sb.Append(Suffix);
			return sb;
		}
        #endregion


        #region Public methods

        /// <summary>
        /// Unlike AddNextValue, this neither steps nor resets the counters, so repeated calls add
        /// rows with the same value.
        /// </summary>
        public string AddValueToScheme()
        {
            if (_counterTable.TableInfo == null)
            {
                var serializedTableInfo = new List<DataSourceColumnMetadata>();
                foreach (var column in SequenceTableMetadata[0].Columns)
                {
                    serializedTableInfo.Add(column.Clone());
                }
                var newTableInfo = new DataSourceTableMetadata(SequenceTableMetadata[0].Name,
                                                               SequenceTableMetadata[0].Schema, (serializedTableInfo));
                _counterTable.TableInfo = newTableInfo;
            }
            var strValue = CalculateNextValue();
            var newRow = _counterTable.AddNewRow();
            newRow.SetData(0, new RichTextDocument { Text = strValue.ToString() });
            return strValue.ToString();
        }        

        #endregion



        #region ICloneable Members

        object ICloneable.Clone()
        {
            return Clone();
        }

        /// <summary>
        /// Creates a clone.
        /// </summary>
        public override SerializedDataAdapter Clone()
        {
            var clone = new SerializedCounterDataAdapter();

            CopyFields(clone);

            return clone;
        }

        #endregion
        #region IUdfSerializable Members

        /// <summary>
        /// Deserializes the specified reader.
        /// </summary>
        /// <param name="reader">The reader.</param>
        /// <param name="context">The context.</param>
        public override void Deserialize(UdfBinaryReader reader, UdfSerializationContext context)
        {
            base.Deserialize(reader, context);

            // The value is cleared first so that, when the flag reads false, an earlier value is
            // not kept.
            MinimumNumberOfCharacters = null;
            bool hasMinChar = reader.ReadBoolean();
            if (hasMinChar) MinimumNumberOfCharacters = reader.ReadInt32();
            PaddingCharacter = reader.ReadString();
            IsResetOnOpen = reader.ReadBoolean();
        }

        /// <summary>
        /// Serializes the specified writer.
        /// </summary>
        /// <param name="writer">The writer.</param>
        /// <param name="context">The context.</param>
        public override void Serialize(UdfBinaryWriter writer, UdfSerializationContext context)
        {
            base.Serialize(writer, context);
            // A presence flag comes first, and the length is written only when set; Deserialize
            // relies on this order after the base data.
            writer.Write(MinimumNumberOfCharacters.HasValue);
            if (MinimumNumberOfCharacters.HasValue) writer.Write(MinimumNumberOfCharacters.Value);
            writer.Write(PaddingCharacter);
            writer.Write(IsResetOnOpen);
        }

        #endregion
    }
}
