using System ;
using System . Collections . Generic ;
using System . Windows ;
using System . Windows . Automation . Peers ;
using System . Windows . Automation . Provider ;
using PrintEngine . BarcodeLibrary ;

namespace PrintEngine . LabelEditor
{
    /// <summary>
    /// Automation peer for a barcode shape: exposes the Value pattern with the encoded
    /// human-readable text, and adds a child text peer when the barcode shows that text.
    /// </summary>
    public class BarcodeShapeAutomationPeer : ShapeAutomationPeer
    {
        #region properties

        /// <summary>
        /// Gets the shape owner as a strongly typed <see cref="BarcodeShape"/>, so we can
        /// get at details that are relevant for us here.
        /// </summary>
        private BarcodeShape BarcodeShape
        {
            // The cast throws if the owner is not a BarcodeShape; the constructor only accepts
            // one, so this holds while Owner is not replaced.
            get { return ( BarcodeShape ) Owner ; }
        }

        #endregion

        #region constructors

        /// <summary>
        /// Called by constructor to associate owning shape object with <see cref="ShapeAutomationPeer"/>.
        /// In this case, the owner is a <see cref="BarcodeShape"/>.
        /// </summary>
        public BarcodeShapeAutomationPeer ( BarcodeShape shape )
            : base ( shape )
        {
        }

        #endregion

        #region public overrides
        // override even handlers that deal with BarcodeShape
        #region ShapeAutomationPeer overrides

        /// <summary>
        /// Allows a client to read or modify the meaningful data without modifying 
        /// or moving the underlying ContentControl.
        /// </summary>
        /// <returns>AutomationPeer recognized the pattern.</returns>
        public override object GetPattern ( PatternInterface patternInterface )
        {
            //Handles the Pattern events we need (Value) and then passes anything we don't
            // care about to the base AutomationPeer
            if ( patternInterface == PatternInterface.Value ) return this;

            // All patterns other than Value fall through to the base peer unchanged.
            return base.GetPattern ( patternInterface ) ;
        }

        /// <summary>
        /// Returns the string id of the control, which is then used by assistive
        /// technology for reporting.
        /// </summary>
        /// <returns>Name of Barcode Control.</returns>
        protected override string GetNameCore ( )
        {
            //BarcodeShape is the Shape that created this AutomationPeer;
            //get the Value property of the BarcodeShape
            return BarcodeShape.Value ;
        }

        /// <summary>
        /// Get control type
        /// </summary>
        /// <returns>The localized control type of the barcode.</returns>
        protected override string GetLocalizedControlTypeCore ( )
        {
            // Fixed, non-localized string; screen readers announce it as given.
            return "barcode" ;
        }

        /// <summary>
        /// Retrieves the concatenated human-readable component of the shape.
        /// </summary>
        /// <returns>List of peers of the shape.</returns>
        protected override List<AutomationPeer> GetChildrenCore ( )
        {
             // This is the place where human visible portion of a barcode can be accessed.
             // Put them into the data shape tree.
            List<AutomationPeer> listPeers = base.GetChildrenCore ( ) ;

            // Returns an empty string when HumanReadableLocation is None, so no child peer is
            // added in that case.
            string strAutomationHumanReadableText = GetVisibleHumanReadableText();
            if ( !string.IsNullOrWhiteSpace ( strAutomationHumanReadableText ) )
            {
                // Inserted at index 0 so the human-readable text comes before any children the
                // base peer reports.
                listPeers.Insert ( 0, new BarcodeHumanReadableTextAutomationPeer ( this,strAutomationHumanReadableText )) ;
            }

            // The list comes from the base call, so the child peer is added to what the base peer
            // already reports.
            return listPeers ;
        }
        #endregion 

        #endregion

        #region IValueProvider
        // shape data
        // handle events raised by IValueProvider.
        #region wiring overrides
        /// <summary>
        /// Gets the complete set of barcode data as formatted text for the barcode object.
        /// </summary>
        public override string Value
        {
            // This is recomputed on every read, which runs the full adjust, prefix and encode
            // pipeline each time a client queries the value.
            get { return GetFullBarcodeData () ; }
        }

