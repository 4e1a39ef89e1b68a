// Mono only (built by the test projects with mcs, never compiled into the tests): Mono has no
// PresentationCore, yet every cell of a UdfDataTable is a RichTextDocument, whose font and
// alignment fields are of PresentationCore types. This facade holds just those types so that the
// documents can be created under Mono; nothing here draws or decodes. It carries WPF's public key
// (delay-signed), taken from Mono's WindowsBase, which shares it. The label editor's, the common
// components' and the UDF tests use it too (label objects, whose colours are Colors); as WPF's,
// Color is not serializable. The printing tests use it for the direct print processor (its render
// data holds a RenderTargetBitmap). The preview tests use it for the SVG export (a polyline
// shape's FillRule).
using System.Reflection;
[assembly: AssemblyVersion("4.0.0.0")]

namespace System.Windows
{
    public enum TextAlignment { Left, Right, Center, Justify }

    public enum BaselineAlignment { Top, Center, Bottom, Baseline, TextTop, TextBottom, Subscript, Superscript }
}

namespace System.Windows.Media
{
    public enum FillRule { EvenOdd, Nonzero }

    public struct Color : IEquatable<Color>
    {
        public byte A { get; set; }
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }

        public static Color FromArgb(byte a, byte r, byte g, byte b)
        {
            return new Color { A = a, R = r, G = g, B = b };
        }

        public bool Equals(Color other)
        {
            return A == other.A && R == other.R && G == other.G && B == other.B;
        }

        public override bool Equals(object obj)
        {
            return obj is Color other && Equals(other);
        }

        public override int GetHashCode()
        {
            return (A << 24) | (R << 16) | (G << 8) | B;
        }

        public static bool operator ==(Color left, Color right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(Color left, Color right)
        {
            return !left.Equals(right);
        }
    }

    public static class Colors
    {
        public static Color Black
        {
            get { return Color.FromArgb(255, 0, 0, 0); }
        }

        public static Color White
        {
            get { return Color.FromArgb(255, 255, 255, 255); }
        }

        public static Color Transparent
        {
            get { return Color.FromArgb(0, 255, 255, 255); }
        }
    }
}

namespace System.Windows.Media
{
    public abstract class ImageSource
    {
    }
}

namespace System.Windows.Media.Imaging
{
    public enum BitmapCacheOption { Default, OnLoad }

    public abstract class BitmapSource : ImageSource
    {
    }

    public class RenderTargetBitmap : BitmapSource
    {
    }

    /// <summary>
    /// Decodes nothing: EndInit throws NotSupportedException, as WPF does for an image it cannot
    /// decode (Mono's WindowsBase would not freeze a decoded one either).
    /// </summary>
    public class BitmapImage : BitmapSource
    {
        public IO.Stream StreamSource { get; set; }
        public BitmapCacheOption CacheOption { get; set; }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
            throw new NotSupportedException("No WPF image decoder under Mono.");
        }
    }
}
