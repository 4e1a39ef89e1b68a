using System;

namespace PrintEngine.UDF.Databinding.DateTimeData
{
    /// <summary>
    /// One part of a DateTimeExpression. TypeId tells the stores which token class to create.
    /// </summary>
    [Serializable]
    public abstract class DateTimeToken : IUdfSerializable
    {
        protected DateTimeToken()
        {
        }

        protected DateTimeToken(int index)
        {
            Index = index;
        }

        public abstract Guid TypeId { get; }

        /// <summary>Position of the token in the format text.</summary>
        public int Index { get; set; }

        /// <summary>Length of the token in the format text.</summary>
        public abstract int Length { get; }

        /// <summary>The text the token gives.</summary>
        public string Value
        {
            get { return GetValue(); }
        }

        protected abstract string GetValue();

        public abstract DateTimeToken Clone();

        public abstract void Serialize(UdfBinaryWriter writer, UdfSerializationContext context);

        public abstract void Deserialize(UdfBinaryReader reader, UdfSerializationContext context);

        public override string ToString()
        {
            return Value;
        }
    }
}