        /// <summary>
        /// Sets value of Value property
        /// </summary>
        /// <param name="value">New text to update shape Value with.</param>
        public override void SetValue ( string value )
        {
            // This writes the raw shape value, while the getter returns the encoded text with
            // check digit, so reading back after a set can give a different string.
            BarcodeShape . Value = value ;
        }
        #endregion
        #endregion

        #region barcode computation methods
        /// <summary>
        /// Encodes the barcode data the same way the barcode renderer does, including the
        /// prefix applied before encoding, and returns the human-readable text with check digit.
        /// Falls back to the shape value if the data cannot be encoded.
        /// </summary>
        private string GetFullBarcodeData ( )
        {
            // The expected failures of adjusting or encoding fall back to the raw shape value,
            // never null; other exception types still propagate to the automation client.
            try
            {
                // Copied into locals because AdjustData takes the algorithm and template by ref
                // and may change them, and the entity must not be altered by this read.
                UDF . CheckDigitAlgorithm checkDigitAlgorithm = BarcodeShape . UdfBarcode . CheckDigitAlgorithm ;
                UDF . PositionPoint humanReadableLocation = BarcodeShape . UdfBarcode . HumanReadableLocation ;
                string barcodeData = BarcodeShape . UdfBarcode . Value ;
                string template = BarcodeShape . UdfBarcode . Template ;

                // An empty template is replaced by the default mask for the barcode type, which
                // depends on where the human-readable text is placed and on the data.
                if ( string . IsNullOrEmpty ( template ) )
                {
                    template = BarcodeProperties . GetDefaultMask ( BarcodeShape . UdfBarcode . BarcodeType,
                                                                   humanReadableLocation,
                                                                   barcodeData ) ;
                }

                // AdjustData may rewrite checkDigitAlgorithm and template through ref; only the
                // returned data is used further on.
                string extractedBarcodeData = BarcodeProperties . AdjustData ( BarcodeShape . UdfBarcode . BarcodeType,
                                                                              ref checkDigitAlgorithm,
                                                                              barcodeData,
                                                                              ref template ) ;

                // Apply the renderer's prefixing before encoding.
                string processed = CommonBarcodeRenderer . GetPrefixedBarcodeValueForEncoding ( BarcodeShape . UdfBarcode,
                                                                                              extractedBarcodeData ) ;

                // Encoding uses the entity's own CheckDigitAlgorithm, not the local copy that
                // AdjustData may have changed.
                return BarcodeEncoder . GetEncoder ( BarcodeShape . UdfBarcode . BarcodeType )
                                      . Encode ( processed, BarcodeShape . UdfBarcode . CheckDigitAlgorithm )
                                      . HumanReadableTextWithCheckDigit ;
            }
            catch ( ArgumentException ) { return BarcodeShape . Value ?? string . Empty ; }
            catch ( InvalidOperationException ) { return BarcodeShape . Value ?? string . Empty ; }
            catch ( NotSupportedException ) { return BarcodeShape . Value ?? string . Empty ; }
            catch ( EncodingException ) { return BarcodeShape . Value ?? string . Empty ; }
            catch ( InvalidStartEndCharactersException ) { return BarcodeShape . Value ?? string . Empty ; }
        }

        /// <summary>
        /// Returns the human-readable text of the barcode, or an empty string when the
        /// barcode has no human-readable text shown (HumanReadableLocation is None).
        /// </summary>
        private string GetVisibleHumanReadableText()
        {
            // None means no text is drawn, so none is exposed to automation either.
            if ( BarcodeShape . UdfBarcode . HumanReadableLocation == UDF . PositionPoint . None )
                return string . Empty ;

            // Otherwise the visible text is the same encoded text that Value returns.
            return GetFullBarcodeData();
        }

        #endregion

        #region Nested type: BarcodeHumanReadableTextAutomationPeer

