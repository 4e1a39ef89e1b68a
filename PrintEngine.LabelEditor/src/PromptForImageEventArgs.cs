using PrintEngine.Common;
using PrintEngine.UDF;
using System.Windows;
using System.Windows.Media;

namespace PrintEngine.LabelEditor
{
    /// <summary>
    /// PromptForImageEventArgs : EventArgs class containing information about a Shape when it needs a new image
    /// Added a new boolean called IsDirectImageLoad to see if the image data is direct loaded in Backbox and not from
    /// a Shape Image Property
    /// </summary>
    public class PromptForImageEventArgs : RoutedEventArgs
    {
        /// <summary>
        /// This flag is carried for handlers to set or read; nothing in this class acts on it.
        /// </summary>
        public bool SetImageShapeToEmptyImage { get; set; }

        /// <summary>
        /// True if the image is browsed for from a pick list.
        /// </summary>
        public bool IsPickListBrowse { get; set; }

        public string ImagePath { get; set; }

        /// <summary>
        /// Gets or sets the image data.
        /// </summary>
        public byte[] ImageData { get; set; }

        /// <summary>
        /// Gets if the path specified is a Windows metafile
        /// </summary>
        public bool IsMetafile { get; set; }

        /// <summary>
        /// True if the image is an SVG or some other iVector type.
        /// </summary>
        public bool IsVectorFile { get; set; }

        /// <summary>
        /// Shape information object.
        /// </summary>
        public IShape Shape { get; set; }

        /// <summary>
        /// Cell (or WebSmartForm).
        /// </summary>
        public EntityBase Entity { get; protected set; }

        /// <summary>
        /// Gets or Sets if the Event should be canceled
        /// </summary>
        public bool Cancel { get; set; }

        /// <summary>
        /// Indicates the foreground color.
        /// </summary>
        public Color ForegroundColor { get; set; }

        /// <summary>
        /// Represents if setting the background color to the loaded image should be prevented.
        /// </summary>
        public bool PreventBackgroundColorChanging { get; set; }

        /// <summary>
        /// True if the Shape should be deleted if this operation is canceled.  This is used to remove
        /// newly drawn shapes when it switches from NavigatorCanvas to picklist.
        /// </summary>
        public bool DeleteEmptyShapeOnCancel { get; set; }

        /// <summary>
        /// It describes the type of shell colored it can be set to ShellColor or CartridgeColor
        /// </summary>
        public ColorType ColorType { get; set; }

        /// <summary>
        /// This flag indicates whether the provided graphic is a syranex standard graphic or not
        /// </summary>
        public bool IsSyranexProvidedGraphic { get; set; }

        /// <summary>
        /// This flag indicates whether the direct imgae load from image browse button is a BMP file or not
        /// </summary>
        public bool IsDirectImageLoad { get; set; }

        /// <summary>
        /// Creates a new instance of PromptForImageEventArgs.
        /// </summary>
        /// <param name="id">Routed Event Identifier</param>
        /// <param name="shape">Shape information object.</param>
        public PromptForImageEventArgs(RoutedEvent id, IShape shape)
            : base(id)
        {
            // Built this way, Entity stays null, so handlers must check which of Shape and Entity
            // was supplied.
            Shape = shape;
        }

        /// <summary>
        /// Creates a new instance of PromptForImageEventArgs.
        /// </summary>
        /// <param name="id">Routed Event Identifier</param>
        /// <param name="entity">Entity that needs the image.</param>
        public PromptForImageEventArgs(RoutedEvent id, EntityBase entity)
            : base(id)
        {
            // Built this way, Shape stays null unless a handler sets it, because Shape has a
            // public setter and Entity does not.
            Entity = entity;
        }
    }
}
