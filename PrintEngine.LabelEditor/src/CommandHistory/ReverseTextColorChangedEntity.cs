/*
 * Undo/redo record for toggling a rich text entity's reverse color. It stores the entity's ID and
 * both flag values. Each Set method writes one flag back and sets the background to the
 * caller-supplied label color when reversed, or to transparent otherwise. Deserialization restores
 * only the ID and the flags, and the entity is found again on first use of Text.
 */
using PrintEngine.UDF;
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows.Media;

namespace PrintEngine.LabelEditor.CommandHistory
{
    [Serializable]
    public class ReverseTextColorChangedEntity : ISerializable
    {
        #region Fields
        private Guid _labelEntityId;
        private Design _design;
        private RichTextEntity _text;
        private bool _previousBool;
        private bool _newBool;
        #endregion

        #region Properties
        /// <summary>
        /// Looks the entity up lazily when the cached field is null, which is the case right after
        /// deserialization.
        /// </summary>
        public RichTextEntity Text { get { if (_text == null) { _text = GetRichTextEntity(); } return _text; } private set { _text = value; } }
        #endregion

        public ReverseTextColorChangedEntity(RichTextEntity labelEntity, Boolean previousBool, Boolean newBool)
        {
            Text = labelEntity;
            _labelEntityId = Text.ID;
            _previousBool = previousBool;
            _newBool = newBool;
        }

        /// <summary>
        /// Expects context.Context to be an object array with the Design at index 1; the ID is
        /// parsed from its string form.
        /// </summary>
        public ReverseTextColorChangedEntity(SerializationInfo info, StreamingContext context)
        {
            Guid labelEntityId = Guid.Parse(info.GetString("LabelEntityID"));
            _design = (Design)((object[])context.Context)[1];
            _labelEntityId = labelEntityId;
            _previousBool = (bool)info.GetValue("PreviousBool", typeof(bool));
            _newBool = (bool)info.GetValue("NewBool", typeof(bool));
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("LabelEntityID", _labelEntityId);
            info.AddValue("PreviousBool", _previousBool);
            info.AddValue("NewBool", _newBool);
        }

        #region Public methods
        /// <summary>
        /// Searches the label entities of every region; Single throws unless exactly one entity has
        /// the ID, and the cast throws if that entity is not rich text.
        /// </summary>
        public RichTextEntity GetRichTextEntity()
        {
            return (RichTextEntity)_design.Regions.SelectMany(x => x.LabelEntities).Single(x => x.ID == _labelEntityId);
        }

        public void SetNewReverseTextColor(Color labelColor)
        {
            Text.IsReverseColor = _newBool;
            if (Text.IsReverseColor)
            {
                Text.BackColor = labelColor;
            }
            else
            {
                Text.BackColor = System.Windows.Media.Colors.Transparent;
            }
        }

        public void SetPreviousReverseTextColor(Color labelColor)
        {
            Text.IsReverseColor = _previousBool;
            if (Text.IsReverseColor)
            {
                Text.BackColor = labelColor;
            }
            else
            {
                Text.BackColor = Colors.Transparent;
            }
        }
        #endregion
    }
}
