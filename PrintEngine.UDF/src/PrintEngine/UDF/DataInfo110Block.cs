using System;
using System.Linq;

namespace PrintEngine.UDF
{
    /// <summary>
    /// DataInfo110Block represents the data necessary to generate 110 blocks
    /// </summary>
    [Serializable]
    [Obsolete("Class obsolete - do not use. Class is saved for the deserialization of older design files.")]
    public class DataInfo110Block : ICloneable
    {
        #region Constructors
        public DataInfo110Block()
        {
            // A new block defaults to 8 strips and the Backbone type. StartValue stays null.
            StripQty = 8;
            this.Type110Block = Type110Block.Backbone;
        }

        public DataInfo110Block(Type110Block type110Block, string startValue, int stripQty)
        {
            this.Type110Block = type110Block;
            this.StartValue = startValue;
            this.StripQty = stripQty;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets the block type
        /// </summary>
        public Type110Block Type110Block
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the start value for the block
        /// </summary>
        public string StartValue
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the strip Qty in connection with the block type
        /// </summary>
        public int StripQty
        {
            get;
            set;
        }
        #endregion

        #region ICloneable Members

        object ICloneable.Clone()
        {
            return this.Clone();
        }

        public DataInfo110Block Clone()
        {
            // The strings are immutable and the other fields are values, so this copy shares no
            // mutable state.
            return new DataInfo110Block(this.Type110Block, this.StartValue, this.StripQty);
        }

        #endregion

        #region Export

        /// <summary>
        /// Save object to label file
        /// </summary>
        /// <param name="writer">Writer</param>
        /// <param name="fileContext">File context</param>
        internal void Serialize(UdfBinaryWriter writer, UdfSerializationContext fileContext)
        {
            // The field order is start value, type byte and strip count, and Deserialize must read
            // them in the same order.
            writer.Write(this.StartValue);
            // The enum is stored in one byte, so values above 255 would not round-trip.
            writer.Write((byte)this.Type110Block);
            writer.Write(this.StripQty);
        }

        /// <summary>
        /// Load object from label file
        /// </summary>
        /// <param name="reader">Reader</param>
        /// <param name="fileContext">File context</param>
        internal void Deserialize(UdfBinaryReader reader, UdfSerializationContext fileContext)
        {
            StartValue = reader.ReadString();
            Type110Block = (Type110Block)reader.ReadByte();
            StripQty = reader.ReadInt32();
        }
        #endregion
    }
}
