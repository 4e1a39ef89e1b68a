using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Threading;
using System.Windows;
using PrintEngine.Logging;
using PrintEngine.Serialization;

namespace PrintEngine.LabelEditor
{
    /// <summary>
    /// A helper class for clipboard copy/paste operations
    /// Provides functionality to copy, paste LabelObjects to/from clipboard.
    /// </summary>
    public static class ClipboardHelper
    {
        /// <summary>
        /// Number of attempts for each clipboard clear, write or read. Each COMException is logged
        /// and followed by a yield. After the last failed attempt the operation gives up without
        /// throwing.
        /// </summary>
        static private int CLIPBOARD_ERROR_RETRY_COUNT = 3;

        // The context of BinarySerializer's formatter, under which the label objects' surrogates are
        // registered (their colours are WPF Colors, which are not serializable themselves).
        private static readonly StreamingContext FormatterContext = new StreamingContext(StreamingContextStates.All);

        /// <summary>
        /// Gets the type of the content in clipboard.
        /// </summary>
        /// <returns><see cref="PrintEngine.LabelEditor.ClipboardTypes"/> object with the target type set.
        /// ClipboardTypes.None is possible  
        /// </returns>
        public static ClipboardTypes GetClipboardContentType()
        {
            // Custom formats are checked in enum declaration order, and the first one present
            // wins. None is skipped because it has no data of its own.
            var type = ClipboardTypes.None;
            try
            {
                String[] names = Enum.GetNames(typeof(ClipboardTypes));
                foreach (String name in names)
                {
                    ClipboardTypes clipType = (ClipboardTypes)Enum.Parse(typeof(ClipboardTypes), name);
                    if (clipType != ClipboardTypes.None && Clipboard.ContainsData(ClipboardHelper.GetClipboardTypeString(clipType)))
                    {
                        type = clipType;
                        break;
                    }
                }
                // Text flags are used only when no custom format matched. Both can be set, giving
                // Text | RichText.
                if (type == ClipboardTypes.None)
                {
                    if (Clipboard.ContainsText(TextDataFormat.Text))
                    {
                        type |= ClipboardTypes.Text;
                    }
                    if (Clipboard.ContainsText(TextDataFormat.Rtf))
                    {
                        type |= ClipboardTypes.RichText;
                    }
                }
            }
            catch (COMException comError)
            {
                // Any COM failure while probing is reported as None instead of being thrown to the
                // caller.
                ProxyLogger.Instance.Debug(comError);
                return ClipboardTypes.None;
            }
            return type;
        }

        /// <summary>
        /// Clears clipboard
        /// </summary>
        public static void ClearClipboard()
        {
            // Stops at the first success. If every attempt fails, the clipboard is left as it was.
            for (int i = CLIPBOARD_ERROR_RETRY_COUNT; i > 0; i--)
            {
                try
                {
                    Clipboard.Clear();
                }
                catch (COMException comEx)
                {
                    ProxyLogger.Instance.Debug(comEx);
                    // Let other operations complete before retrying.
                    Thread.Sleep(0);
                    continue;
                }
                break;
            }
        }

        /// <summary>
        /// Copies the data to clipboard based on the type passed.
        /// The data is serialized and written to the clipboard in a dataformat specified by type.
        /// </summary>
        /// <param name="type"><see cref="PrintEngine.LabelEditor.ClipboardTypes"/> the target type to set</param>
        /// <param name="data">any non null value</param>
        public static void CopyDataToClipboard(ClipboardTypes type, Object data)
        {
            // Copying nothing clears the clipboard, so a later paste cannot pick up older content.
            if (type == ClipboardTypes.None || data == null)
            {
                ClearClipboard();
                return;
            }
            // Serialization runs once, outside the retry loop, so its exceptions are not caught
            // here.
            Byte[] byteInfo = ClipboardHelper.SerializeData(data);
            var dataObj = new DataObject(ClipboardHelper.GetClipboardTypeString(type), byteInfo);

            for (int i = CLIPBOARD_ERROR_RETRY_COUNT; i > 0; i--)
            {
                try
                {
                    // With copy set to false the data is not kept for other processes after this
                    // application exits.
                    Clipboard.SetDataObject(dataObj, false);
                }
                catch (COMException comEx)
                {
                    ProxyLogger.Instance.Debug(comEx);
                    // Let other operations complete before retrying.
                    Thread.Sleep(0);
                    continue;
                }
                break;
            }
            byteInfo = null;
            dataObj = null;
        }

