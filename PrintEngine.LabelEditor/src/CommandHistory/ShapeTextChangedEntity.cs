/*
 * Undo/redo record for a text edit on one rich text entity. It keeps the before and after
 * documents plus an optional label number. The entity is held by reference when built in memory
 * and by ID for serialization, and is resolved through the Design from the streaming context
 * afterwards. SetNewText and SetPreviousText assign a clone of the stored document and, for
 * data-bound entities in a region, write the value back to the design's record.
 */
using PrintEngine.UDF;
using PrintEngine.UDF.Extensions;
using System;
using System.Runtime.Serialization;

namespace PrintEngine.LabelEditor.CommandHistory 
{
    /// <summary>
    /// Represents a shape that changes text.
    /// </summary>
    [Serializable]
    public class ShapeTextChangedEntity : ISerializable
    {
        #region Fields.
        private readonly Guid _labelEntityId;

        [NonSerialized]
        private readonly Design _design;

        [NonSerialized]
        private RichTextEntity _labelEntity;
        #endregion Fields.

        #region Constructors.
        /// <summary>
        /// Creates an instance of the <see cref="ShapeTextChangedEntity"/>.
        /// </summary>
        public ShapeTextChangedEntity(
          RichTextEntity labelEntity,
          RichTextDocument  previousText,
          RichTextDocument  newText,
          int? labelNumber)
        {
            _labelEntity = labelEntity;
            // Text returns the field assigned just above, so this line must stay after it; this
            // constructor has no design to look the entity up with.
            _labelEntityId = Text.ID;
            PreviousText = previousText;
            NewText = newText;
            LabelNumber = labelNumber;
        }

        /// <summary>
        /// Expects context.Context to be an object array with the Design at index 1; LabelNumber is
        /// stored as a nullable int and read back the same way.
        /// </summary>
        public ShapeTextChangedEntity(SerializationInfo info, StreamingContext context)
        {
          _design = (Design)((object[])context.Context)[1];
          _labelEntityId = Guid.Parse(info.GetString("LabelEntityID"));
          PreviousText = (RichTextDocument)info.GetValue("PreviousText", typeof(RichTextDocument));
          NewText = (RichTextDocument)info.GetValue("NewText", typeof(RichTextDocument));
          LabelNumber = (int?)info.GetValue("LabelNumber", typeof(int?));
          // Because _labelEntity is still null here, GetRichTextEntity falls through to
          // Design.Find, so the entity is resolved eagerly.
          _labelEntity = GetRichTextEntity();
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
          info.AddValue("LabelEntityID", _labelEntityId);          
          info.AddValue("PreviousText", PreviousText);
          info.AddValue("NewText", NewText);
          info.AddValue("LabelNumber", LabelNumber);
        }
        #endregion Constructors.

        #region Properties

        /// <summary>
        /// Gets or sets the selected LabelEntity.
        /// </summary>
        /// <value>
        /// <see cref="RichTextEntity"/>.
        /// </value>
        public RichTextEntity Text
        {
            get
            {
                if (_labelEntity == null)
                {
                    _labelEntity = GetRichTextEntity();
                }

                return _labelEntity;
            }
        }

        /// <summary>
        /// Gets or sets the PreviousText.
        /// </summary>
        /// <value>
        /// <see cref="RichTextDocument"/>.
        /// </value>
        private RichTextDocument PreviousText { get; set; }

        /// <summary>
        /// Gets or sets the NewText.
        /// </summary>
        /// <value>
        /// <see cref="RichTextDocument"/>.
        /// </value>
        private RichTextDocument NewText { get; set; }

        /// <summary>
        /// Gets or sets the LabelNumber, if it's part of a multi-label Region Template.
        /// </summary>
        /// <value>
        /// <see cref="int"/>.
        /// </value>
        private int? LabelNumber { get; set; }

        #endregion Properties.

        #region Public methods
        /// <summary>
        /// Returns the cached entity when present; otherwise it looks the entity up by ID in the
        /// design and casts it, which throws if the found entity is of another type.
        /// </summary>
        public RichTextEntity GetRichTextEntity()
        {
            if (_labelEntity != null)
                return _labelEntity;
            else
                return (RichTextEntity)_design.Find(_labelEntityId);
        }

        public void SetNewText()
        {
            Text.Value = NewText.Clone();

            // The record is updated with the entity's value after the assignment, using the
            // entity's scheme, column and row.
            if (Text.IsDataBound && Text.ParentRegion != null)
            {
                Text.ParentRegion.OwnerDesign.SetRecordValue(
                Text.DataSchemeId,
                Text.DataColumn,
                Text.DataRow,
                Text.Value);
            }
        }

        public void SetPreviousText()
        {
            Text.Value = PreviousText.Clone();

            // Unlike SetNewText, this writes the record back only when DataRow is also
            // non-negative.
            if (Text.IsDataBound && Text.ParentRegion != null && Text.DataRow >= 0)
            {
              Text.ParentRegion.OwnerDesign.SetRecordValue(
              Text.DataSchemeId,
              Text.DataColumn,
              Text.DataRow,
              Text.Value);
            }
        }
        #endregion Public methods
    }
}
