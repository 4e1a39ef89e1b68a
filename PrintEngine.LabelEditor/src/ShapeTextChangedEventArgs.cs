using System;
using System.Windows;
using PrintEngine.UDF;

namespace PrintEngine.LabelEditor
{
    /// <summary>
    /// Hold the information for the for the label editor when ever the text changes in a shape.
    /// </summary>
    public class ShapeTextChangedEventArgs : RoutedEventArgs
    {
        #region Public Properties

        /// <summary>
        /// Gets or sets the label entity.
        /// </summary>
        /// <value>The label entity.</value>
        public RichTextEntity TextEntity { get; private set; }
        public Region Region { get; private set; }
        /// <summary>
        /// The old and new documents let handlers compare the text, or restore it, without
        /// re-reading the entity.
        /// </summary>
        public RichTextDocument PreviousText { get; private set; }
        public RichTextDocument NewText { get; private set; }
		public bool IsModified { get; private set; }
        /// <summary>
        /// Separate from IsModified, so a formatting-only change can be told apart from a change to
        /// the text.
        /// </summary>
        public bool IsFormattingModified { get; private set; }
        /// <summary>
        /// Identifies which label in the document the edited entity belongs to.
        /// </summary>
        public Int32 LabelNumber { get; private set; }

        #endregion

        #region Public Methods

        // Summary:
        //		Constructor

        public ShapeTextChangedEventArgs(RoutedEvent routedEvent, Object source,
                                         RichTextEntity labelEntity, Region region,
                                         RichTextDocument previousText, RichTextDocument newText,
                                         bool isModified, bool isFormattingModified, Int32 labelNumber)
            : base(routedEvent, source)
        {
            IsFormattingModified = isFormattingModified;
            TextEntity = labelEntity;
            Region = region;
            PreviousText = previousText;
            NewText = newText;
            IsModified = isModified;
            LabelNumber = labelNumber;
        }
        #endregion
    }
}
