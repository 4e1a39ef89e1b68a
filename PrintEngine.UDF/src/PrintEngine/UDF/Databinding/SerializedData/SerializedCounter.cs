using System;
using System.Xml.Serialization;
using PrintEngine.UDF.Enumerations;
namespace PrintEngine.UDF.Databinding.SerializedData
{
    /// <summary>
    /// Represents a counter for serialized data.
    /// </summary>
    [Serializable]
    public class SerializedCounter : ICloneable, IUdfSerializable
	{
		/// <summary>
		/// MaxLabels defaults to 10000, and StepValue defaults to 1.
		/// </summary>
		public SerializedCounter() {
			MaxLabels = 10000;
			StepValue = 1;
		}

        /// <summary>
        /// Gets or sets the number of labels that will be produced for this counter.
        /// </summary>
        public int MaxLabels { get; set; }

        /// <summary>
        /// Gets or sets the starting value for the counter.
        /// </summary>
        public string StartValue
        {
            get { return _startValue; }
            set
            {
                _startValue = value;
                // The cached numeric form depends on the sequence type, so it must be recomputed
                // whenever the value changes.
                _startValueAsNumericValue = CreateNumericValueFromSequenceType(_startValue, _baseSequenceType);
            }
        }

        /// <summary>
        /// Gets or sets the value by which the counter increments. May be negative.
        /// </summary>
        public int? StepValue { get; set; }


        /// <summary>
        /// Gets or sets the ending value for the counter.  May be less than <see cref="StartValue"/>.
        /// </summary>
        public string EndValue
        {
			get { return _endValue; }
            set
            {
                _endValue = value;
				_endValueAsNumericValue = CreateNumericValueFromSequenceType(_endValue, _baseSequenceType);
            }
        }

        /// <summary>
        /// Gets or sets the current value for the counter.
        /// </summary>
        public string CurrentValue { get; set; }

        /// <summary>
        /// Gets or sets the priority of the counter in the sequence.  If zero, the counter is independent.
        /// </summary>
        public int Priority { get; set; }

		/// <summary>
		/// Gets or sets the <see cref="BaseSequenceType"/> of this countertype.
		/// </summary>
		public BaseSequenceType BaseSequenceType
		{
			get { return _baseSequenceType; }
			set
			{
				// Changing the type recomputes both cached numeric values, since the same string
				// can hold a different value in another base.
				if (_baseSequenceType != value)
				{
					_baseSequenceType = value;
					_startValueAsNumericValue = CreateNumericValueFromSequenceType(_startValue, _baseSequenceType);
					_endValueAsNumericValue = CreateNumericValueFromSequenceType(_endValue, _baseSequenceType);
				}
			}
		}
	
		/// <summary>
		/// Gets or sets the value of the base sequence that consists of characters which are allowed in this type of numeric value.
		/// </summary>
		public string CustomBaseSequence { get; set; }


		/// <summary>
		/// Gets the base sequence based on the selected sequence type.
		/// </summary>
		public string BaseSequence
		{
			get { return GetBaseSequenceByType(BaseSequenceType); }
		}


        /// <summary>
        /// Gets whether there are endpoints for this counter.
        /// </summary>
        public bool HasBounds
        {
            // A counter is bounded only with a non-empty EndValue and a positive step. A null or
            // zero step leaves it unbounded.
            get { return !string.IsNullOrEmpty(EndValue) && StepValue > 0; }
        }

        /// <summary>
        /// Gets whether this counter has leading zeroes.
        /// </summary>
        public bool HasZero
        {
            // A base sequence that starts with '0' means leading zeroes are significant and
            // GetMinimumLength pads to them.
            get { if (string.IsNullOrEmpty(BaseSequence)) return false; return BaseSequence[0] == '0'; }
        }

        /// <summary>
        /// Gets whether this counter is independent of the remainders of other digits.
        /// </summary>
        public bool IsIndependent
        {
            // Priority 0 marks an independent counter, as CounterHelper.Increment treats it.
            get { return Priority == 0; }
        }

        /// <summary>
        /// Gets whether the EndValue comes after the StartValue counting by StepValue.
        /// </summary>
        public bool IsIncreasing
        {
            get { return CheckIsIncreasing(); }
        }


        #region ICloneable Members

        object ICloneable.Clone()
        {
            return Clone();
        }

        /// <summary>
        /// Creates a clone.
        /// </summary>
        public virtual SerializedCounter Clone()
        {
            var clone = new SerializedCounter();
            clone.MaxLabels = MaxLabels;
            clone.CustomBaseSequence = CustomBaseSequence;
            // Set before the start and end values, so that they build their numeric values in the
            // final base (a new counter's type is 0, which has no base). CustomBaseSequence must
            // already be set for Custom types.
            clone.BaseSequenceType = BaseSequenceType;
            clone.StartValue = StartValue;
            clone.StepValue = StepValue;
            clone.EndValue = EndValue;
            clone.CurrentValue = CurrentValue;
            clone.Priority = Priority;
            return clone;
        }

        #endregion
        #region IUdfSerializable Members

