using System;
using System.Collections.Generic;
using System.Linq;
using PrintEngine.UDF;
using ZXing;
using ZXing.Common;
using ZXing.QrCode.Internal;

namespace PrintEngine.BarcodeLibrary
{
    /// <summary>
    /// Encodes data in one symbology. The symbologies that ZXing.Net writes are handed on to it;
    /// the others are not supported and throw EncodingException.
    /// </summary>
    public abstract class BarcodeEncoder
    {
        /// <summary>
        /// BarcodeType is set once here and never changes, so each encoder serves one symbology.
        /// </summary>
        protected BarcodeEncoder(BarcodeType barcodeType)
        {
            BarcodeType = barcodeType;
        }

        public BarcodeType BarcodeType { get; private set; }

        /// <summary>
        /// Encodes the data. Throws EncodingException (InvalidLengthException for a wrong
        /// length) when the symbology cannot hold it.
        /// </summary>
        public abstract BarcodeModel Encode(string data, CheckDigitAlgorithm checkDigitAlgorithm);

        public BarcodeModel Encode(string data)
        {
            return Encode(data, CheckDigitAlgorithm.None);
        }

        /// <summary>
        /// This always returns the ZXing encoder, even for a type it cannot write. An unsupported
        /// type fails only when Encode is called.
        /// </summary>
        public static BarcodeEncoder GetEncoder(BarcodeType barcodeType)
        {
            return new ZXingBarcodeEncoder(barcodeType);
        }

