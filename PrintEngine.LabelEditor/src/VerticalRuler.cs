namespace PrintEngine.LabelEditor
{
    /// <summary>
    /// The ruler left of the editor surface (placed by EditorControl.xaml), hosting a
    /// <see cref="VerticalRulerDrawing"/>.
    /// </summary>
    public class VerticalRuler : RulerBase
    {
        internal readonly VerticalRulerDrawing rulerDrawing;

        public VerticalRuler()
            : this(new VerticalRulerDrawing())
        {
        }

        private VerticalRuler(VerticalRulerDrawing drawing)
            : base(drawing, true)
        {
            rulerDrawing = drawing;
        }

        protected override double DrawingOffset
        {
            get { return rulerDrawing.LabelSurfaceTopOffset; }
        }
    }
}
