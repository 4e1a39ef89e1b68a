namespace PrintEngine.LabelEditor.CommandHistory
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using PrintEngine.UDF;

    /// <summary>
    /// Represents an command that will change an image path.
    /// </summary>
    public class ChangedImageHistoryItem : IHistoryItem, IHistoryItemEntities
    {
        /// <summary>
        /// Backfield of IHistoryItemEntities.Entities
        /// </summary>
        private ReadOnlyCollection<EntityBase> m_entities;

        /// <summary>
        /// Gets or sets the image object.
        /// </summary>
        /// <value>
        /// The image object.
        /// </value>
        private ImageEntity ImageObject { get; set; }

        /// <summary>
        /// Gets or sets the old image path.
        /// </summary>
        /// <value>
        /// The old image path.
        /// </value>
        private String OldImagePath { get; set; }

        /// <summary>
        /// Gets or sets the stream of the old image.
        /// </summary>
        /// <value>
        /// The old image stream.
        /// </value>
        private Byte[] OldImageStream { get; set; }

        /// <summary>
        /// Gets or sets the new image path.
        /// </summary>
        /// <value>
        /// The new image path.
        /// </value>
        private String NewImagePath { get; set; }

        /// <summary>
        /// Gets or sets the stream pf the new image.
        /// </summary>
        /// <value>
        /// The new image stream.
        /// </value>
        private Byte[] NewImageStream { get; set; }

        /// <summary>
        /// Gets the entities.
        /// </summary>
        /// <value>
        /// The entities.
        /// </value>
        public ReadOnlyCollection<EntityBase> Entities
        {
            get { return m_entities; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ChangedImageHistoryItem"/> class.
        /// </summary>
        /// <param name="imageObject">The image object.</param>
        /// <param name="oldImagePath">The old image path.</param>
        /// <param name="oldImageStream">The image stream.</param>
        /// <param name="newImagePath">The new image path.</param>
        /// <param name="newImageStream">The new image stream.</param>
        public ChangedImageHistoryItem(ImageEntity imageObject, String oldImagePath, Byte[] oldImageStream, String newImagePath, Byte[] newImageStream)
        {
            this.ImageObject = imageObject;
            this.OldImagePath = oldImagePath;
            this.OldImageStream = oldImageStream;
            this.NewImagePath = newImagePath;
            this.NewImageStream = newImageStream;
            this.m_entities = new ReadOnlyCollection<EntityBase>(new List<EntityBase> { imageObject });
        }

        /// <summary>
        /// Undoes the image changed command.
        /// </summary>
        public void Undo()
        {
            // Both the stream and the path are kept for each side, so undo reloads the exact
            // earlier image bytes and does not depend on the file still being there.
            this.ImageObject.Load(this.OldImageStream, this.OldImagePath, false);
        }

        /// <summary>
        /// Redoes the image changed command.
        /// </summary>
        public void Redo()
        {
            // Redo loads the same stored bytes as the first change, with the same false flag as
            // undo.
            this.ImageObject.Load(this.NewImageStream, this.NewImagePath, false);
        }
    }
}
