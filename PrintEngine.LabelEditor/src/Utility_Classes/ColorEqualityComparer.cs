#region Namespace Imports
using System.Collections.Generic;
using System.Windows.Media; 
#endregion

namespace PrintEngine.LabelEditor.Utility_Classes
{
    #region Class ColorEqualityComperer
    /// <summary>
    /// Used for allowing color comparisons with a dictionary.
    /// </summary>
    internal sealed class ColorEqualityComparer : IEqualityComparer<Color>
    {
        #region Methods
        #region IEqualityComparer<Color> Members
        #region Equals
        /// <summary>
        /// Checks whether each color is equal to the other by comparing the red, 
        /// green, and blue values, excluding the alpha value.
        /// </summary>
        /// <param name="x">One to compare with.</param>
        /// <param name="y">The other to compare with.</param>
        /// <returns>True if both colors are the same except for the alpha value, false otherwise.</returns>
        public bool Equals(Color x, Color y)
        {
            //White and transparent share the same red, green and blue values,
            //so they are kept apart explicitly.
            if (x == Colors.White && y == Colors.Transparent
                || x == Colors.Transparent && y == Colors.White) return false;
            // Alpha is ignored here, so two colours that differ only in opacity count as equal and
            // land on the same dictionary key.
            if (x.R == y.R && x.G == y.G && x.B == y.B)
                return true;
            return false;
        } 
        #endregion
        #region GetHashCode
        /// <summary>
        /// Hashes the red, green and blue values with a full alpha value.
        /// (White and Transparent keep their own alpha value)
        /// </summary>
        /// <param name="obj">The item to hash.</param>
        /// <returns>A hash code for the specified Color.</returns>
        public int GetHashCode(Color obj)
        {
            // The hash must agree with Equals: colours that Equals treats as equal must hash
            // alike, which is why alpha is pinned to 255 below.
            int hash = 0;
            // White and Transparent keep their real alpha so they hash apart, matching the
            // explicit split in Equals.
            if (obj == Colors.White || obj == Colors.Transparent)
            {
                hash = System.BitConverter.ToInt32(new byte[] { obj.A, obj.R, obj.G, obj.B }, 0);
            }
            else
            {
                // With alpha forced to 255, for example a half-opaque red and an opaque red
                // produce the same four bytes and so the same hash.
                hash = System.BitConverter.ToInt32(new byte[] { 255, obj.R, obj.G, obj.B }, 0);
            }
            return hash;
        } 
        #endregion
        #endregion
        #endregion
    } 
    #endregion
}
