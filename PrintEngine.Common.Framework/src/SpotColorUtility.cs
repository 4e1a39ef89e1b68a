/*
 * Converts colours between two forms through two fixed lookup tables. MapBack turns a listed
 * opaque colour into its stored counterpart with alpha 0, and Map turns a listed colour, whether
 * its alpha is 0 or 255, into an opaque colour. A colour that is not in a table comes back
 * unchanged. The two tables are not inverses of each other, because several keys of _map share one
 * result.
 */
using System;
using System.Linq;
using System.Windows.Media;

namespace PrintEngine.Common.Framework
{
    public static class SpotColorUtility
    {
        /// <summary>
        /// Every key here has alpha 255 and every value has alpha 0. A lookup matches all four
        /// channels, so the same RGB at a lower alpha is not found.
        /// </summary>
        private static readonly Tuple<Color, Color>[] _mapBack = new Tuple<Color, Color>[]
        {
            new Tuple<Color, Color>(Color.FromArgb(255, 200, 31, 31), Color.FromArgb(0, 190, 16, 20)),
            new Tuple<Color, Color>(Color.FromArgb(255, 60, 132, 52), Color.FromArgb(0, 0, 128, 0)),
            new Tuple<Color, Color>(Color.FromArgb(255, 27, 53, 143), Color.FromArgb(0, 0, 80, 131)),
            
            new Tuple<Color, Color>(Color.FromArgb(255, 255, 0, 255), Color.FromArgb(0, 208, 68, 128)),
            new Tuple<Color, Color>(Color.FromArgb(255, 255, 100, 0), Color.FromArgb(0, 255, 100, 0)),
            new Tuple<Color, Color>(Color.FromArgb(255, 255, 205, 0), Color.FromArgb(0, 255, 205, 0)),

            // Make sure these are last, in case there are other black colors in use
            new Tuple<Color, Color>(Color.FromArgb(255, 0, 0, 0), Color.FromArgb(0, 0, 0, 0)),
        };
        public static bool CanMapBack(Color src)
        {
            // True only when a key matches exactly, alpha included.
            return _mapBack.Any(m => Color.Equals(m.Item1, src));
        }

        public static Color MapBack(Color src)
        {
            // Single throws if two entries share a key, so keys must stay unique. For example,
            // (255,200,31,31) gives (0,190,16,20).
            return CanMapBack(src) == false
                ? src
                : _mapBack.Where(m => Color.Equals(m.Item1, src)).Single().Item2;
        }


        /// <summary>
        /// Most colours appear twice as keys, at alpha 255 and at alpha 0, so either form maps to
        /// the same opaque colour. The last three have only the alpha 0 form, so (255,255,100,0) is
        /// not a key and passes through unchanged.
        /// </summary>
        private static readonly Tuple<Color, Color>[] _map = new Tuple<Color, Color>[]
        {
            // The first two keys are not 1:1 map.
            new Tuple<Color, Color>(Color.FromArgb(255, 190, 16, 20), Color.FromArgb(255, 200, 31, 31)),
            new Tuple<Color, Color>(Color.FromArgb(  0, 190, 16, 20), Color.FromArgb(255, 200, 31, 31)),

            new Tuple<Color, Color>(Color.FromArgb(255, 159, 27, 41), Color.FromArgb(255, 200, 31, 31)),
            new Tuple<Color, Color>(Color.FromArgb(  0, 159, 27, 41), Color.FromArgb(255, 200, 31, 31)),

            new Tuple<Color, Color>(Color.FromArgb(255, 0, 128, 0), Color.FromArgb(255, 60, 132, 52)),
            new Tuple<Color, Color>(Color.FromArgb(  0, 0, 128, 0), Color.FromArgb(255, 60, 132, 52)),

            new Tuple<Color, Color>(Color.FromArgb(255, 0, 80, 131), Color.FromArgb(255, 27, 53, 143)),
            new Tuple<Color, Color>(Color.FromArgb(  0, 0, 80, 131), Color.FromArgb(255, 27, 53, 143)),

            new Tuple<Color, Color>(Color.FromArgb(255, 208,  68, 128), Color.FromArgb(255, 255, 0, 255)),
            new Tuple<Color, Color>(Color.FromArgb(  0, 208,  68, 128), Color.FromArgb(255, 255, 0, 255)),

            new Tuple<Color, Color>(Color.FromArgb(255, 193,  45, 119), Color.FromArgb(255, 255, 0, 255)),
            new Tuple<Color, Color>(Color.FromArgb(  0, 193,  45, 119), Color.FromArgb(255, 255, 0, 255)),

            
            new Tuple<Color, Color>(Color.FromArgb(  0, 255, 100, 0), Color.FromArgb(255, 255, 100, 0)),

            new Tuple<Color, Color>(Color.FromArgb(  0, 255, 205, 0), Color.FromArgb(255, 255, 205, 0)),

            new Tuple<Color, Color>(Color.FromArgb(  0, 0, 0, 0), Color.FromArgb(255, 0, 0, 0)),
        };

        public static bool CanMap(Color src)
        {
            // Like CanMapBack, this needs an exact four-channel match against the _map keys.
            return _map.Any(m => Color.Equals(m.Item1, src));
        }

        public static Color Map(Color src)
        {
            // As a round trip, MapBack of (255,200,31,31) gives (0,190,16,20), and Map of that
            // gives (255,200,31,31) again. Map of (255,159,27,41) also gives (255,200,31,31), but
            // MapBack of that is (0,190,16,20), not the starting colour.
            return CanMap(src) == false
                ? src
                : _map.Where(m => Color.Equals(m.Item1, src)).Single().Item2;
        }
    }
}
