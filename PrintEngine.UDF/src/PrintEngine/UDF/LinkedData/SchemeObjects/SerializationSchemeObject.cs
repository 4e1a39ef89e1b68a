/*
 * Adds a serialization mode, a barcode type, a label count, prefix and suffix text, a list of
 * counters and an optional DataInfo110Block to the base scheme object. It copies and stores them
 * after the base fields. The binary layout is: base fields, mode and barcode type as one byte
 * each, label count, prefix, suffix, the counter count followed by that many counter records, and
 * then a flag telling whether a DataInfo110Block body follows. Deserialize reads the same
 * sequence, so a change to either method must be mirrored in the other.
 */
using System;
using PrintEngine.UDF.Enumerations;

namespace PrintEngine.UDF.LinkedData.SchemeObjects
{
    [Serializable]
    [Obsolete( "Class obsolete - do not use. Class is saved for the deserialization of older design files." )]
    public class SerializationSchemeObject : SchemeObjectBase
    {
        #region Public Properties

        public SerializationType SerializationMode { get; set; }

        /// <summary>
        ///     Gets or sets the type of the barcode.
        /// </summary>
        /// <value>The type of the barcode.</value>
        public BarcodeType BarcodeType { get; set; }

        public int NumberOfLabels { get; set; }

        /// <summary>
        ///     Gets or sets the prefix.
        /// </summary>
        /// <value>The prefix.</value>
        public string Prefix { get; set; }

        /// <summary>
        ///     Gets or sets the suffix.
        /// </summary>
        /// <value>The suffix.</value>
        public string Suffix { get; set; }

        public CountersCollection Counters { get; set; }

        public DataInfo110Block DataInfo110Block { get; set; }

        public override Guid TypeId => BoundDataType.SerializationBoundDataType;

        #endregion Public Properties

        /// <summary>
        /// Prefix and suffix start empty rather than null. Counters starts as an empty list, which
        /// CopyFields and Deserialize append to.
        /// </summary>
        public SerializationSchemeObject()
        {
            Prefix = string.Empty;
            Suffix = string.Empty;
            Counters = new CountersCollection();
        }

        #region ICloneable Members

        public override SchemeObjectBase Clone()
        {
            var clone = new SerializationSchemeObject();
            CopyFields( clone );
            return clone;
        }

        protected override void CopyFields( SchemeObjectBase destination )
        {
            base.CopyFields( destination );
            // The derived fields are copied only when the destination is a
            // SerializationSchemeObject. Any other destination receives just the base fields.
            var copyScheme = destination as SerializationSchemeObject;

            if (copyScheme != null)
            {
                copyScheme.SerializationMode = SerializationMode;
                copyScheme.BarcodeType = BarcodeType;
                copyScheme.NumberOfLabels = NumberOfLabels;
                copyScheme.Prefix = Prefix;
                copyScheme.Suffix = Suffix;

                // Each counter is cloned, so editing a counter in the copy leaves the source's
                // counter unchanged.
                foreach (var counter in Counters)
                    copyScheme.Counters.Add( counter.Clone() );
            }
        }

        #endregion ICloneable Members

        #region Serialization / Deserialization

        public override void Serialize( UdfBinaryWriter writer, UdfSerializationContext fileContext )
        {
            base.Serialize( writer, fileContext );
            writer.Write( (byte) SerializationMode );
            writer.Write( (byte) BarcodeType );
            writer.Write( NumberOfLabels );
            writer.Write( Prefix );
            writer.Write( Suffix );
            // The count comes before the counter records so the reader knows how many to read.
            // With no counters, only the count is written.
            writer.Write( Counters.Count );

            for (int i = 0; i < Counters.Count; i++)
            {
                Counters[ i ].Serialize( writer, fileContext );
            }

            // A presence flag is written before the block, so a null block takes one boolean and
            // is read back as null.
            writer.Write( DataInfo110Block != null );

            if (DataInfo110Block != null)
            {
                DataInfo110Block.Serialize( writer, fileContext );
            }
        }

        public override void Deserialize( UdfBinaryReader reader, UdfSerializationContext fileContext )
        {
            base.Deserialize( reader, fileContext );
            SerializationMode = (SerializationType) reader.ReadByte();
            BarcodeType = (BarcodeType) reader.ReadByte();
            NumberOfLabels = reader.ReadInt32();
            Prefix = reader.ReadString();
            Suffix = reader.ReadString();
            var countersCount = reader.ReadInt32();

            for (int i = 0; i < countersCount; i++)
            {
                // Each counter read is appended to the list the constructor made, after any
                // counters already in it.
                var counter = new UdfCounter();
                counter.Deserialize( reader, fileContext );
                Counters.Add( counter );
            }

            // A flag marks the optional block.
            var hasDataInfoBlock = reader.ReadBoolean();

            // When the flag is false, no block bytes follow and DataInfo110Block is left unset.
            if (hasDataInfoBlock)
            {
                DataInfo110Block = new DataInfo110Block();
                DataInfo110Block.Deserialize( reader, fileContext );
            }
        }

        #endregion Serialization / Deserialization
    }
}
