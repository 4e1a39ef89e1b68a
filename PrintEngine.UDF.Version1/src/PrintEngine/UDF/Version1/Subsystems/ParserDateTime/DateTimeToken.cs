using System;

namespace PrintEngine.UDF.Version1.Subsystems.ParserDateTime
{
    /// <summary>
    /// One part of a version-1 DateTimeExpression. Its fields bear the names of
    /// PrintEngine.UDF.Databinding.DateTimeData.DateTimeToken's, so that a stored format of either reads
    /// into it (DateTimeBinder), and Serialize writes what that token reads.
    /// </summary>
    [Serializable]
    public abstract class DateTimeToken
    {
        public abstract Guid TypeId { get; }

        /// <summary>Position of the token in the format text.</summary>
        public int Index { get; set; }

        /// <summary>The text the token gives.</summary>
        public string Value
        {
            get { return GetValue(); }
        }

        protected abstract string GetValue();

        public abstract void Serialize(UdfBinaryWriter writer, UdfSerializationContext context);
    }
}
