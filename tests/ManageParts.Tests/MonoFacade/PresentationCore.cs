// Mono only (built by the test project with mcs as PresentationCore, never compiled into the tests):
// Mono has no WPF, and the import dialog's content (a UserControl) is the type argument of the
// import's progress dialog. This facade holds just the base types of that chain so that the type
// loads, and the colour type that the parts database's colour classes hold (the service locator
// reads their members when it hands the database out); nothing here draws. It carries WPF's public key (delay-signed), taken from Mono's WindowsBase,
// which shares it.
using System.Reflection;
[assembly: AssemblyVersion("4.0.0.0")]

namespace System.Windows.Media
{
    public abstract class Visual : System.Windows.DependencyObject
    {
    }

    [Serializable]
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

        public static Color FromRgb(byte r, byte g, byte b)
        {
            return FromArgb(255, r, g, b);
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
}

namespace System.Windows
{
    public class UIElement : System.Windows.Media.Visual
    {
    }
}
