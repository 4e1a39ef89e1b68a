namespace PrintEngine.LabelEditor
{
    using System;
    
    using PrintEngine.UDF;

    /// <summary>
    /// This tracks the current position of the Find in the label editor. The properties of this class
    /// need to persist during the life of the application so that when you do a Find it starts where you
    /// last left off. And when you search its remembers where you were and continues from there.
    /// </summary>
    public class SearchPosition
    {
        /// <summary>
        /// Gets or sets the Entity ID for the found RichText Entity. 
        /// </summary>
        public Guid EntityId { get; set; }

        /// <summary>
        /// Gets or sets the Start Index.
        /// </summary>
        /// <remarks>Set to the starting part of the string that you searched in that entity</remarks>
        public int StartIndex { get; set; }

        /// <summary>
        /// Gets or sets Label Number.
        /// </summary>
        /// <remarks>The index of the current Label that we are on</remarks>
        public int LabelNumber { get; set; }

        /// <summary>
        /// Gets or sets Document.
        /// </summary>
        internal RichTextDocument Document { get; set; }

        /// <summary>
        /// Gets or sets Editor Surface.
        /// </summary>
        public EditorSurface EditorSurface { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="SearchPosition"/> class.
        /// </summary>
        public SearchPosition()
        {
            // A new position starts at label 0, index 0, with an empty entity ID, which the
            // forward search treats as starting from the beginning of the label.
            this.StartIndex = 0;
            this.LabelNumber = 0;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SearchPosition"/> class at the given entity and index.
        /// </summary>
        /// <param name="editorSurface">The editor surface.</param>
        /// <param name="currentLabel">The current label.</param>
        /// <param name="entity">The found entity.</param>
        /// <param name="startIndex">The starting index.</param>
        public SearchPosition(EditorSurface editorSurface, int currentLabel, RichTextEntity entity, int startIndex)
        {
            this.LabelNumber = currentLabel;
            this.EntityId = entity.ID;
            this.StartIndex = startIndex;
            // The document is the entity's live value, not a copy, so edits made through the
            // position change the entity itself.
            this.Document = entity.Value;
            this.EditorSurface = editorSurface;
        }
    }
}
