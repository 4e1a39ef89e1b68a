/*
 * Holds the settings of a counter data source and does no counting itself. The settings are the
 * start value, the step, how often it advances, the count and reset modes, optional monitor items,
 * and the character set and bounds its values use. Every property accessor takes the inherited
 * m_lockObj, and each setter raises its change notification while still holding that lock, so
 * handlers run under it. Setting BaseTypeValue also rewrites BaseSequence for each listed base
 * type except Custom. The Clone overloads and Serialize/Deserialize work on the fields directly
 * and raise no notifications. Deserialize must read the fields in exactly the order Serialize
 * writes them.
 */
using System;
using System.Collections.Generic;

namespace PrintEngine.UDF.Version1 {
	[Serializable ()]
	public class CounterDataItem : DataItem, ICounterDataItem {
        #region Counter particulars
		/// <summary>
		/// Typed as object and holding a boxed int 1 by default. The clone methods copy it through
		/// ICloneable when the stored value supports that; otherwise the clone shares the same
		/// reference.
		/// </summary>
		private object m_StartData = 1;
		private int m_StepValue = 1;
		private int m_ProcessFrequency = 1;
		/// <summary>
		/// Starts at 0. Both clone methods copy it and it is streamed with the other counter
		/// fields, so a clone or a reloaded item carries the same count.
		/// </summary>
		private int m_QtySinceLastProcess = 0;
		private CountMode m_CountModeValue = CountMode.UniqueLabel;
		private ResetMode m_ResetModeValue = ResetMode.EndVal;
		/// <summary>
		/// The monitor sources are references to other data items. Clones share the same referenced
		/// objects, and serialization writes them through ReferenceSerializer rather than inline.
		/// </summary>
		private IDataItem m_CountMonitorSource = null;
		private IDataItem m_ResetMonitorSource = null;
		private BaseType m_BaseTypeValue = BaseType.Numeric;
		/// <summary>
		/// This default matches BaseType.Numeric, the default of m_BaseTypeValue, so the two agree
		/// before any setter runs.
		/// </summary>
		private string m_BaseSequence = "0123456789";
		/// <summary>
		/// Both bounds are kept as strings and start empty. The clone methods copy them only when
		/// non-null, so a null bound leaves the clone with this empty default.
		/// </summary>
		private string m_MinimumValue = string.Empty;
		private string m_MaximumValue = string.Empty;

        public object StartData
		{
			get
			{
                lock (m_lockObj) {
                    return m_StartData;
                }
			}
			set
			{
                lock (m_lockObj) {
                    m_StartData = value;
                    NotifyPropertyChanged("StartData");
                }
			}
		}

        public int StepValue
		{
			get
			{
                lock (m_lockObj) {
                    return m_StepValue;
                }
			}
			set
			{
                lock (m_lockObj) {
                    m_StepValue = value;
                    NotifyPropertyChanged("StepValue");
                }
			}
		}

        public int ProcessFrequency
		{
			get
			{
                lock (m_lockObj) {
                    return m_ProcessFrequency;
                }
			}
			set
			{
                lock (m_lockObj) {
                    m_ProcessFrequency = value;
                    NotifyPropertyChanged("ProcessFrequency");
                }
			}
		}

        public int QtySinceLastProcess
		{
			get
			{
                lock (m_lockObj) {
                    return m_QtySinceLastProcess;
                }
			}
			set
			{
                lock (m_lockObj) {
                    m_QtySinceLastProcess = value;
                    NotifyPropertyChanged("QtySinceLastProcess");
                }
			}
		}

