using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace PrintEngine.UDF.Databinding.DateTimeData
{
    /// <summary>
    /// A date/time format made of command tokens (date parts) and literal tokens (fixed text);
    /// Value gives the formatted text.
    /// </summary>
    [Serializable]
    public class DateTimeExpression : IEnumerable<DateTimeToken>, ICloneable, IUdfSerializable
    {
        private List<DateTimeToken> _tokens = new List<DateTimeToken>();

        public List<DateTimeToken> Tokens
        {
            // This is the live list, so adding through it bypasses AddToken.
            get { return _tokens; }
        }

        /// <summary>The formatted text: the values of the tokens in order.</summary>
        public string Value
        {
            // An expression with no tokens gives an empty string.
            get { return string.Concat(_tokens.Select(token => token.Value)); }
        }

        public void AddToken(DateTimeToken token)
        {
            _tokens.Add(token);
        }

        public DateTimeExpression Clone()
        {
            // Each token is cloned, so editing the copy never changes this expression.
            var clone = new DateTimeExpression();
            foreach (var token in _tokens)
                clone.AddToken(token.Clone());
            return clone;
        }

        object ICloneable.Clone()
        {
            return Clone();
        }

        /// <summary>Token count, then per token its type ID, index and data.</summary>
        public void Serialize(UdfBinaryWriter writer, UdfSerializationContext context)
        {
            // The count, type ID and index are written here and not by the token, so Deserialize
            // must read them in this same order before the token's own data.
            writer.Write(_tokens.Count);
            foreach (var token in _tokens)
            {
                writer.Write(token.TypeId);
                writer.Write(token.Index);
                token.Serialize(writer, context);
            }
        }

        public void Deserialize(UdfBinaryReader reader, UdfSerializationContext context)
        {
            // Clearing first makes reading into a used instance replace its tokens rather than
            // append to them.
            _tokens.Clear();
            int count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                var typeId = reader.ReadGuid();
                int index = reader.ReadInt32();
                DateTimeToken token;
                // An unknown type ID stops the read with InvalidFileFormatException, so a new
                // token type needs its own branch here that matches its TokenGuid.
                if (typeId == CommandToken.TokenGuid)
                    token = new CommandToken();
                else if (typeId == LiteralToken.TokenGuid)
                    token = new LiteralToken();
                else
                    throw new InvalidFileFormatException("invalid command token id: " + typeId);

                token.Deserialize(reader, context);
                // The index sits outside the token's own data, so it is restored here after the
                // token has read its payload.
                token.Index = index;
                _tokens.Add(token);
            }
        }

        public IEnumerator<DateTimeToken> GetEnumerator()
        {
            return _tokens.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public override string ToString()
        {
            return Value;
        }
    }
}
