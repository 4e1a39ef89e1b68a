namespace PrintEngine.UDF.Version1
{
    using System;

    /// <summary>
    /// Start value and strip quantity for a 110 block run; during conversion they override a
    /// counter's start and the label count.
    /// </summary>
    [Serializable]
    public class DataInfo110Block : ICloneable, IUdfSerializable
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DataInfo110Block"/> class.
        /// </summary>
        public DataInfo110Block()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DataInfo110Block"/> class.
        /// </summary>
        /// <param name="type110Block">The type110 block.</param>
        /// <param name="startValue">The start value.</param>
        /// <param name="stripQty">The strip qty.</param>
        public DataInfo110Block(Type110Block type110Block, string startValue, int stripQty)
        {
            Type110Block = type110Block;
            StartValue = startValue;
            StripQty = stripQty;
        }

        #endregion Constructors

        #region Public properties

        /// <summary>
        /// The number of type 110 blocks to send to the printer.
        /// </summary>
        public Type110Block Type110Block { get; set; }

        /// <summary>
        /// Gets or sets the start value.
        /// </summary>
        public string StartValue { get; set; }

        /// <summary>
        /// Gets or sets the strip qty.
        /// </summary>
        public int StripQty { get; set; }

        #endregion Public properties

        /// <summary>
        /// Creates a new object that is a copy of the current instance.
        /// </summary>
        /// <returns>A new object that is a copy of this instance.</returns>
        object ICloneable.Clone()
        {
            return Clone();
        }

        /// <summary>
        /// Clones this instance.
        /// </summary>
        /// <returns></returns>
        /// <remarks>
        /// We typically return the type of class from the clone method.
        /// If we only used the <see cref="ICloneable"/> interface, we would only get an object that we would need to cast.
        /// </remarks>
        public DataInfo110Block Clone()
        {
            return new DataInfo110Block(Type110Block, StartValue, StripQty);
        }

        /// <summary>
        /// Deserializes the specified reader.
        /// </summary>
        /// <param name="reader">The reader.</param>
        /// <param name="context">The serialization context.</param>
        public void Deserialize(UdfBinaryReader reader, UdfSerializationContext context)
        {
            // The object is registered on the context stack before its fields are read, so the
            // order of stack indexes matches the writer's.
            context.Stack(this);
            Type110Block = (Type110Block)reader.ReadInt32();
            StartValue = reader.ReadString();
            StripQty = reader.ReadInt32();
        }

        /// <summary>
        /// Serializes this instance in the <see cref="UdfBinaryWriter"/> using the specified writer.
        /// </summary>
        /// <param name="writer">The writer.</param>
        /// <param name="context">The serialization context.</param>
        public void Serialize(UdfBinaryWriter writer, UdfSerializationContext context)
        {
            context.Stack(this);
            writer.Write((int)Type110Block);
            writer.Write(StartValue);
            writer.Write(StripQty);
        }

        /// <summary>
        /// Serializes the specified instance in the <see cref="UdfBinaryWriter" /> using the specified writer.
        /// </summary>
        /// <param name="writer">The writer.</param>
        /// <param name="context">The serialization context.</param>
        public void Serialize(UdfBinaryWriter writer, UdfStoreSerializationContext context)
        {
            // The store format uses a different field order and writes the block type as a single
            // byte, so its values must fit in 0 to 255. This layout cannot be read with
            // Deserialize.
            writer.Write(StartValue);
            writer.Write((byte)Type110Block);
            writer.Write(StripQty);
        }
    }
}
