// Stand-in for MaterialDesignThemes.Wpf's PackIcon (the package is not served here): a small icon
// that draws its Kind with lines in its Foreground brush. Only the kinds the code names are drawn.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("http://materialdesigninxaml.net/winfx/xaml/themes", "MaterialDesignThemes.Wpf")]

namespace MaterialDesignThemes.Wpf
{
    public enum PackIconKind
    {
        ChevronDown,
        Close,
    }

    public class PackIcon : Control
    {
        public static readonly DependencyProperty KindProperty = DependencyProperty.Register(
            nameof(Kind), typeof(PackIconKind), typeof(PackIcon),
            new FrameworkPropertyMetadata(PackIconKind.ChevronDown, FrameworkPropertyMetadataOptions.AffectsRender));

        static PackIcon()
        {
            WidthProperty.OverrideMetadata(typeof(PackIcon), new FrameworkPropertyMetadata(16.0));
            HeightProperty.OverrideMetadata(typeof(PackIcon), new FrameworkPropertyMetadata(16.0));
        }

        public PackIconKind Kind
        {
            get { return (PackIconKind)GetValue(KindProperty); }
            set { SetValue(KindProperty, value); }
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            var pen = new Pen(Foreground ?? Brushes.Black, 2);
            double w = ActualWidth, h = ActualHeight;
            switch (Kind)
            {
                case PackIconKind.ChevronDown:
                    drawingContext.DrawLine(pen, new Point(w * 0.2, h * 0.35), new Point(w * 0.5, h * 0.65));
                    drawingContext.DrawLine(pen, new Point(w * 0.5, h * 0.65), new Point(w * 0.8, h * 0.35));
                    break;
                case PackIconKind.Close:
                    drawingContext.DrawLine(pen, new Point(w * 0.25, h * 0.25), new Point(w * 0.75, h * 0.75));
                    drawingContext.DrawLine(pen, new Point(w * 0.75, h * 0.25), new Point(w * 0.25, h * 0.75));
                    break;
            }
        }
    }
}
