using System ;
using System . Diagnostics . CodeAnalysis ;
using System . IO ;
using System . Security . Cryptography ;
using System . Windows ;
using System . Windows . Automation;
using System . Windows . Automation . Peers ;
using System . Windows . Automation . Provider ;
using PrintEngine.UDF;

namespace PrintEngine . LabelEditor
{
    /// <summary>
    /// Automation peer for an image shape: read-only Value pattern holding an image hash or a
    /// vector file path.
    /// </summary>
    public class ImageShapeAutomationPeer : ShapeAutomationPeer
    {
        #region properties

        /// <summary>
        /// Gets the shape owner as a strongly typed <see cref="ImageShape"/>, so we can
        /// get at details that are relevant for us here.
        /// </summary>
        private ImageShape ImageShape
        {
            get { return ( ImageShape ) Owner ; }
        }

        #endregion

        #region constructors

        /// <summary>
        /// Called by constructor to associate owning shape object with <see cref="ShapeAutomationPeer"/>.
        /// In this case, the owner is an <see cref="ImageShape"/>.
        /// </summary>
        public ImageShapeAutomationPeer ( ImageShape shape )
            : base ( shape )
        {
        }

        #endregion

        #region public overrides
        #region ShapeAutomationPeer overrides corrects

        /// <summary>
        /// Get control type
        /// </summary>
        /// <returns>The localized control type of the image.</returns>
        protected override string GetLocalizedControlTypeCore ( )
        {
            return "image" ;

        }

        /// <summary>
        /// Get control type
        /// </summary>
        /// <returns>AutomationControlType.Image.</returns>
        protected override AutomationControlType GetAutomationControlTypeCore ( )
        {

            return AutomationControlType . Image ;

        }
        #endregion

        #region Wiring overrides

        /// <summary>
        /// Returns the automation name of the image shape. Falls back to the Value
        /// (image hash or file path), then the automation id, then the class name.
        /// </summary>
        protected override string GetNameCore ( )
        {
            // Name set on the shape itself
            string name = System.Windows.Automation.AutomationProperties . GetName ( ImageShape ) ;

            // AutomationName dynamic property
            if ( string . IsNullOrWhiteSpace ( name ) )
            {
                // Used only when no automation name is set on the element itself.
                var shape = ImageShape . LabelEntity as EntityWithDynamicProperties;
                if ( shape != null && shape . ContainsStringPropertyKey("AutomationName") )
                {
                    name = shape . GetStringProperty ( "AutomationName" ) ;
                }
            }

            // Order of precedence: element name, then the AutomationName property, then Value,
            // then the automation id, then the class name.
            if ( ! string . IsNullOrWhiteSpace(name) )
                return name;

            // Fall back to Value (image hash or file path)
            if ( !string . IsNullOrWhiteSpace ( Value ) )
                return Value;

            // AutomationId fallback
            string autoId = GetAutomationIdCore ( ) ;
            if ( !string . IsNullOrWhiteSpace ( autoId ) )
                return autoId;

            return GetClassNameCore();
        }

        /// <summary>
        /// Image shapes are read-only through the Value pattern.
        /// </summary>
        public override bool IsReadOnly => true ;

        /// <summary>
        /// Value = Base64 SHA-1 hash of the ImageDataStream for UDF images,
        /// or the FilePath for vector images.
        /// </summary>
        public override string Value
        {
            // Can return an empty string when there is no image data, when both sources are null,
            // or when reading the stream fails.
            get
            {
                try
                {
                    string hash = string . Empty ;
                    // Raster image data takes priority; the vector file path is used only when
                    // UdfImage is null.
                    if ( ImageShape . UdfImage != null )
                    {
                        if ( ImageShape . UdfImage . ImageDataStream != null )
                        {
                            // Rewinds the stream so the hash always covers the whole image. The
                            // position is left at the end afterwards, so other readers need to
                            // seek before reading.
                            ImageShape . UdfImage . ImageDataStream . Seek ( 0, SeekOrigin . Begin );
                            using ( var sha1 = new SHA1CryptoServiceProvider ( ) )
                            {
                                // Identical image bytes give the same value, so test tools can
                                // compare images through it.
                                hash = Convert . ToBase64String ( sha1 . ComputeHash ( ImageShape . UdfImage . ImageDataStream ) ) ;
                            }
                        }
                    }
                    else if ( ImageShape . PolyPolyLineEntityVectorObject != null )
                    {
                        hash = ImageShape . PolyPolyLineEntityVectorObject . FilePath ;
                    }
                    return hash ;
                }
                catch ( IOException ) { return string . Empty ; }
                catch ( ObjectDisposedException ) { return string . Empty ; }
            }
        }

        /// <summary>
        /// Exposes the Value pattern; other patterns are handled by the base peer.
        /// </summary>
        public override object GetPattern ( PatternInterface patternInterface )
        {
            // Value is the only pattern handled here; all others go to the base peer.
            if ( patternInterface == PatternInterface . Value )
            {
                return this ;
            }

            return base . GetPattern ( patternInterface ) ;
        }

        #endregion 
        #endregion 

    }
}
