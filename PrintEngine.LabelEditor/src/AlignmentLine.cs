namespace PrintEngine.LabelEditor
{
    using PrintEngine.UDF;
    using PrintEngine.UI.Common.Utils;
    using System.Windows;
    using System.Windows.Media;

    /// <summary>
    /// This class represents a dashed alignment line drawn on the editor surface.
    /// </summary>
    public class AlignmentLine : UIElement
    {
        #region Fields (4)

        private double _startX;
        private double _startY;
        private double _endX;
        private double _endY;
        #endregion Fields

        #region Constructors (1)

        /// <summary>
        /// Initializes a new instance of the <see cref="AlignmentLine" /> class.
        /// </summary>
        /// <param name="startX">X start point</param>
        /// <param name="startY">Y start point</param>
        /// <param name="endX">X end point</param>
        /// <param name="endY">Y end point</param>
        public AlignmentLine(double startX, double startY, double endX, double endY)
        {
            _startX = startX;
            _startY = startY;
            _endX = endX;
            _endY = endY;
        }

        #endregion Constructors

        #region Methods (1)

        // Protected Methods (1) 
        /// <summary>
        /// English: Called to instruct this value to be rendered into a drawing context
        /// Polish: Wywoyawany aby wartosc zostala wykorzystana i wyrenderowana w kontekscie rysowania
        /// </summary>
        /// <param name="drawingContext">The context that will be used to draw the bitmap</param>
        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            // Collapsed or hidden lines draw nothing even if a render pass happens.
            if (this.Visibility == Visibility.Visible)
            {
                // A thin blue dashed pen; the end points are fixed at construction and are not
                // changed afterwards.
                Pen alignPen = new Pen(Brushes.Blue, 0.8);
                alignPen.DashStyle = DashStyles.Dash;
                drawingContext.DrawLine(alignPen, new Point(this._startX, this._startY), new Point(this._endX, this._endY));
            }
        }

        #endregion Methods
    }
}
