using System;

namespace PrintEngine.UDF.Version1.Subsystems.ParserDateTime
{
    /// <summary>
    /// Fixed text inside a version-1 date/time format.
    /// </summary>
    [Serializable]
    public class LiteralToken : DateTimeToken
    {
        /// <summary>
        /// Shares its type id with the data-binding literal token, so both are identified as the
        /// same token kind.
        /// </summary>
        public static readonly Guid TokenGuid = Databinding.DateTimeData.LiteralToken.TokenGuid;

        private string _value = string.Empty;

        public override Guid TypeId
        {
            get { return TokenGuid; }
        }

        protected override string GetValue()
        {
            return _value;
        }

        public override void Serialize(UdfBinaryWriter writer, UdfSerializationContext context)
        {
            // Writes only the literal text, with no type id or other header.
            writer.Write(_value);
        }
    }
}
