namespace PrintEngine.LabelEditor
{
    /// <summary>
    /// The ruler above the editor surface (placed by EditorControl.xaml), hosting a
    /// <see cref="HorizontalRulerDrawing"/>.
    /// </summary>
    public class HorizontalRuler : RulerBase
    {
        internal readonly HorizontalRulerDrawing rulerDrawing;

        public HorizontalRuler()
            : this(new HorizontalRulerDrawing())
        {
        }

        private HorizontalRuler(HorizontalRulerDrawing drawing)
            : base(drawing, false)
        {
            rulerDrawing = drawing;
        }

        protected override double DrawingOffset
        {
            get { return rulerDrawing.LabelSurfaceLeftOffset; }
        }
    }
}
