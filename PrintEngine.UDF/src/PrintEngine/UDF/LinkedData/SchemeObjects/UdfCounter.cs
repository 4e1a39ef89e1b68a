/*
 * Describes one counter: start, step and end values, a priority, and the digit set it counts in,
 * chosen by BaseSequenceType. BaseSequence is worked out from the type each time it is read, and
 * HasZero and HasBounds are computed from the current values rather than stored. Serialize and
 * Deserialize handle the fields in the same order and encode the optional step as a flag, followed
 * by the value only when one is present.
 */
using System;
using PrintEngine.UDF.Enumerations;

namespace PrintEngine.UDF.LinkedData.SchemeObjects
{
    [Serializable]
    [Obsolete( "Class obsolete - do not use. Class is saved for the deserialization of older design files." )]
    public class UdfCounter : ICloneable
    {
        public string StartValue { get; set; }

        public int? StepValue { get; set; }

        public string EndValue { get; set; }

        public int Priority { get; set; }

        public string BaseSequence
        {
            get => GetBaseSequenceByType( BaseSequenceType );
            set => value = GetBaseSequenceByType( BaseSequenceType );
        }

        public BaseSequenceType BaseSequenceType { get; set; }

        public string CustomBaseSequence { get; set; }

        /// <summary>
        /// True only with a non-empty end value and a step above zero. For example, a null step
        /// reads as 0 and gives false, and a step of -1 also gives false.
        /// </summary>
        public bool HasBounds =>
            string.IsNullOrEmpty( EndValue ) == false && ( StepValue.GetValueOrDefault() > 0 && StepValue.HasValue );

        public bool HasZero
        {
            get
            {
                // The Custom and Constant types give an empty sequence, so they report false here.
                if (string.IsNullOrEmpty( BaseSequence ))
                    return false;
                // True when the sequence's first digit is '0'. Numeric, AlphaNumeric, Hex, Octal
                // and Binary give true; Alphabetic starts with 'A' and gives false.
                return BaseSequence[ 0 ] == '0';
            }
        }

        public UdfCounter()
        {
            BaseSequenceType = BaseSequenceType.Numeric;
            StepValue = 1;
        }

        /// <summary>
        /// Maps each type to its ordered digits, so the length of a sequence equals its base; Hex,
        /// for example, gives 16 characters. An undefined enum value throws ArgumentException.
        /// </summary>
        public static string GetBaseSequenceByType( BaseSequenceType baseSequenceType )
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
                case BaseSequenceType.Constant:
                    return string.Empty;

                default:
                    throw new ArgumentException( "Unknown BaseSequenceType enum value.", "baseSequenceType" );
            }
        }

        #region ICloneable Members

        object ICloneable.Clone()
        {
            return Clone();
        }

        /// <summary>
        /// BaseSequence is not copied because it is worked out from the BaseSequenceType that is
        /// copied.
        /// </summary>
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

        #endregion ICloneable Members

        internal void Serialize( UdfBinaryWriter writer, UdfSerializationContext fileContext )
        {
            // The type is written as a 4-byte int, unlike the enums the scheme objects store as
            // one byte.
            writer.Write( (int) BaseSequenceType );
            writer.Write( StartValue );
            writer.Write( StepValue.HasValue );

            if (StepValue.HasValue)
            {
                writer.Write( StepValue.Value );
            }

            writer.Write( EndValue );
            writer.Write( Priority );
            writer.Write( CustomBaseSequence );
        }

        internal void Deserialize( UdfBinaryReader reader, UdfSerializationContext fileContext )
        {
            BaseSequenceType = (BaseSequenceType) reader.ReadInt32();
            StartValue = reader.ReadString();

            var hasStepValue = reader.ReadBoolean();
            // A false flag means no step bytes follow, and the step is restored as null.
            StepValue = hasStepValue == false ? (int?) null : reader.ReadInt32();

            EndValue = reader.ReadString();
            Priority = reader.ReadInt32();
            CustomBaseSequence = reader.ReadString();
        }
    }
}