        /// <summary>
        /// AutomationPeer representing the human-readable text of the barcode,
        /// which is a visual child element of the shape.
        /// </summary>
        private class BarcodeHumanReadableTextAutomationPeer : AutomationPeer, IValueProvider
        {
            /// <summary>
            /// Held only to borrow the owner's bounding rectangle; this peer has no visual element
            /// of its own.
            /// </summary>
            private readonly BarcodeShapeAutomationPeer _ownerPeer ;
            /// <summary>
            /// Snapshot of the text taken when the owner's children were built; it is not refreshed
            /// if the barcode changes later.
            /// </summary>
            private readonly string _text ;

            public BarcodeHumanReadableTextAutomationPeer ( BarcodeShapeAutomationPeer ownerPeer, string text )
            {
                _ownerPeer = ownerPeer ;
                _text = text ;
            }

            /// <summary>
            /// Read-only, which matches SetValue always throwing.
            /// </summary>
            public bool IsReadOnly => true ;
            public string Value => _text ;

            public void SetValue ( string value )
            {
                // Clients must check IsReadOnly first; any write attempt throws.
                throw new InvalidOperationException ( ) ;
            }

            public override object GetPattern ( PatternInterface patternInterface )
            {
                // Value is the only pattern supported; every other request returns null.
                if ( patternInterface == PatternInterface.Value ) return this ;
                return null ;
            }

            protected override string GetAutomationIdCore ( ) => "BarcodeHumanReadableText" ;

            protected override string GetAcceleratorKeyCore ( ) => string . Empty ;

            protected override string GetAccessKeyCore ( ) => string . Empty ;

            /// <summary>
            /// Reuses the whole barcode's rectangle, because the text's own position is not tracked
            /// separately.
            /// </summary>
            protected override Rect GetBoundingRectangleCore ( ) => _ownerPeer . GetBoundingRectangle ( ) ;

            protected override List<AutomationPeer> GetChildrenCore ( ) => new List<AutomationPeer> ( ) ;

            protected override string GetClassNameCore ( ) => "BarcodeHumanReadableText" ;

            protected override Point GetClickablePointCore ( )
            {
                var rect = GetBoundingRectangleCore();
                // NaN for both coordinates signals to UI Automation that no clickable point
                // exists.
                if ( rect . IsEmpty ) return new Point ( double . NaN, double . NaN ) ;
                // Center of the rectangle; for example a rectangle at (10,20) of size 100x40 gives
                // (60,40).
                return new Point ( rect . Left + rect . Width / 2, rect . Top + rect . Height / 2 ) ;
            }

            protected override AutomationControlType GetAutomationControlTypeCore ( ) => AutomationControlType . Text ;

            protected override string GetHelpTextCore ( ) => string . Empty ;

            protected override string GetItemStatusCore ( ) => string . Empty ;

            protected override string GetItemTypeCore ( ) => string . Empty ;

            protected override AutomationPeer GetLabeledByCore ( ) => null ;

            protected override string GetLocalizedControlTypeCore ( ) => "text" ;

            protected override string GetNameCore ( ) => _text ;

            protected override AutomationOrientation GetOrientationCore ( ) => AutomationOrientation . None ;

            protected override bool HasKeyboardFocusCore ( ) => false ;

            protected override bool IsContentElementCore ( ) => true ;

            protected override bool IsControlElementCore ( ) => true ;

            protected override bool IsEnabledCore ( ) => true ;

            protected override bool IsKeyboardFocusableCore ( ) => false ;

            /// <summary>
            /// With no bounding rectangle the element is treated as offscreen.
            /// </summary>
            protected override bool IsOffscreenCore ( ) => GetBoundingRectangleCore() . IsEmpty ;

            protected override bool IsPasswordCore ( ) => false ;

            protected override bool IsRequiredForFormCore ( ) => false ;

            /// <summary>
            /// Intentionally does nothing, since this peer is never keyboard-focusable.
            /// </summary>
            protected override void SetFocusCore ( ) { }
        }

        #endregion
    }
}
