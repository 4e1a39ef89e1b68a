using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using PrintEngine.UDF;
using PrintEngine.UDF.Databinding;

namespace PrintEngine.LabelEditor.CommandHistory
{
    /// <summary>
    /// Undo/Redo history item for data mapping see: <see cref="IHistoryItem"/>.
    /// </summary>
    [Serializable]
    public class DataMappingHistoryItem : IHistoryItem, ISerializable, IHistoryItemEntities
    {
        private readonly Design _design;
        private readonly UdfDataScheme _oldUdfDataScheme;
        private readonly EntityBase _affectedEntity;
        private readonly int _columnNumber;
        private readonly string _oldTextValue;
        private readonly string _newTextValue;

        /// <inheritdoc />
        public ReadOnlyCollection<EntityBase> Entities { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="DataMappingHistoryItem"/> class.
        /// </summary>
        /// <param name="design">The current design.</param>
        /// <param name="oldUdfDataScheme">The old UDF data scheme.</param>
        /// <param name="affectedEntity">The affected entity.</param>
        /// <param name="columnNumber">The column number.</param>
        /// <param name="oldTextValue">The old text value.</param>
        /// <param name="newTextValue">The new text value.</param>
        public DataMappingHistoryItem(Design design, UdfDataScheme oldUdfDataScheme, EntityBase affectedEntity, int columnNumber, string oldTextValue, string newTextValue)
        {
            _design = design;
            _oldUdfDataScheme = oldUdfDataScheme;
            _affectedEntity = affectedEntity;
            _columnNumber = columnNumber;
            _oldTextValue = oldTextValue;
            _newTextValue = newTextValue;

            Entities = new ReadOnlyCollection<EntityBase>(new List<EntityBase>{affectedEntity});
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DataMappingHistoryItem"/> class.
        /// </summary>
        /// <param name="info">The object containing serialized data.</param>
        /// <param name="context">The streaming context.</param>
        public DataMappingHistoryItem(SerializationInfo info, StreamingContext context)
        {
            // Like the other serializable items, this expects the Design at index 1 of the
            // context's object array.
            _design = (Design)((object[])context.Context)[1];
            _oldUdfDataScheme = (UdfDataScheme)info.GetValue("OldUdfDataScheme", typeof(UdfDataScheme));
            // The entity is serialized by value, so after a round trip the design's entity with its
            // ID is used; the stored copy only when the design no longer holds it.
            var storedEntity = (EntityBase)info.GetValue("AffectedEntity", typeof(EntityBase));
            _affectedEntity = _design.Find(storedEntity.ID) ?? storedEntity;
            _columnNumber = (int)info.GetValue("ColumnNumber", typeof(int));
            _oldTextValue = (string)info.GetValue("OldTextValue", typeof(string));
            _newTextValue = (string)info.GetValue("NewTextValue", typeof(string));

            Entities = new ReadOnlyCollection<EntityBase>(new List<EntityBase>{_affectedEntity});
        }

        #region System.Runtime.Serialization.ISerializable Members

        /// <inheritdoc />
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("OldUdfDataScheme", _oldUdfDataScheme);
            info.AddValue("AffectedEntity", _affectedEntity);
            info.AddValue("ColumnNumber", _columnNumber);
            info.AddValue("OldTextValue", _oldTextValue);
            info.AddValue("NewTextValue", _newTextValue);
        }

        #endregion

        #region IHistoryItem Members

        /// <summary>
        /// See <see cref="IHistoryItem.Undo"/>.
        /// </summary>
        public void Undo()
        {
            var textEntity = _affectedEntity as RichTextEntity;
            if (textEntity != null)
            {
                // The text is restored first and the binding removed after. The scheme is removed
                // last, so the entity never points at a scheme that is gone.
                textEntity.Value.Text = _oldTextValue;
            }

            var dataBound = _affectedEntity as IDataBoundEntity;
            if (dataBound != null)
            {
                dataBound.Unbind();
            }

            if (_oldUdfDataScheme != null)
            {
                // A non-null _oldUdfDataScheme is the scheme this mapping added, so undo removes
                // it from the design.
                _design.RemoveDataScheme(_oldUdfDataScheme.SchemeId);
            }
        }

        /// <summary>
        /// See <see cref="IHistoryItem.Redo"/>.
        /// </summary>
        public void Redo()
        {
            var textEntity = _affectedEntity as RichTextEntity;
            if (textEntity != null)
            {
                textEntity.Value.Text = _newTextValue;
            }

            var dataBound = _affectedEntity as IDataBoundEntity;
            if (dataBound != null)
            {
                // Any existing binding is cleared before the entity is rebound to the scheme and
                // column. The scheme id is only set when a scheme is known.
                dataBound.Unbind();
                if (_oldUdfDataScheme != null)
                {
                    dataBound.DataSchemeId = _oldUdfDataScheme.SchemeId;
                }
                dataBound.DataColumn = _columnNumber;
            }

            if (_oldUdfDataScheme != null)
            {
                _design.AddDataScheme(_oldUdfDataScheme);
            }
        }

        #endregion
    }
}
