using System;
using System.Windows.Media;
using System.Runtime.Serialization;

namespace PrintEngine.LabelEditor
{
    /// <summary>
    /// Defines the methods used to serialize, deserialize, or designate a substitute object for an object in a stream.
    /// </summary>
    public class FontPropertiesSerializationSurrogate : ISerializationSurrogate
    {
        #region props

        /// <summary>
        /// When false, deserializing leaves RichTextBox unset.
        /// </summary>
        private bool DeserializeRichTextBoxProperty { get; set; }

        #endregion

        #region cctor

        /// <summary>
        /// Initializes a new instance of the <see cref="FontPropertiesSerializationSurrogate"/> class.
        /// </summary>
        public FontPropertiesSerializationSurrogate()
        {
            this.DeserializeRichTextBoxProperty = true;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FontPropertiesSerializationSurrogate"/> class.
        /// </summary>
        /// <param name="deserializeRichTextBoxProperty">indicates if the <see cref="RichTextBox"/>
        /// property should be deserialized.</param>
        public FontPropertiesSerializationSurrogate( bool deserializeRichTextBoxProperty )
        {
            this.DeserializeRichTextBoxProperty = deserializeRichTextBoxProperty;
        }

        #endregion

        #region ISerializationSurrogate interface

        /// <summary>
        /// Populates a SerializationInfo with the data needed to serialize the target object.
        /// </summary>
        /// <param name="obj">The object to populate with data.</param>
        /// <param name="info">The SerializationInfo to populate with data.</param>
        /// <param name="context">The destination for this serialization.</param>
        public void GetObjectData( object obj, SerializationInfo info, StreamingContext context )
        {
            // Keys written here must match the names read in SetObjectData, or stored data will
            // not read back.
            LabelProperties.FontProperties fontProp = (LabelProperties.FontProperties)obj;

            info.AddValue( "AllCaps", fontProp.AllCaps );
            info.AddValue( "Bold", fontProp.Bold );
            info.AddValue( "FontFamily", fontProp.FontFamily );
            info.AddValue( "FontSize", fontProp.FontSize );
            info.AddValue( "ID", fontProp.ID );
            info.AddValue( "Italic", fontProp.Italic );
            info.AddValue( "Strikeout", fontProp.Strikeout );
            info.AddValue( "Tag", fontProp.Tag );
            info.AddValue( "Underline", fontProp.Underline );
            info.AddValue( "Color", fontProp.Color );
            info.AddValue( "Subscript", fontProp.Subscript );
            info.AddValue( "Superscript", fontProp.Superscript );
        }

        /// <summary>
        /// Populates the specified object with the data from the specified <see cref="SerializationInfo" />.
        /// </summary>
        /// <param name="obj">The object to populate.</param>
        /// <param name="info">The <see cref="SerializationInfo" /> to populate the object from.</param>
        /// <param name="context">The destination from which this deserialization occurs.</param>
        /// <param name="selector">reference to the surrogate selector.</param>
        /// <returns>The populated object.</returns>
        public object SetObjectData( object obj, SerializationInfo info, StreamingContext context, ISurrogateSelector selector )
        {
            LabelProperties.FontProperties fontProp = (LabelProperties.FontProperties)obj;

            // Values are read back as nullable types, so unset properties come back as null.
            fontProp.AllCaps = (bool?)info.GetValue( "AllCaps", typeof( bool? ) );
            fontProp.Bold = (bool?)info.GetValue( "Bold", typeof( bool? ) );
            fontProp.FontFamily = info.GetString( "FontFamily" );
            fontProp.FontSize = (double?)info.GetValue( "FontSize", typeof( double? ) );
            fontProp.ID = (Guid?)info.GetValue( "ID", typeof( Guid? ) );
            fontProp.Italic = (bool?)info.GetValue( "Italic", typeof( bool? ) );
            fontProp.Strikeout = (bool?)info.GetValue( "Strikeout", typeof( bool? ) );
            fontProp.Tag = info.GetValue( "Tag", typeof( object ) );
            fontProp.Underline = (bool?)info.GetValue( "Underline", typeof( bool? ) );
            fontProp.Color = (Color?)info.GetValue( "Color", typeof( Color? ) );
            fontProp.Subscript = (bool?)info.GetValue( "Subscript", typeof( bool? ) );
            fontProp.Superscript = (bool?)info.GetValue( "Superscript", typeof( bool? ) );

            // The streaming context must carry an object array whose first item is the
            // EditorSurface; anything else throws here.
            EditorSurface editorSurface = (EditorSurface)( (object[])( context.Context ) )[0];
            fontProp.SelectionProperties = editorSurface.SelectionProperties;

            if ( this.DeserializeRichTextBoxProperty )
                fontProp.RichTextBox = ( (LabelProperties.SelectionProperties)fontProp.SelectionProperties ).FontProperties.RichTextBox;

            return fontProp;
        }

        #endregion
    }
}
