using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace PrintEngine.UDF.Version1.Subsystems.ParserDateTime
{
    /// <summary>
    /// A version-1 date/time format: command and literal tokens, as stored (BinaryFormatter, Base64) in
    /// the format strings of old files. DateTimeExpressionExtensions reads it and converts it to
    /// PrintEngine.UDF.Databinding.DateTimeData.DateTimeExpression.
    /// </summary>
    [Serializable]
    public class DateTimeExpression : IEnumerable<DateTimeToken>
    {
        private List<DateTimeToken> _tokens = new List<DateTimeToken>();

        public List<DateTimeToken> Tokens
        {
            get { return _tokens; }
        }

        /// <summary>The formatted text: the values of the tokens in order.</summary>
        public string Value
        {
            get { return string.Concat(_tokens.Select(token => token.Value)); }
        }

        public IEnumerator<DateTimeToken> GetEnumerator()
        {
            return _tokens.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
