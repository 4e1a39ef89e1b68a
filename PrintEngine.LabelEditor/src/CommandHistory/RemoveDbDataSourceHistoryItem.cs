/*
 * Records the removal of a data scheme from a design. Undo adds the stored scheme back and Redo
 * removes it again by its scheme id; both do nothing when no scheme was stored.
 */
using System;
using PrintEngine.UDF;
using PrintEngine.UDF.Databinding;
using System.Runtime.Serialization;

namespace PrintEngine.LabelEditor.CommandHistory
{
    [Serializable]
    public class RemoveDbDataSourceHistoryItem : IHistoryItem, ISerializable
    {
        private readonly Design _design;
        private readonly UdfDataScheme _oldUdfDataScheme;

        public RemoveDbDataSourceHistoryItem(Design design, UdfDataScheme oldUdfDataScheme)
        {
            this._design = design;
            this._oldUdfDataScheme = oldUdfDataScheme;
        }

        public RemoveDbDataSourceHistoryItem(SerializationInfo info, StreamingContext context)
        {
            // Only the scheme is serialized. The design comes from the streaming context, which
            // must be an object array holding it at index 1.
            this._design = (Design)((object[])context.Context)[1];
            this._oldUdfDataScheme = (UdfDataScheme)info.GetValue("OldUdfDataScheme", typeof(UdfDataScheme));
        }

        public void Undo()
        {
            if (this._oldUdfDataScheme != null)
            {
                this._design.AddDataScheme(this._oldUdfDataScheme);
            }
        }

        public void Redo()
        {
            if (this._oldUdfDataScheme != null)
            {
                this._design.RemoveDataScheme(this._oldUdfDataScheme.SchemeId);
            }
        }

        #region System.Runtime.Serialization.ISerializable Members

        /// <summary>
        /// Writes just the scheme, under the same key the deserializing constructor reads.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("OldUdfDataScheme", this._oldUdfDataScheme);
        }

        #endregion
    }
}
