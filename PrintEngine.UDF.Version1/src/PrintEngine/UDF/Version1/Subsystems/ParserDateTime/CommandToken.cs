using System;

namespace PrintEngine.UDF.Version1.Subsystems.ParserDateTime
{
    /// <summary>
    /// A date part inside a version-1 date/time format: the same command, date and culture settings as
    /// PrintEngine.UDF.Databinding.DateTimeData.CommandToken, which formats it.
    /// </summary>
    [Serializable]
    public class CommandToken : DateTimeToken
    {
        public static readonly Guid TokenGuid = Databinding.DateTimeData.CommandToken.TokenGuid;

        private string _command = string.Empty;

        public override Guid TypeId
        {
            get { return TokenGuid; }
        }

        public bool IsNumeric { get; set; }

        /// <summary>The date formatted when UseSystemDateTime is false.</summary>
        public DateTime Date { get; set; }

        public bool UseSystemDateTime { get; set; }

        public bool UseDefaultCulture { get; set; }

        public string CultureName { get; set; }

        public bool NativeCommand { get; set; }

        protected override string GetValue()
        {
            return new Databinding.DateTimeData.CommandToken(_command, IsNumeric, Date, Index)
            {
                UseSystemDateTime = UseSystemDateTime,
                UseDefaultCulture = UseDefaultCulture,
                CultureName = CultureName,
                NativeCommand = NativeCommand
            }.Value;
        }

        /// <summary>The layout that Databinding.DateTimeData.CommandToken.Deserialize reads.</summary>
        public override void Serialize(UdfBinaryWriter writer, UdfSerializationContext context)
        {
            writer.Write(_command ?? string.Empty);
            writer.Write(IsNumeric);
            writer.Write(Date);
            writer.Write(UseSystemDateTime);
            writer.Write(UseDefaultCulture);
            writer.Write(CultureName ?? string.Empty);
            writer.Write(NativeCommand);
        }
    }
}
