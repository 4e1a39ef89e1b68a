using System ;
using System . Windows ;
using System . Windows . Automation;
using System . Windows . Automation . Peers ;
using System . Windows . Automation . Provider ;
using System.Windows.Threading;
using PrintEngine.UDF;

namespace PrintEngine . LabelEditor
{
    /// <summary>
    /// Automation peer for a rich-text shape: exposes the Value pattern for plain text and the Text
    /// pattern through a FlowDocument.
    /// </summary>
    public class RichTextShapeAutomationPeer : ShapeAutomationPeer
    {
        #region properties

        /// <summary>
        /// Gets the shape owner as a strongly typed <see cref="RichTextShape"/>, so we can
        /// get at details that are relevant for us here.
        /// </summary>
        private RichTextShape RichTextShape
        {
            get { return ( RichTextShape ) Owner ; }
        }

        #endregion

        #region constructors

        /// <summary>
        /// Called by constructor to associate owning shape obect with <see cref="ShapeAutomationPeer"/>.
        /// In this case, the owner is a <see cref="RichTextShape"/>.
        /// </summary>
        public RichTextShapeAutomationPeer ( RichTextShape shape )
            : base ( shape )
        {
        }

        #endregion

        #region public overrides
        #region ShapeAutomationPeer overrides 
        /// <summary>
        /// Get control type
        /// </summary>
        /// <returns>The localized control type of the text.</returns>
        protected override string GetLocalizedControlTypeCore ( )
        {

            return "text" ;
        }

        /// <summary>
        /// Get control Type
        /// </summary>
        /// <returns>AutomationControlType.Text.</returns>
        protected override AutomationControlType GetAutomationControlTypeCore ( )
        {

            return AutomationControlType . Text ;
        }

        /// <summary>
        /// Allows a client to read or modify the meaningful data without modifying
        /// or moving the underlying ContentControl.
        /// </summary>
        /// <returns>AutomationPeer recognized the pattern</returns>
        public override object GetPattern ( PatternInterface patternInterface )
        {
            //Handles the Pattern events we need (Value) and then passes anything we don't
            // care about to the base AutomationPeer
            if ( patternInterface == PatternInterface . Value )
            {
                return this ;
            }

            if ( patternInterface == PatternInterface . Text )
            {
                // A new FlowDocument and peer are built for each Text pattern request, so the
                // result is a snapshot of the text at that moment.
                AutomationPeer contentelementpeer = ContentElementAutomationPeer . CreatePeerForElement ( RichTextShape . Value . ToFlowDocument ( ) ) ;

                // Events are routed to this peer so clients link them to the shape and not to the
                // temporary document.
                contentelementpeer.EventsSource = this;

                return contentelementpeer.GetPattern ( PatternInterface . Text ) ;
            }

            return base . GetPattern ( patternInterface ) ;
        }

        /// <summary>
        /// Returns the string id of the control, which is then used by assistive
        /// technology for reporting.
        /// </summary>
        /// <returns>Name of Rich Text Control.</returns>
        protected override string GetNameCore ( )
        {
            //RichTextShape is the Shape that created this AutomationPeer;
            //get the Value property of the RichTextShape
            string name = AutomationProperties . GetName ( RichTextShape ) ;
            // The AutomationProperties name takes precedence; the AutomationName dynamic property
            // is used only when that name is blank.
            var shape = RichTextShape.LabelEntity as EntityWithDynamicProperties;

            if ( string . IsNullOrWhiteSpace ( name ) && shape != null && shape . ContainsStringPropertyKey ( "AutomationName" ) )
            {
                name = shape . GetStringProperty ( "AutomationName" ) ;
            }

            if ( ! string . IsNullOrWhiteSpace(name) )
                return name;

            // The final fallback is the plain text, which can itself be empty.
            return Value;
        }

        #endregion 
        #endregion 

        #region IValueProvider
        // shape data
        // handle events raised by IValueProvider.
        #region wiring overrides

        /// <param name="value">Non-null value to set.</param>
        /// <summary>
        /// Sets the value of a {@see RichTextShape}.
        /// </summary>
        public override void SetValue ( string value )
        {
            // The text is changed immediately, but the redraw is queued on the dispatcher and
            // happens after this call returns.
            RichTextShape . Value . Text = value ;
            Dispatcher . BeginInvoke ( new Action ( ( ) => RichTextShape . InvalidateVisual ( ) ) ) ;
        }

        /// <summary>
        /// Gets the value of a {@see RichTextShape}.
        /// </summary>
        public override string Value
        {
            get { return RichTextShape . Value . Text ; }
        }
        #endregion 

        #endregion
    }
}
