using PrintEngine.UDF.Enumerations;
using System;
using System.Linq;

namespace PrintEngine.UDF.Version1.LinkedData.SchemeObjects {
    /// <summary>
    /// Represents a Counter with its options
    /// </summary>
    [Serializable]
    public class UdfCounter : ICloneable
    {
        /// <summary>
        /// Gets or sets Start Value of Counter.
        /// </summary>
        /// <value>Starting value for counter.</value>
        public string StartValue { get; set; }

        /// <summary>
        /// Gets or sets Step Value of Counter.
        /// </summary>
        /// <value>Step Value for counter.</value>
        public int? StepValue { get; set; }

        /// <summary>
        /// Gets or sets End Value of Counter.
        /// </summary>
        /// <value>End Value for Counter.</value>
        public string EndValue { get; set; }

        /// <summary>
        /// Gets or sets a value indicating priority of Counter.
        /// </summary>
        /// <value>
        /// Counter priority. The lower priority value - the higher counter priority.
        /// </value>
        public int Priority { get; set; }

        /// <summary>
        /// Gets or sets a char sequence to base digits on.
        /// </summary>
        /// <exception cref="ArgumentException">Unknown base sequence type.</exception>
        public string BaseSequence
        {
            get
            {
                // The sequence is always derived from BaseSequenceType; CustomBaseSequence is not
                // consulted here.
                return GetBaseSequenceByType(BaseSequenceType);
            }

            set
            {
                // The assigned value is discarded, so setting this property leaves the stored
                // state unchanged.
                value = GetBaseSequenceByType(BaseSequenceType);
            }
        }

        /// <summary>
        /// Gets or sets Base Sequence Type: user or predefined.
        /// </summary>
        /// <value>BaseSequenceType Value.</value>
        public BaseSequenceType BaseSequenceType { get; set; }

        /// <summary>
        /// Gets or sets a value indicating Custom Base Sequence Value.
        /// </summary>
        /// <value>Base Sequence String.</value>
        public string CustomBaseSequence { get; set; }

        /// <summary>
        /// Gets a value indicating whether object has bounds.
        /// </summary>
        public bool HasBounds
        {
            get
            {
                // Bounded only with a non-empty end value and a positive step; a null step
                // compares false, so it is unbounded.
                return !string.IsNullOrEmpty(this.EndValue) && this.StepValue > 0;
            }
        }

        /// <summary>
        /// Gets a value indicating whether object has zero.
        /// </summary>
        public bool HasZero
        {
            get
            {
                // Custom and None types give an empty sequence, so they never report a zero digit.
                if (string.IsNullOrEmpty(BaseSequence))
                    return false;
                else
                    return BaseSequence[0] == '0';
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UdfCounter"/> class.
        /// </summary>
        public UdfCounter()
        {
            BaseSequenceType = BaseSequenceType.Numbers;
            // A step of 1 by default; the step is nullable so a stored counter can have no step.
            StepValue = 1;
        }

        /// <summary>
        /// Gets string representation of Base Sequence from enum value.
        /// </summary>
        /// <param name="baseSequenceType">Enum value.</param>
        /// <returns>String representaion of Base Sequence.</returns>
        /// <exception cref="ArgumentException">Throws exception.</exception>
        public static string GetBaseSequenceByType(BaseSequenceType baseSequenceType)
        {
            switch (baseSequenceType)
            {
                case BaseSequenceType.Numbers:
                    // Each string's length is the base of the counter, for example 10 here, 36 for
                    // Alphanumeric and 2 for Binary.
                    return @"0123456789";

                case BaseSequenceType.Letters:
                    return @"ABCDEFGHIJKLMNOPQRSTUVWXYZ";

                case BaseSequenceType.Alphanumeric:
                    return @"0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ";

                case BaseSequenceType.Hexa:
                    return @"0123456789ABCDEF";

                case BaseSequenceType.Octal:
                    return @"01234567";

                case BaseSequenceType.Binary:
                    return @"01";

                case BaseSequenceType.Custom:
                    // Custom returns empty here; the user characters are kept in
                    // CustomBaseSequence.
                    return string.Empty;
                case BaseSequenceType.None:
                    return string.Empty;
                default:
                    // Reached by an enum value cast from stored data with no matching case.
                    throw new ArgumentException(@"Unknown BaseSequenceType enum value.", @"baseSequenceType");
            }
        }

        #region ICloneable Members

        object ICloneable.Clone()
        {
            return Clone();
        }

        /// <summary>
        /// Makes a copy of the complex data object.
        /// </summary>
        /// <returns>A copy of the complex data object.</returns>
        public virtual UdfCounter Clone()
        {
            var clone = new UdfCounter();
            clone.StartValue = StartValue;
            clone.StepValue = StepValue;
            clone.EndValue = EndValue;
            clone.Priority = Priority;
            clone.BaseSequenceType = BaseSequenceType;
            clone.CustomBaseSequence = CustomBaseSequence;

            return clone;
        }
        #endregion

        #region Serialization/Deserialization

        internal void Serialize(UdfBinaryWriter writer, UdfStoreSerializationContext fileContext)
        {
            // Stored as a four-byte int, unlike the one-byte enums in the scheme objects.
            writer.Write((int)BaseSequenceType);
            writer.Write(StartValue);
            // A presence flag is written before the optional step, so a null step writes no value.
            writer.Write(StepValue.HasValue);

            if (StepValue.HasValue)
            {
                writer.Write(StepValue.Value);
            }

            writer.Write(EndValue);
            writer.Write(Priority);
            // The field order must match Deserialize.
            writer.Write(CustomBaseSequence);
        }

        internal void Deserialize(UdfBinaryReader reader, UdfSerializationContext fileContext)
        {
            BaseSequenceType = (BaseSequenceType)reader.ReadInt32();
            StartValue = reader.ReadString();

            var hasValue = reader.ReadBoolean();
            // A false flag restores a null step, which makes HasBounds false.
            StepValue = hasValue ? reader.ReadInt32() : (int?)null;

            EndValue = reader.ReadString();
            Priority = reader.ReadInt32();
            CustomBaseSequence = reader.ReadString();
        }

        #endregion
    }
}
