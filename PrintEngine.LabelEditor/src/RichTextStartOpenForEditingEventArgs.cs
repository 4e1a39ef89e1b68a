using System;
using System.Windows;

namespace PrintEngine.LabelEditor
{
    /// <summary>
    /// Serves as provider of data to the RichEditTextBoxt event handlers.
    /// </summary>
    public class RichTextStartOpenForEditingEventArgs : RoutedEventArgs
    {
        public RichTextStartOpenForEditingEventArgs(RoutedEvent routedEvent, Object source) : base(routedEvent, source)
        {
        }

        /// <summary>
        /// The edit box being opened. Handlers can read or set it.
        /// </summary>
        public RichTextEditBox RichTextEditBox { get; set; }
        public int LabelNumber { get; set; }
        public UDF.Region Region { get; set; }
        /// <summary>
        /// True when the editor should keep the text to a single line.
        /// </summary>
        public bool DisableMultiLine { get; set; }
    }
}