        public CountMode CountModeValue
        {
            get
            {
                lock (m_lockObj) {
                    return m_CountModeValue;
                }
            }
            set
            {
                lock (m_lockObj) {
                    m_CountModeValue = value;
                    NotifyPropertyChanged("CountModeValue");
                }
            }
        }
        public ResetMode ResetModeValue
        {
            get
            {
                lock (m_lockObj) {
                    return m_ResetModeValue;
                }
            }
            set
            {
                lock (m_lockObj) {
                    m_ResetModeValue = value;
                    NotifyPropertyChanged("ResetModeValue");
                }
            }
        }
        public IDataItem CountMonitorSource
        {
            get
            {
                lock (m_lockObj) {
                    return m_CountMonitorSource;
                }
            }
            set
            {
                lock (m_lockObj) {
                    m_CountMonitorSource = value;
                    NotifyPropertyChanged("CountMonitorSource");
                }
            }
        }
        public IDataItem ResetMonitorSource
        {
            get
            {
                lock (m_lockObj) {
                    return m_ResetMonitorSource;
                }
            }
            set
            {
                lock (m_lockObj) {
                    m_ResetMonitorSource = value;
                    NotifyPropertyChanged("ResetMonitorSource");
                }
            }
		}
		public BaseType BaseTypeValue
		{
			get
			{
				lock (m_lockObj) {
					return m_BaseTypeValue;
				}
			}
			// The BaseTypeValue notification is raised before BaseSequence is updated, so a
			// handler running during that call still sees the old sequence.
			// SetBaseSequenceFromType then raises its own BaseSequence notification, and the
			// nested lock on the same thread is re-entrant.
			set
			{
				lock (m_lockObj) {
					m_BaseTypeValue = value;
                    NotifyPropertyChanged("BaseTypeValue");
                    SetBaseSequenceFromType();
				}
			}
		}
		public string BaseSequence
		{
			get
			{
				lock (m_lockObj) {
					return m_BaseSequence;
				}
			}
			set
			{
				lock (m_lockObj) {
					m_BaseSequence = value;
					NotifyPropertyChanged("BaseSequence");
				}
			}
		}
		public string MinimumValue
		{
			get
			{
				lock (m_lockObj) {
					return m_MinimumValue;
				}
			}
			set
			{
				lock (m_lockObj) {
					m_MinimumValue = value;
					NotifyPropertyChanged("MinimumValue");
				}
			}
		}
		public string MaximumValue
		{
			get
			{
				lock (m_lockObj) {
					return m_MaximumValue;
				}
			}
			set
			{
				lock (m_lockObj) {
					m_MaximumValue = value;
					NotifyPropertyChanged("MaximumValue");
				}
			}
		}
        #endregion
        /// <summary>
        /// Only the type id is set here; all counter settings come from the field initializers.
        /// </summary>
        public CounterDataItem ()
        {
            Initialize();
        }
        private void Initialize ()
        {
            m_typeId = DataSourceTypeId.Counter;
        }

        /// <summary>
        /// Assigns through the BaseSequence property, so each built-in base type raises a
        /// BaseSequence notification; for example, Hex yields a 16-character sequence. Custom, and
        /// any value not listed, leave the current sequence untouched, which keeps a user-supplied
        /// sequence when switching to Custom.
        /// </summary>
        private void SetBaseSequenceFromType()
        {
            switch (BaseTypeValue) {
                case BaseType.Numeric:
                    BaseSequence = "0123456789";
                    break;
                case BaseType.Alphabetic:
                    BaseSequence = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
                    break;
                case BaseType.AlphaNumeric:
                    BaseSequence = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ";
                    break;
                case BaseType.Hex:
                    BaseSequence = "0123456789ABCDEF";
                    break;
                case BaseType.Octal:
                    BaseSequence = "01234567";
                    break;
                case BaseType.Binary:
                    BaseSequence = "01";
                    break;
                case BaseType.Custom:
                    // Do Not Alter the BaseSequence!  leave it unchanged.
                    break;
            }

        }

        /// <summary>
        /// Returns true when no character occurs twice in BaseSequence. It compares every pair of
        /// distinct positions and stops at the first match, and an empty sequence counts as valid.
        /// For "0120", positions 0 and 3 both hold '0', so the method returns false.
        /// </summary>
        public bool IsBaseValid ()
        {
            bool hasError = false;
            for (int i = 0, len = BaseSequence.Length; i < len && !hasError; i++)
            {
                for (int j = 0; j < len && !hasError; j++)
                {
                    if (j!= i && BaseSequence[i] == BaseSequence[j])
                        hasError = true;
                }
            }
            return !hasError;
        }
        /// <summary>
        /// The new item is registered in oldNewMapping before CopyFields runs, so the mapping
        /// already holds this item's copy while CopyFields works with it. The counter fields are
        /// then written straight into the copy's fields.
        /// </summary>
        public override IDataEntity Clone(Dictionary<IDataEntity, IDataEntity> oldNewMapping)
        {
            lock (m_lockObj) {
                CounterDataItem counterDataItem = new CounterDataItem();
                oldNewMapping [this] = counterDataItem;
                CopyFields (counterDataItem, oldNewMapping);
                ICloneable iClone = m_StartData as ICloneable;
                if (iClone != null)
                    counterDataItem.m_StartData = iClone.Clone();
                else
                    counterDataItem.m_StartData = m_StartData;
                counterDataItem.m_StepValue = m_StepValue;
                counterDataItem.m_ProcessFrequency = m_ProcessFrequency;
                counterDataItem.m_QtySinceLastProcess = m_QtySinceLastProcess;
                counterDataItem.m_CountModeValue = m_CountModeValue;
                counterDataItem.m_ResetModeValue = m_ResetModeValue;
                counterDataItem.m_CountMonitorSource = m_CountMonitorSource;
                counterDataItem.m_ResetMonitorSource = m_ResetMonitorSource;
                // The base type is copied into the field, so SetBaseSequenceFromType does not run
                // and the clone keeps this item's BaseSequence even when the type is not Custom.
                counterDataItem.m_BaseTypeValue = m_BaseTypeValue;
                // A null source string is skipped, leaving the clone with its initializer value:
                // "0123456789" for the sequence and empty for the bounds.
                if (m_BaseSequence != null)
                    counterDataItem.m_BaseSequence = (String) m_BaseSequence.Clone();
                if (m_MinimumValue != null)
                    counterDataItem.m_MinimumValue = (String) m_MinimumValue.Clone();
                if (m_MaximumValue != null)
                    counterDataItem.m_MaximumValue = (String) m_MaximumValue.Clone();

                return counterDataItem;
            }
        }