        public virtual void Deserialize(UdfBinaryReader reader, UdfSerializationContext context)
        {
            MaxLabels = reader.ReadInt32();
            var startValue = reader.ReadString();
            StepValue = reader.ReadInt32();
            var endValue = reader.ReadString();
            CurrentValue = reader.ReadString();
            Priority = reader.ReadInt32();
            // The type is read into a local and assigned after CustomBaseSequence, and the start and
            // end values after both, so that they build their numeric values with the right alphabet.
            // This read order must match Serialize.
            var baseSequenceType=(BaseSequenceType) reader.ReadInt32();
            CustomBaseSequence = reader.ReadString();
            BaseSequenceType = baseSequenceType;
            StartValue = startValue;
            EndValue = endValue;

        }

        public virtual void Serialize(UdfBinaryWriter writer, UdfSerializationContext context)
        {
            writer.Write(MaxLabels);
			writer.Write(StartValue);
			// A null step is written as 0, so it reads back as 0 rather than null.
			writer.Write(StepValue.GetValueOrDefault());
			writer.Write(EndValue);
			writer.Write(CurrentValue);
			writer.Write(Priority);

			writer.Write((int)BaseSequenceType);
            writer.Write(CustomBaseSequence);
        }

        #endregion



        public string GetMinimum()
        {
			if (string.IsNullOrEmpty(EndValue) || BaseSequenceType == BaseSequenceType.Constant)
				return StartValue;
			return IsIncreasing ? StartValue : EndValue;
        }

        public string GetMaximum()
        {
			if (string.IsNullOrEmpty(EndValue))
				return StringMath.Increment(StartValue, StepValue.GetValueOrDefault() * MaxLabels, GetBaseSequence());
			if (BaseSequenceType == BaseSequenceType.Constant)
				return StartValue;
			return IsIncreasing ? EndValue : StartValue;
        }


		/// <summary>
		/// Gets the sequence of allowed characters.
		/// </summary>
		public string GetBaseSequence()
		{
			switch (BaseSequenceType)
			{
				case BaseSequenceType.Constant:
					// A Constant counter's alphabet is derived from its own start value.
					return StartValue != null ? StringMath.TrimToBaseSequence(StartValue) : null;
				case BaseSequenceType.Custom:
					return CustomBaseSequence;
				default:
					return BaseSequence;
			}
		}


        public int GetMinimumLength()
        {
            // Padding applies only when the alphabet begins with '0'. Otherwise length 0 means no
            // padding.
            if (!HasZero) return 0;
            int length = 0;
            // Assumes StartValue is non-empty here, since indexing [0] on an empty string throws.
            if (StartValue[0] == '0') length = StartValue.Length;
            // EndValue is checked only when bounded, and HasBounds ensures it is not empty.
            if (HasBounds && EndValue[0] == '0') length = Math.Max(length, EndValue.Length);
            return length;
        }

        /// <summary>
        /// Gets the step value multiplied by -1 if the counter is decreasing.
        /// </summary>
        public int GetSignedStep()
        {
			// A constant counter never moves, so its step is 0.
			if (BaseSequenceType == BaseSequenceType.Constant)
				return 0;
			return IsIncreasing ? StepValue.GetValueOrDefault() : -StepValue.GetValueOrDefault();
        }


        #region Private methods

        private bool CheckIsIncreasing()
        {
            if (string.IsNullOrEmpty(EndValue) || BaseSequenceType == BaseSequenceType.Constant)
				return true;
			// Compares the cached numeric forms, so those must be current for the active sequence
			// type.
			return NumericValue.Compare(_startValueAsNumericValue, _endValueAsNumericValue) <= 0;
        }


		private NumericValue CreateNumericValueFromSequenceType(string value, BaseSequenceType baseSequenceType)
		{
			// Checks the property, not the parameter. During a type change both equal the new
			// type, because the field is set before this runs.
			if (BaseSequenceType == BaseSequenceType.Constant || string.IsNullOrEmpty(value))
			{
				return null;
			}
			if (baseSequenceType == BaseSequenceType.Custom)
			{
				return new NumericValue(value, CustomBaseSequence);
			}
			if (baseSequenceType != BaseSequenceType.Constant)
			{
				return new NumericValue(value, BaseSequence);
			}
			return null;
		}


		public static string GetBaseSequenceByType(BaseSequenceType baseSequenceType)
		{
			switch (baseSequenceType)
			{
				case BaseSequenceType.Numeric:
					return "0123456789";
				case BaseSequenceType.Alphabetic:
					return "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
				case BaseSequenceType.AlphaNumeric:
					return "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ";
				case BaseSequenceType.Hex:
					return "0123456789ABCDEF";
				case BaseSequenceType.Octal:
					return "01234567";
				case BaseSequenceType.Binary:
					return "01";
				case BaseSequenceType.Custom:
					// Custom and Constant have no fixed alphabet. GetBaseSequence supplies
					// CustomBaseSequence or one derived from StartValue instead.
					return string.Empty;
				case BaseSequenceType.Constant:
					return string.Empty;
			}
			throw new ArgumentException("Unknown BaseSequenceType enum value.", "baseSequenceType");
		}
		#endregion


		#region Fields

		private string _startValue;
		/// <summary>
		/// EndValue starts empty, not null, so a new counter has no bounds.
		/// </summary>
		private string _endValue = string.Empty;
		/// <summary>
		/// The cached numeric values are rebuilt from the strings, so they are left out of
		/// serialization.
		/// </summary>
		[NonSerialized]
		private NumericValue _startValueAsNumericValue;
		[NonSerialized]
		private NumericValue _endValueAsNumericValue;
		private BaseSequenceType _baseSequenceType;

		#endregion
    }
}
