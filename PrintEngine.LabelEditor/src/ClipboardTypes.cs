using System;

namespace PrintEngine.LabelEditor
{
    /// <summary>
    ///   This enumeration defines the set of types that a RichTextEditBox can paste.
    /// </summary>
    [Flags]
    public enum ClipboardTypes
    {
        /// <summary>
        ///   The clipboard holds no pasteable content.
        /// </summary>
        None,

        /// <summary>
        ///   The clipboard holds plain text.
        /// </summary>
        Text      = 0x0001,

        /// <summary>
        ///   The clipboard holds formatted text (Microsoft Word Format).
        /// </summary>
        RichText  = 0x0002,

        /// <summary>
        ///   The clipboard holds a label from the LabelEditor.
        /// </summary>
        Label     = 0x0004,

        /// <summary>
        ///   The clipboard holds a line label element from the LabelEditor.
        /// </summary>
        LineModeLabel = 0x0008,

        /// <summary>
        ///   The clipboard holds arbitrary objects.
        /// </summary>
        LabelObjects = 0x0010,

        ///<summary>
        ///  The clipboard holds formatted text and label objects
        /// </summary>
        TemplateObjects = RichText | LabelObjects

    }
}