        /// <summary>
        /// Deeply clones the item.
        /// </summary>
        /// <returns>Cloned instance of the item</returns>
        public override object Clone() {
            // Produces the same copy as the mapping overload, but records no mapping and uses the
            // one-argument CopyFields.
            lock (m_lockObj) {
                CounterDataItem counterDataItem = new CounterDataItem();
                CopyFields (counterDataItem);
                ICloneable iClone = m_StartData as ICloneable;
                if (iClone != null)
                    counterDataItem.m_StartData = iClone.Clone();
                else
                    counterDataItem.m_StartData = m_StartData;
                counterDataItem.m_StepValue = m_StepValue;
                counterDataItem.m_ProcessFrequency = m_ProcessFrequency;
                counterDataItem.m_QtySinceLastProcess = m_QtySinceLastProcess;
                counterDataItem.m_CountModeValue = m_CountModeValue;
                counterDataItem.m_ResetModeValue = m_ResetModeValue;
                counterDataItem.m_CountMonitorSource = m_CountMonitorSource;
                counterDataItem.m_ResetMonitorSource = m_ResetMonitorSource;
                counterDataItem.m_BaseTypeValue = m_BaseTypeValue;
                if (m_BaseSequence != null)
                    counterDataItem.m_BaseSequence = (String) m_BaseSequence.Clone();
                if (m_MinimumValue != null)
                    counterDataItem.m_MinimumValue = (String) m_MinimumValue.Clone();
                if (m_MaximumValue != null)
                    counterDataItem.m_MaximumValue = (String) m_MaximumValue.Clone();

                return counterDataItem;
            }
        }

        #region  IUdfSerializable implementation

        /// <summary>
        /// Deserialize the item.
        /// </summary>
        /// <param name="reader">Serialization store reader.</param>
        /// <param name="context">Context information regarding the serialization process.</param>
        public override void Deserialize(UdfBinaryReader reader, UdfSerializationContext context) {
            // Assigns fields directly, so no notifications fire and BaseSequence comes from the
            // stream rather than being rebuilt from the base type read after it. The read order
            // must match Serialize exactly.
            base.Deserialize(reader, context);
            m_StartData = reader.ReadObject();
            m_StepValue = reader.ReadInt32();
            m_ProcessFrequency = reader.ReadInt32();
            m_QtySinceLastProcess = reader.ReadInt32();
            m_CountModeValue = (CountMode)reader.ReadInt32();
            m_ResetModeValue = (ResetMode)reader.ReadInt32();
            
            m_BaseSequence = reader.ReadString();
            m_MinimumValue = reader.ReadString();
            m_MaximumValue = reader.ReadString();
            m_BaseTypeValue = (BaseType)reader.ReadInt32();

            // The two monitor references come last, each filled by ref through its own
            // ReferenceSerializer.
            ReferenceSerializer<IDataItem> countSourceSerializer = new ReferenceSerializer<IDataItem>();
            countSourceSerializer.Deserialize(reader, context, ref m_CountMonitorSource);
            ReferenceSerializer<IDataItem> resetSourceSerializer = new ReferenceSerializer<IDataItem>();
            resetSourceSerializer.Deserialize(reader, context, ref m_ResetMonitorSource);
            
        }

        /// <summary>
        /// Serialize the item
        /// </summary>
        /// <param name="writer">Serialization store writer.</param>
        /// <param name="context">Context information regarding the serialization process.</param>
        public override void Serialize(UdfBinaryWriter writer, UdfSerializationContext context) {
            // After the base data, this writes the start value as an object, then step, frequency
            // and count since last process. Next come the two modes and the base type as Int32,
            // with the base sequence, minimum and maximum strings written between the modes and
            // the base type. The count and reset monitor references follow. Any change to this
            // order or these types must be mirrored in Deserialize.
            base.Serialize(writer, context);
            writer.WriteObject(m_StartData);
            writer.Write(m_StepValue);
            writer.Write(m_ProcessFrequency);
            writer.Write(m_QtySinceLastProcess);
            writer.Write((int)m_CountModeValue);
            writer.Write((int)m_ResetModeValue);
            writer.Write(m_BaseSequence);
            writer.Write(m_MinimumValue);
            writer.Write(m_MaximumValue);
            writer.Write((int)m_BaseTypeValue);
            ReferenceSerializer<IDataItem> countSourceSerializer = new ReferenceSerializer<IDataItem>();
            countSourceSerializer.Serialize(writer, context, m_CountMonitorSource);
            ReferenceSerializer<IDataItem> resetSourceSerializer = new ReferenceSerializer<IDataItem>();
            resetSourceSerializer.Serialize(writer, context, m_ResetMonitorSource);
        }
        #endregion
    }
}
