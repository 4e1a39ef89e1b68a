using System;
using System.Runtime.Serialization;


namespace PrintEngine.LabelEditor.CommandHistory
{
    /// <summary>
    /// Represents the action of adding or removing display rows in the selected database
    /// </summary>
    [Serializable]
    [System.Diagnostics.DebuggerDisplay("Number of Rows = {rowsToAdd}")]
    public class ChangeDisplayRowCountHistoryItem : IHistoryItem, ISerializable
    {
        private readonly EditorSurface editorSurface;
        private readonly int rowsToAdd;

        /// <summary>
        /// Creates a new instance of ChangeDisplayRowCountHistoryItem
        /// </summary>
        /// <param name="editorSurface">The editor surface</param>
        /// <param name="rowsToAdd">Number of rows to add. Can be negative to remove rows</param>
        public ChangeDisplayRowCountHistoryItem(EditorSurface editorSurface, int rowsToAdd)
        {
            this.editorSurface = editorSurface;
            this.rowsToAdd = rowsToAdd;
        }

        /// <summary>
        /// Constructor for deserialization.
        /// </summary>
        /// <param name="info">The serialization info.</param>
        /// <param name="context">The streaming context.</param>
        public ChangeDisplayRowCountHistoryItem(SerializationInfo info, StreamingContext context)
        {
            // Deserialization needs the editor surface at index 0 of the streaming context, as an
            // object array; the surface itself is never serialized.
            this.editorSurface = (EditorSurface)((object[])context.Context)[0];
            this.rowsToAdd = info.GetInt32("rowsToAdd");
        }

        /// <summary>
        /// Gets the object data.
        /// </summary>
        /// <param name="info">The info to populate with object data.</param>
        /// <param name="context">The context of the serialization (must be serialized to the same stream).</param>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("rowsToAdd", this.rowsToAdd);
        }

        /// <summary>
        /// Undoes the changed row count.
        /// </summary>
        public void Undo()
        {
            // rowsToAdd may be negative. Undo subtracts and redo adds, so a step of -2 rows adds 2
            // rows back on undo.
            this.editorSurface.DisplayRowCount -= this.rowsToAdd;
        }

        /// <summary>
        /// Redoes the changed row count.
        /// </summary>
        public void Redo()
        {
            this.editorSurface.DisplayRowCount += this.rowsToAdd;
        }
    }
}
