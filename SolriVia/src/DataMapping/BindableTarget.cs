/*
 * Defines an abstract mapping target identified by a non-blank string key; equality, hashing and
 * both operators compare that key ignoring case under the invariant culture. Clone makes a
 * memberwise copy that keeps the subclass type.
 */
using System;
using SimpleChannels.Utilities;

namespace SolriVia.DataMapping
{
    public abstract class BindableTarget : ICloneable
    {
        private readonly string _key;

        protected BindableTarget( string key )
        {
            ThrowIf.Argument.IsNullOrWhitespace( key , "key" );

            _key = key;
        }

        public string Key
        {
            get { return _key; }
        }

        public bool Equals( BindableTarget other )
        {
            // Keys "Sku" and "SKU" compare equal here, and this overload does not check the
            // runtime type, so two different subclasses with the same key are equal through it.
            return other != null && string.Equals( Key , other.Key , StringComparison.InvariantCultureIgnoreCase );
        }

        public override bool Equals( object obj )
        {
            if ( obj == null )
                return false;

            if ( ReferenceEquals( this , obj ) )
                return true;

            // The exact-type check keeps targets of different subclasses with the same key unequal
            // through this overload.
            return obj.GetType() == GetType() && Equals( (BindableTarget) obj );
        }

        public override int GetHashCode()
        {
            // The hash ignores case like Equals, so equal keys differing in case hash alike in
            // dictionaries or sets.
            return Key == null ? 0 : StringComparer.InvariantCultureIgnoreCase.GetHashCode( Key );
        }

        public static bool operator ==( BindableTarget x , BindableTarget y )
        {
            if ( ReferenceEquals( x , y ) )
                return true;

            if ( ReferenceEquals( x , null ) || ReferenceEquals( y , null ) )
                return false;

            // This binds to Equals(BindableTarget), so == ignores the subclass type, unlike
            // Equals(object).
            return x.Equals( y );
        }

        public static bool operator !=( BindableTarget x , BindableTarget y )
        {
            return !( x == y );
        }

        public BindableTarget Clone()
        {
            // MemberwiseClone keeps the runtime subclass and copies the key reference, which is
            // enough because strings are immutable.
            return (BindableTarget)MemberwiseClone();
        }

        object ICloneable.Clone()
        {
            return Clone();
        }
    }
}