        /// <summary>
        /// True when the data can be encoded; otherwise false with the reason in error.
        /// </summary>
        public static bool IsValid(BarcodeType barcodeType, string data, ref string error)
        {
            // Only EncodingException (and its InvalidLengthException subclass) is turned into
            // false; any other exception reaches the caller. On success, error is left as it was.
            try
            {
                GetEncoder(barcodeType).Encode(data, CheckDigitAlgorithm.None);
                return true;
            }
            catch (EncodingException ex)
            {
                error = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// True when the data can be encoded; otherwise false with the encoding exception in error
        /// (the form the print page and the batch print app call).
        /// </summary>
        public static bool IsValid(BarcodeType barcodeType, string data, ref Exception error)
        {
            // Same rule as the string overload. Here the exception itself is handed back, so
            // callers can test for InvalidLengthException.
            try
            {
                GetEncoder(barcodeType).Encode(data, CheckDigitAlgorithm.None);
                return true;
            }
            catch (EncodingException ex)
            {
                error = ex;
                return false;
            }
        }

        /// <summary>
        /// The modulo 10 check digit of a digit string (weights 3 and 1 from the right), as used
        /// by EAN, UPC and ITF-14.
        /// </summary>
        public static char Mod10CheckDigit(string digits)
        {
            // Weight 3 goes to the rightmost digit. For example, "12345" gives 5*3+4+3*3+2+1*3 =
            // 33, and the check digit is (10-3)%10 = '7'. The outer %10 turns a sum that is a
            // multiple of 10 into '0' rather than 10. An empty string gives '0'.
            int sum = 0;
            for (int i = 0; i < digits.Length; i++)
            {
                int digit = digits[digits.Length - 1 - i] - '0';
                sum += i % 2 == 0 ? digit * 3 : digit;
            }
            return (char)('0' + (10 - sum % 10) % 10);
        }

        private const string Code39Characters = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ-. $/+%";

        /// <summary>
        /// The modulo 43 check character of Code 39 data.
        /// </summary>
        public static char Mod43CheckCharacter(string data)
        {
            // The value of a character is its index in Code39Characters. For example, "A1" gives
            // 10+1 = 11, which is 'B'. Lower-case letters are not in the table and throw.
            int sum = 0;
            foreach (char c in data)
            {
                int value = Code39Characters.IndexOf(c);
                if (value < 0)
                    throw new EncodingException(string.Format("'{0}' has no modulo 43 value.", c));
                sum += value;
            }
            return Code39Characters[sum % 43];
        }
    }

    /// <summary>
    /// Encodes through ZXing.Net's writers, at one pixel per module and without quiet zone.
    /// </summary>
    internal class ZXingBarcodeEncoder : BarcodeEncoder
    {
        public ZXingBarcodeEncoder(BarcodeType barcodeType) : base(barcodeType)
        {
        }

        public override BarcodeModel Encode(string data, CheckDigitAlgorithm checkDigitAlgorithm)
        {
            // Null and empty data are both reported as a length fault, before the type is checked.
            if (string.IsNullOrEmpty(data))
                throw new InvalidLengthException("There is no data to encode.");

            BarcodeFormat format;
            bool gs1;
            if (!TryGetFormat(BarcodeType, out format, out gs1))
                throw new EncodingException(string.Format("The barcode type {0} is not supported.", BarcodeType));

            string checkDigit = string.Empty;
            string encoded = PrepareData(format, data, checkDigitAlgorithm, ref checkDigit);
            string humanReadable = gs1 ? data : encoded;

            // No quiet zone is asked for. Crop trims any border that the writer still leaves.
            var hints = new Dictionary<EncodeHintType, object>
            {
                { EncodeHintType.MARGIN, 0 },
            };
            if (gs1)
                hints[EncodeHintType.GS1_FORMAT] = true;
            if (format == BarcodeFormat.QR_CODE)
            {
                hints[EncodeHintType.ERROR_CORRECTION] = ErrorCorrectionLevel.M;
                // The character set is named only when some character is above 127. Otherwise the
                // writer's default set applies.
                if (encoded.Any(c => c > 127))
                    hints[EncodeHintType.CHARACTER_SET] = "UTF-8";
            }

            BitMatrix matrix;
            try
            {
                // GS1-128 separates a variable-length element string with FNC1, which ZXing's
                // Code 128 writer takes as the character 0xF1 where the data holds the GS character.
                string content = gs1 && format == BarcodeFormat.CODE_128 ? encoded.Replace('\u001D', '\u00F1') : encoded;
                // A width and height of 0 let the writer use its smallest size, one pixel per
                // module. Crop relies on this to treat each cell as one module.
                matrix = new MultiFormatWriter().encode(content, format, 0, 0, hints);
            }
            catch (ArgumentException ex)
            {
                // ZXing reports bad content as ArgumentException. ToEncodingException sorts the
                // message into a length fault or a general fault.
                throw ToEncodingException(ex);
            }
            catch (InvalidOperationException ex)
            {
                throw new EncodingException(ex.Message, ex);
            }
            catch (WriterException ex)
            {
                throw new EncodingException(ex.Message, ex);
            }

            // The model gets the data with its added check digits; checkDigit is empty when none
            // was added.
            return new BarcodeModel(BarcodeType, encoded, Crop(matrix, IsTwoDimensional(format)), humanReadable, checkDigit);
        }

        private static EncodingException ToEncodingException(ArgumentException ex)
        {
            // The match is on the writer's message text, case-insensitive. A message that mentions
            // neither "length" nor "digits" becomes a plain EncodingException.
            if (ex.Message.IndexOf("length", StringComparison.OrdinalIgnoreCase) >= 0 || ex.Message.IndexOf("digits", StringComparison.OrdinalIgnoreCase) >= 0)
                return new InvalidLengthException(ex.Message);
            return new EncodingException(ex.Message, ex);
        }

        /// <summary>
        /// Adds the check digits the symbology needs (EAN, UPC, ITF-14) or that were asked for
        /// (modulo 10, modulo 43, the MSI kinds).
        /// </summary>
        private string PrepareData(BarcodeFormat format, string data, CheckDigitAlgorithm checkDigitAlgorithm, ref string checkDigit)
        {
            switch (format)
            {
                case BarcodeFormat.EAN_13:
                case BarcodeFormat.EAN_8:
                case BarcodeFormat.UPC_A:
                {
                    // These lengths include the check digit. Data one digit short gets the digit
                    // appended; data of full length must already carry the correct one. For
                    // example, 12 digits become a valid EAN-13, and 13 digits are verified.
                    int length = format == BarcodeFormat.EAN_13 ? 13 : format == BarcodeFormat.EAN_8 ? 8 : 12;
                    // Digits are checked first, so a letter is reported as a character fault even
                    // when the length is also wrong.
                    RequireDigits(data);
                    if (data.Length == length - 1)
                        data += Mod10CheckDigit(data);
                    else if (data.Length != length)
                        throw new InvalidLengthException(string.Format("{0} takes {1} or {2} digits.", BarcodeType, length - 1, length));
                    else if (Mod10CheckDigit(data.Substring(0, length - 1)) != data[length - 1])
                        throw new EncodingException(string.Format("The check digit of {0} is wrong.", data));
                    checkDigit = data.Substring(length - 1);
                    return data;
                }
                case BarcodeFormat.ITF:
                    RequireDigits(data);
                    // ITF14 and Interleaved2of5 share the ITF format, so BarcodeType tells them
                    // apart here. For ITF-14, 13 digits gain a check digit, and any length other
                    // than 13 or 14 throws.
                    if (BarcodeType == BarcodeType.ITF14)
                    {
                        if (data.Length == 13)
                            data += Mod10CheckDigit(data);
                        if (data.Length != 14)
                            throw new InvalidLengthException("ITF-14 takes 13 or 14 digits.");
                        checkDigit = data.Substring(13);
                        return data;
                    }
                    // The check digit is appended before the even-length test. For example, 5
                    // digits plus a MOD10 digit make 6 and pass, while 5 digits without one throw.
                    if (checkDigitAlgorithm == CheckDigitAlgorithm.MOD10)
                    {
                        checkDigit = Mod10CheckDigit(data).ToString();
                        data += checkDigit;
                    }
                    if (data.Length % 2 != 0)
                        throw new InvalidLengthException("Interleaved 2 of 5 takes an even number of digits.");
                    return data;
                case BarcodeFormat.CODE_39:
                    // Only plain Code 39 is upper-cased. This happens before the modulo 43 sum, so
                    // lower-case input there still gets a check character.
                    if (BarcodeType != BarcodeType.Code39FullASCII)
                        data = data.ToUpperInvariant();
                    if (checkDigitAlgorithm == CheckDigitAlgorithm.MOD43)
                    {
                        checkDigit = Mod43CheckCharacter(data).ToString();
                        data += checkDigit;
                    }
                    return data;
                case BarcodeFormat.MSI:
                    RequireDigits(data);
                    // The check digits are appended to the data and also reported as checkDigit.
                    // With CheckDigitAlgorithm.None, both stay unchanged.
                    checkDigit = MsiCheckDigits(data, checkDigitAlgorithm);
                    return data + checkDigit;
                default:
                    return data;
            }
        }

        /// <summary>
        /// The MSI check digits of the kind asked for: modulo 10 is the Luhn sum, modulo 11 weighs
        /// the digits 2 to 7 from the right (a 10 is written as "10"), and the two-digit kinds
        /// (10/10, 11/10) add a modulo 10 digit over the data and the first check digit.
        /// </summary>
        private static string MsiCheckDigits(string data, CheckDigitAlgorithm checkDigitAlgorithm)
        {
            switch (checkDigitAlgorithm)
            {
                case CheckDigitAlgorithm.None:
                    return string.Empty;
                case CheckDigitAlgorithm.MOD10:
                case CheckDigitAlgorithm.MOD10IBM:
                    return LuhnCheckDigit(data).ToString();
                case CheckDigitAlgorithm.BIMOD10IBM:
                    // The second digit is a Luhn digit over the data followed by the first digit.
                    // For example, "1234" gives 4, then "12344" gives its own digit.
                    return LuhnCheckDigit(data).ToString() + LuhnCheckDigit(data + LuhnCheckDigit(data));
                case CheckDigitAlgorithm.MOD11:
                case CheckDigitAlgorithm.MOD11IBM:
                    return Mod11CheckDigits(data);
                case CheckDigitAlgorithm.MOD1110IBM:
                    // The modulo 11 result can be "10", so this kind can add three digits in all.
                    return Mod11CheckDigits(data) + LuhnCheckDigit(data + Mod11CheckDigits(data));
                default:
                    throw new EncodingException(string.Format("MSI takes no {0} check digit.", checkDigitAlgorithm));
            }
        }

        private static int LuhnCheckDigit(string digits)
        {
            int sum = 0;
            for (int i = 0; i < digits.Length; i++)
            {
                // The rightmost digit is doubled, and a doubled value above 9 counts as the sum of
                // its two digits. For example, "1234" gives 8+3+4+1 = 16, so the check digit is 4.
                int value = (digits[digits.Length - 1 - i] - '0') * (i % 2 == 0 ? 2 : 1);
                sum += value / 10 + value % 10;
            }
            return (10 - sum % 10) % 10;
        }

        private static string Mod11CheckDigits(string digits)
        {
            int sum = 0;
            for (int i = 0; i < digits.Length; i++)
                sum += (digits[digits.Length - 1 - i] - '0') * (2 + i % 6);
            return ((11 - sum % 11) % 11).ToString();
        }

        private static void RequireDigits(string data)
        {
            if (!data.All(char.IsDigit))
                throw new EncodingException(string.Format("'{0}' holds characters other than digits.", data));
        }

        private static bool IsTwoDimensional(BarcodeFormat format)
        {
            return format == BarcodeFormat.QR_CODE || format == BarcodeFormat.DATA_MATRIX || format == BarcodeFormat.PDF_417 || format == BarcodeFormat.AZTEC;
        }

        /// <summary>
        /// The modules only: any white border a writer leaves is cut off.
        /// </summary>
        private static bool[,] Crop(BitMatrix matrix, bool twoDimensional)
        {
            // The start values lie outside the matrix, so right < 0 after the scan means no dark
            // module was found.
            int left = matrix.Width, right = -1, top = matrix.Height, bottom = -1;
            for (int y = 0; y < matrix.Height; y++)
            {
                for (int x = 0; x < matrix.Width; x++)
                {
                    if (!matrix[x, y])
                        continue;
                    left = Math.Min(left, x);
                    right = Math.Max(right, x);
                    top = Math.Min(top, y);
                    bottom = Math.Max(bottom, y);
                }
            }
            if (right < 0)
                throw new EncodingException("The barcode has no modules.");
            // A linear code is kept as its first row only, trimmed left and right.
            if (!twoDimensional)
            {
                top = 0;
                bottom = 0;
            }
            // The result is indexed [row, column], while BitMatrix is indexed [x, y].
            var modules = new bool[bottom - top + 1, right - left + 1];
            for (int y = top; y <= bottom; y++)
                for (int x = left; x <= right; x++)
                    modules[y - top, x - left] = matrix[x, y];
            return modules;
        }

        internal static bool TryGetFormat(BarcodeType barcodeType, out BarcodeFormat format, out bool gs1)
        {
            gs1 = false;
            switch (barcodeType)
            {
                // Code128A, B and C all map to plain CODE_128 with no subset hint, so the writer
                // picks the subset.
                case BarcodeType.Code128:
                case BarcodeType.Code128A:
                case BarcodeType.Code128B:
                case BarcodeType.Code128C:
                    format = BarcodeFormat.CODE_128; return true;
                // Only GS1128, GS1QR and GS1DataMatrix set gs1, which adds the GS1 hint and the
                // FNC1 replacement in Encode.
                case BarcodeType.GS1128:
                    format = BarcodeFormat.CODE_128; gs1 = true; return true;
                case BarcodeType.QR:
                    format = BarcodeFormat.QR_CODE; return true;
                case BarcodeType.GS1QR:
                    format = BarcodeFormat.QR_CODE; gs1 = true; return true;
                case BarcodeType.DataMatrix:
                    format = BarcodeFormat.DATA_MATRIX; return true;
                case BarcodeType.GS1DataMatrix:
                    format = BarcodeFormat.DATA_MATRIX; gs1 = true; return true;
                case BarcodeType.PDF417:
                    format = BarcodeFormat.PDF_417; return true;
                case BarcodeType.Aztec:
                    format = BarcodeFormat.AZTEC; return true;
                case BarcodeType.EAN13:
                case BarcodeType.JAN13:
                    format = BarcodeFormat.EAN_13; return true;
                case BarcodeType.EAN8:
                    format = BarcodeFormat.EAN_8; return true;
                case BarcodeType.UPCA:
                    format = BarcodeFormat.UPC_A; return true;
                case BarcodeType.UPCE:
                case BarcodeType.UPCE1:
                    format = BarcodeFormat.UPC_E; return true;
                case BarcodeType.ITF14:
                case BarcodeType.Interleaved2of5:
                    format = BarcodeFormat.ITF; return true;
                case BarcodeType.Code39:
                case BarcodeType.Code39FullASCII:
                    format = BarcodeFormat.CODE_39; return true;
                case BarcodeType.Code93:
                case BarcodeType.Code93FullASCII:
                    format = BarcodeFormat.CODE_93; return true;
                case BarcodeType.Codabar:
                    format = BarcodeFormat.CODABAR; return true;
                case BarcodeType.MSI:
                    format = BarcodeFormat.MSI; return true;
                // Any other type returns false, and Encode turns that into a "not supported"
                // EncodingException.
                default:
                    format = default(BarcodeFormat); return false;
            }
        }
    }
}
