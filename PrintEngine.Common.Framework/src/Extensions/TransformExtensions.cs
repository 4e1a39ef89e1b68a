/*
 * Transforms each point of the list in place and replaces every entry, so the list must allow
 * indexed writes; an empty list is left untouched.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace PrintEngine.Common.Framework.Extensions
{
    public static class TransformExtensions
    {
        public static void TransformPoints(this Transform transform, IList<Point> pts)
        {
            for (var i = 0; i < pts.Count; i++)
            {
                pts[i] = transform.Transform(pts[i]);
            }
        }
    }
}
