/*
 * Describes a source column by name and index, compared by name ignoring case under the invariant
 * culture plus exact index, with matching hash, operators and a field-by-field Clone.
 */
using System;

namespace SolriVia.DataMapping
{
    public class ColumnSource : ICloneable
    {
        public string Name { get; set; }
        public int Index { get; set; }

        protected bool Equals( ColumnSource other )
        {
            // Both parts must match: "Qty"/2 equals "QTY"/2 but not "Qty"/3. Only the public
            // Equals calls this, after ruling out null.
            return string.Equals( Name , other.Name , StringComparison.InvariantCultureIgnoreCase ) && Index == other.Index;
        }

        public override bool Equals( object obj )
        {
            if ( obj == null )
                return false;

            if ( ReferenceEquals( this , obj ) )
                return true;

            // Requires the exact runtime type, so a derived column source never equals a base
            // instance with the same fields.
            return obj.GetType() == GetType() && Equals( (ColumnSource) obj );
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Name hashing ignores case like Equals, so "Qty"/0 and "qty"/0 hash alike.
                return ( ( Name != null ? StringComparer.InvariantCultureIgnoreCase.GetHashCode( Name ) : 0 ) * 397 ) ^ Index;
            }
        }

        public ColumnSource Clone()
        {
            // Name is an immutable string and Index an int, so copying them yields an independent
            // copy.
            return new ColumnSource()
            {
                Index = Index ,
                Name = Name ,
            };
        }

        object ICloneable.Clone()
        {
            return Clone();
        }

        public   static  bool operator ==( ColumnSource x , ColumnSource y )
        {
            if ( ReferenceEquals( x , y ) )
                return true;

            if ( ReferenceEquals( x , null ) || ReferenceEquals( y , null ) )
                return false;

            return x.Equals( y );
        }

        public static  bool operator !=( ColumnSource x , ColumnSource y )
        {
            return !( x == y );
        }
    }
}
