using System;
using PrintEngine.UDF;

namespace PrintEngine.BarcodeLibrary
{
    /// <summary>
    /// An encoded barcode: its modules (true is a dark module), row by row, and its
    /// human-readable text. A linear barcode has one row.
    /// </summary>
    public class BarcodeModel
    {
        public BarcodeModel(BarcodeType barcodeType, string data, bool[,] modules, string humanReadableText, string checkDigit)
        {
            BarcodeType = barcodeType;
            Data = data;
            Modules = modules;
            HumanReadableText = humanReadableText ?? string.Empty;
            CheckDigit = checkDigit ?? string.Empty;
        }

        public BarcodeType BarcodeType { get; private set; }

        /// <summary>The data as encoded (check digits added).</summary>
        public string Data { get; private set; }

        /// <summary>[row, column]</summary>
        public bool[,] Modules { get; private set; }

        public int Rows { get { return Modules.GetLength(0); } }

        public int Columns { get { return Modules.GetLength(1); } }

        public bool IsTwoDimensional { get { return Rows > 1; } }

        public string HumanReadableText { get; private set; }

        public string CheckDigit { get; private set; }

        /// <summary>The human-readable text ending with the check digit.</summary>
        public string HumanReadableTextWithCheckDigit
        {
            get
            {
                return string.IsNullOrEmpty(CheckDigit) || HumanReadableText.EndsWith(CheckDigit, StringComparison.Ordinal)
                    ? HumanReadableText
                    : HumanReadableText + CheckDigit;
            }
        }

        /// <summary>
        /// The modules of one row as a string of '1' (dark) and '0'.
        /// </summary>
        public string GetRowPattern(int row)
        {
            var chars = new char[Columns];
            for (int column = 0; column < Columns; column++)
                chars[column] = Modules[row, column] ? '1' : '0';
            return new string(chars);
        }
    }

    /// <summary>
    /// The data cannot be encoded in the symbology.
    /// </summary>
    [Serializable]
    public class EncodingException : Exception
    {
        public EncodingException(string message) : base(message) { }
        public EncodingException(string message, Exception inner) : base(message, inner) { }
    }

    /// <summary>
    /// The data has a length the symbology does not take.
    /// </summary>
    [Serializable]
    public class InvalidLengthException : EncodingException
    {
        public InvalidLengthException(string message) : base(message) { }
    }

    /// <summary>
    /// The data starts or ends with characters the symbology does not take there (Codabar's start
    /// and stop characters). Callers catch it beside EncodingException, so it is not one.
    /// </summary>
    [Serializable]
    public class InvalidStartEndCharactersException : Exception
    {
        public InvalidStartEndCharactersException(string message) : base(message) { }
    }

    /// <summary>
    /// Whether a barcode's data and size can be printed.
    /// </summary>
    public enum BarcodeStatus
    {
        Valid = 0,
        InvalidData,
        InvalidLength,
        DensityTooSmall,
        NotSupported
    }
}
