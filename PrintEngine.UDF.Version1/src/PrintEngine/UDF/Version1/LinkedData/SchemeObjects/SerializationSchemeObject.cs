using System;

namespace PrintEngine.UDF.Version1.LinkedData.SchemeObjects {
    /// <summary>
    /// Represents a serialization entity, that serves as scheme object (puzzle element) in serialization schemes
    /// </summary>
    [Serializable]
    public class SerializationSchemeObject : SchemeObjectBase {
        
        /// <summary>
        /// Gets or sets the serialization mode.
        /// </summary>
        /// <value>The serialization mode.</value>
        public SerializationType SerializationMode { get; set; }

        /// <summary>
        /// Gets or sets the type of the barcode.
        /// </summary>
        /// <value>The type of the barcode.</value>
        public BarcodeType BarcodeType { get; set; }

        /// <summary>
        /// Gets or sets the number of labels.
        /// </summary>
        /// <value>The number of labels.</value>
        public int NumberOfLabels { get; set; }

        /// <summary>
        /// Gets or sets the prefix.
        /// </summary>
        /// <value>The prefix.</value>
        public string Prefix { get; set; }

        /// <summary>
        /// Gets or sets the suffix.
        /// </summary>
        /// <value>The suffix.</value>
        public string Suffix { get; set; }

        /// <summary>
        /// Gets or sets the counters.
        /// </summary>
        /// <value>The counters.</value>
        public CountersCollection Counters { get; set; }

        /// <summary>
        /// Gets or sets the Data block for the 1D Code 128 barcode
        /// </summary>
        /// <value>The DataInfo110 block</value>
        public DataInfo110Block DataInfo110Block { get; set; }

        /// <summary>
        /// Gets the bound data type globalunique id that the clone instance of the object must be build with
        /// </summary>
        public override Guid TypeId
        {
            // This id makes the factory build a SerializationDataProvider for this scheme.
            get { return BoundDataType.SerializationBoundDataType; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SerializationSchemeObject"/> class.
        /// </summary>
        public SerializationSchemeObject() {
            Prefix = string.Empty;
            Suffix = string.Empty;
            // Counters is never null after construction, so CopyFields and Serialize can enumerate
            // it without a check.
            Counters = new CountersCollection();
        }


        /// <summary>
        /// Makes a copy of the complex data object
        /// </summary>
        /// <returns>A copy of the complex data object</returns>
        public override SchemeObjectBase Clone() {
            var clone = new SerializationSchemeObject();
            CopyFields(clone);
            return clone;
        }

        /// <summary>
        /// Copies fields of current instance <see cref="SerializationSchemeObject"/>
        /// to the destination <see cref="SerializationSchemeObject"/>
        /// </summary>
        /// <param name="destination">Destination object</param>
        protected override void CopyFields(SchemeObjectBase destination) {
            // Base fields are copied first, then the serialization fields only when the
            // destination is of this type.
            base.CopyFields(destination);

            var destinationSerializationObject = destination as SerializationSchemeObject;

            if( destinationSerializationObject != null ) {
                destinationSerializationObject.SerializationMode = SerializationMode;
                destinationSerializationObject.BarcodeType = BarcodeType;
                destinationSerializationObject.NumberOfLabels = NumberOfLabels;
                // Strings are immutable, so sharing them between source and clone is harmless.
                destinationSerializationObject.Prefix = Prefix;
                destinationSerializationObject.Suffix = Suffix;
                // The block is cloned rather than shared, so editing the clone leaves the source
                // alone; a null block stays null on the clone.
                if (DataInfo110Block != null) destinationSerializationObject.DataInfo110Block = DataInfo110Block.Clone();

                // Counters are appended to the destination collection, so a destination built by
                // Clone starts empty and ends with one copy of each counter.
                foreach (UdfCounter counter in Counters)
                    destinationSerializationObject.Counters.Add(counter.Clone());
            }
        }

        #region Serialization/Deserialization
        internal override void Serialize(UdfBinaryWriter writer, UdfStoreSerializationContext fileContext) {
            base.Serialize(writer, fileContext);

            // Written after the base block; the order must match Deserialize exactly.
            writer.Write((byte)SerializationMode);
            writer.Write((byte)BarcodeType);
            writer.Write(NumberOfLabels);
            writer.Write(Prefix);
            writer.Write(Suffix);
            
            // A count prefix lets the reader know how many counters follow; zero writes no counter
            // records.
            writer.Write(Counters.Count);
            for (var i = 0; i < Counters.Count; i++)
            {
                Counters[i].Serialize(writer, fileContext);
            }

            // A boolean flag comes before the optional block so the reader can tell whether it is
            // present.
            if (DataInfo110Block == null) {
                writer.Write(false);
            }
            else {
                writer.Write(true);
                DataInfo110Block.Serialize(writer, fileContext);
            }
        }

        internal override void Deserialize(UdfBinaryReader reader, UdfSerializationContext fileContext)
        {
            base.Deserialize(reader, fileContext);
            
            // Reads must mirror Serialize in both order and width, one byte for each enum.
            SerializationMode = (SerializationType)reader.ReadByte();
            BarcodeType = (BarcodeType)reader.ReadByte();
            NumberOfLabels = reader.ReadInt32();
            Prefix = reader.ReadString();
            Suffix = reader.ReadString();

            var countersCount = reader.ReadInt32();
            for (var i = 0; i < countersCount; i++)
            {
                var counter = new UdfCounter();
                counter.Deserialize(reader, fileContext);
                // Counters are appended to the collection made by the constructor, so loading into
                // a used instance adds to the counters it already has.
                Counters.Add(counter);
            }

            var anyDataInfo110Block = reader.ReadBoolean();
            if (anyDataInfo110Block) {
                DataInfo110Block = new DataInfo110Block();
                DataInfo110Block.Deserialize(reader, fileContext);
            }
        }

        #endregion
    }
}
