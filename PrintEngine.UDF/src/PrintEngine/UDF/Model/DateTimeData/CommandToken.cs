using System;
using System.Globalization;

namespace PrintEngine.UDF.Databinding.DateTimeData
{
    /// <summary>
    /// A date part inside a date/time format. A native command is a .NET date format string
    /// ("dd", "MMM yyyy"); any other command is one of the custom commands of
    /// DateTimeExtensions.ToCustomString ("#j", "^MMM", ...). The date is the system clock unless
    /// UseSystemDateTime is false.
    /// </summary>
    [Serializable]
    public class CommandToken : DateTimeToken
    {
        public static readonly Guid TokenGuid = new Guid("B1E5A6F2-7D3C-4E8A-9F21-3C6D5E4A2B10");

        private string _command = CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern;

        public CommandToken()
        {
            Date = DateTime.Now;
            UseSystemDateTime = true;
            UseDefaultCulture = true;
            NativeCommand = true;
            CultureName = CultureInfo.CurrentCulture.Name;
        }

        /// <summary>A token at index 0, the first of its expression.</summary>
        public CommandToken(string command, bool isNumeric)
            : this(command, isNumeric, DateTime.Now, 0)
        {
        }

        public CommandToken(string command, bool isNumeric, int index)
            : this(command, isNumeric, DateTime.Now, index)
        {
        }

        public CommandToken(string command, bool isNumeric, DateTime startDateTime, int index)
            : this()
        {
            Command = command;
            IsNumeric = isNumeric;
            Date = startDateTime;
            Index = index;
        }

        public override Guid TypeId
        {
            get { return TokenGuid; }
        }

        /// <summary>The format command.</summary>
        public string Command
        {
            get { return _command; }
            set { _command = value ?? string.Empty; }
        }

        /// <summary>Whether the command gives digits only.</summary>
        public bool IsNumeric { get; set; }

        /// <summary>The date formatted when UseSystemDateTime is false.</summary>
        public DateTime Date { get; set; }

        public bool UseSystemDateTime { get; set; }

        public bool UseDefaultCulture { get; set; }

        public string CultureName { get; set; }

        /// <summary>True for a .NET format string, false for a custom command.</summary>
        public bool NativeCommand { get; set; }

        public override int Length
        {
            get { return _command.Length; }
        }

        public CultureInfo Culture
        {
            get
            {
                if (UseDefaultCulture || string.IsNullOrEmpty(CultureName))
                    return CultureInfo.CurrentCulture;

                try
                {
                    return CultureInfo.GetCultureInfo(CultureName);
                }
                catch (CultureNotFoundException)
                {
                    return CultureInfo.CurrentCulture;
                }
            }
        }

        protected override string GetValue()
        {
            var date = UseSystemDateTime ? DateTime.Now : Date;
            if (string.IsNullOrEmpty(_command))
                return string.Empty;

            if (!NativeCommand)
                return date.ToCustomString(_command);

            // A single character would be read as a standard format ("d" is the short date);
            // the % prefix makes it the custom specifier.
            var format = _command.Length == 1 ? "%" + _command : _command;
            try
            {
                return date.ToString(format, Culture);
            }
            catch (FormatException)
            {
                return _command;
            }
        }

        public override DateTimeToken Clone()
        {
            return (CommandToken)MemberwiseClone();
        }

        public override void Serialize(UdfBinaryWriter writer, UdfSerializationContext context)
        {
            writer.Write(_command);
            writer.Write(IsNumeric);
            writer.Write(Date);
            writer.Write(UseSystemDateTime);
            writer.Write(UseDefaultCulture);
            writer.Write(CultureName ?? string.Empty);
            writer.Write(NativeCommand);
        }

        public override void Deserialize(UdfBinaryReader reader, UdfSerializationContext context)
        {
            Command = reader.ReadString();
            IsNumeric = reader.ReadBoolean();
            Date = reader.ReadDateTime();
            UseSystemDateTime = reader.ReadBoolean();
            UseDefaultCulture = reader.ReadBoolean();
            CultureName = reader.ReadString();
            NativeCommand = reader.ReadBoolean();
        }
    }
}
