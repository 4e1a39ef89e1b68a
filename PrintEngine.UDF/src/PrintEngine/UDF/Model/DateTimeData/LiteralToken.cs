using System;

namespace PrintEngine.UDF.Databinding.DateTimeData
{
    /// <summary>
    /// Fixed text inside a date/time format.
    /// </summary>
    [Serializable]
    public class LiteralToken : DateTimeToken
    {
        /// <summary>
        /// This ID is written into files and matched by DateTimeExpression.Deserialize; changing it
        /// makes saved literal tokens unreadable.
        /// </summary>
        public static readonly Guid TokenGuid = new Guid("5C7B3C0E-2C52-4F0B-9E3A-6A7D1C8E4B21");

        private string _value = string.Empty;

        public LiteralToken()
        {
        }

        public LiteralToken(string text, int index)
            : base(index)
        {
            Value = text;
        }

        public override Guid TypeId
        {
            get { return TokenGuid; }
        }

        public override int Length
        {
            get { return _value.Length; }
        }

        /// <summary>
        /// This hides the base Value. The setter maps null to empty, so Length and Serialize never
        /// see null.
        /// </summary>
        public new string Value
        {
            get { return _value; }
            set { _value = value ?? string.Empty; }
        }

        public override DateTimeToken Clone()
        {
            return new LiteralToken(_value, Index);
        }

        public override void Serialize(UdfBinaryWriter writer, UdfSerializationContext context)
        {
            // Only the text is written; the type ID and index are written by the containing
            // expression.
            writer.Write(_value);
        }

        public override void Deserialize(UdfBinaryReader reader, UdfSerializationContext context)
        {
            Value = reader.ReadString();
        }

        protected override string GetValue()
        {
            return _value;
        }
    }
}
