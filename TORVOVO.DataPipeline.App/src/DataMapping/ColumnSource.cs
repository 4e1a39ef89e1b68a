using System;
using System.Linq;
using System.Runtime.CompilerServices;

namespace TORVOVO.DataPipeline.App.DataMapping
{
    /// <summary>
    /// A data column that is configured to get data from an external data file
    /// </summary>
    public class ColumnSource : ICloneable
    {
        /// <summary>
        /// The 1-based index into the columns as it came down
        /// from Mapping Tool. It is formatted as a column header
        /// such as "AA" (at index 27) or "D" at index 4. This is for UI purposes.
        /// The actual data column index is determined by the Mapping Tool itself.
        /// </summary>
        public string IndexString { get; set; }

        /// <summary>
        /// This will naturally be empty for row mode mappings but may be populated for column mode mappings
        /// </summary>
        public int Index { get; set; }

        public string Name { get; set; }

        #region Equality related

        /// <summary>
        /// Name compares without regard to case or culture. Index must match exactly.
        /// </summary>
        protected bool Equals(ColumnSource other)
        {
            return string.Equals(Name, other.Name, StringComparison.InvariantCultureIgnoreCase) 
                && Index == other.Index;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // The exact runtime types must match, so a subclass instance never equals a base
            // instance.
            return obj.GetType() == this.GetType() && Equals((ColumnSource)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Example: Name null and Index 4 give 0*397 ^ 4 = 4. Unchecked lets the multiply
                // wrap instead of throwing.
                return ((Name != null ? StringComparer.InvariantCultureIgnoreCase.GetHashCode(Name) : 0)*397) ^ Index;
            }
        }

        /// <summary>
        /// Copies all three properties into a new instance. The strings are shared references,
        /// which is harmless because strings are immutable.
        /// </summary>
        public ColumnSource Clone()
        {
            return new ColumnSource() 
                { 
                    Index = this.Index, 
                    IndexString = this.IndexString, 
                    Name = this.Name 
                };
        }

        /// <summary>
        /// This member is required by the ICloneable interface
        /// </summary>
        object ICloneable.Clone()
        {
            return this.Clone();
        }
        
        public static bool operator ==(ColumnSource x, ColumnSource y)
        {
            // handles perhaps the rarest case of both x == null && y == null
            if(ReferenceEquals(x, y))
            {
                return true;
            }

            // This uses object.Equals rather than == so it does not call this operator again and
            // recurse.
            if (Equals(x, null) || Equals(y, null))
            {
                return false;
            }

            // Both sides are non-null here, so this goes to the member-wise Equals.
            return x.Equals(y);
        }

        public static bool operator !=(ColumnSource x, ColumnSource y)
        {
            return !(x == y);
        }

        #endregion

    }
}