        /// <summary>
        /// Gets the data from clipboard in the format specified from <paramref name="type"/>
        /// </summary>
        /// <param name="type"><see cref="PrintEngine.LabelEditor.ClipboardTypes"/> the target type to retrieve</param>
        /// <returns>unique type corresponding to the set value </returns>
        public static Object GetDataFromClipboard(ClipboardTypes type)
        {
            if (type == ClipboardTypes.None)
            {
                return null;
            }
            Object data = null;
            // Priority is RTF, then Unicode text, then ANSI text, as far as the requested flags
            // allow. The custom binary format is read only when no text path applies.
            if ((type & ClipboardTypes.RichText) == ClipboardTypes.RichText && Clipboard.ContainsText(TextDataFormat.Rtf))
            {
                data = Clipboard.GetText(TextDataFormat.Rtf);
            }
            else if ((type & ClipboardTypes.Text) == ClipboardTypes.Text && Clipboard.ContainsText(TextDataFormat.UnicodeText))
            {
                data = Clipboard.GetText(TextDataFormat.UnicodeText);
            }
            else if ((type & ClipboardTypes.Text) == ClipboardTypes.Text && Clipboard.ContainsText(TextDataFormat.Text))
            {
                data = Clipboard.GetText(TextDataFormat.Text);
            }
            else
            {
                string clipTypeName = ClipboardHelper.GetClipboardTypeString(type);
                if (Clipboard.ContainsData(clipTypeName))
                {
                    Byte[] byteInfo = null;

                    for (int i = CLIPBOARD_ERROR_RETRY_COUNT; i > 0; i--)
                    {
                        try
                        {
                            // A payload that is not a byte array becomes null.
                            byteInfo = Clipboard.GetData(clipTypeName) as Byte[];
                        }
                        catch (COMException comEx)
                        {
                            ProxyLogger.Instance.Debug(comEx);
                            // Let other operations complete before retrying.
                            Thread.Sleep(0);
                            continue;
                        }
                        break;
                    }
                    // Null when every read failed or the payload was not a byte array, so the
                    // method returns null.
                    if (byteInfo != null)
                    {
                        data = ClipboardHelper.DeserializeData(byteInfo);
                        byteInfo = null;
                    }
                }
            }
            return data;
        }

        /// <summary>
        /// Determines whether the type passed points to text or not
        /// </summary>
        /// <param name="clipboardType">Type of the clipboard.</param>
        /// <returns>
        ///   <c>true</c> if [is clipboard type text] [the specified clipboard type]; otherwise, <c>false</c>.
        /// </returns>
        public static Boolean IsClipboardTypeText(ClipboardTypes clipboardType)
        {
            return ((clipboardType & ClipboardTypes.Text) == ClipboardTypes.Text)
                || ((clipboardType & ClipboardTypes.RichText) == ClipboardTypes.RichText);
        }
        #region Private methods
        private static string GetClipboardTypeString(ClipboardTypes type)
        {
            // For example, Text gives "PrintEngine.LabelEditor.ClipboardTypes.Text". The invariant
            // culture keeps the name identical everywhere. A combined value uses the "G" list
            // form, such as "Text, RichText", so it names a different format.
            return string.Format(CultureInfo.InvariantCulture, "{0}.{1}", type.GetType().ToString(), type.ToString("G"));
        }

        internal static Byte[] SerializeData(Object data)
        {
            Byte[] byteInfo;
            using (var outputStream = new MemoryStream())
            {
                // DeserializeData must build the same surrogate selector with the same context, or
                // the payload cannot be read back.
                BinarySerializer.Serialize(outputStream, data, (Dictionary<string, string>)null, LabelObjectSurrogates.CreateSelector(FormatterContext));
                byteInfo = outputStream.ToArray();
            }
            return byteInfo;
        }

        internal static Object DeserializeData(Byte[] data)
        {
            Object outputData;
            using (var inputStream = new MemoryStream(data))
            {
                Dictionary<string, string> metadata;
                // Metadata is read but discarded, because none is written on copy.
                outputData = BinarySerializer.Deserialize(inputStream, out metadata, LabelObjectSurrogates.CreateSelector(FormatterContext));
            }
            return outputData;
        }
        #endregion
    }
}
