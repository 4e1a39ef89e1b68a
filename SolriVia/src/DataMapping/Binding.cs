/*
 * Pairs a column source with a bindable target; equality and hashing combine both sides, and Clone
 * copies each side through its own Clone.
 */
using System;

namespace SolriVia.DataMapping
{
    public class Binding : ICloneable
    {
        private readonly ColumnSource _source;
        private readonly BindableTarget _target;

        public Binding( ColumnSource source , BindableTarget target )
        {

            _source = source;
            _target = target;
        }

        public BindableTarget Target
        {
            get { return _target; }
        }

        public ColumnSource Source
        {
            get { return _source; }
        }

        protected bool Equals( Binding other )
        {
            // Static object.Equals handles null on either side before calling each member's
            // Equals(object); other itself must be non-null, which the public Equals ensures.
            return Equals( _source , other._source ) && Equals( _target , other._target );
        }

        public override bool Equals( object obj )
        {
            if ( obj == null )
                return false;

            if ( ReferenceEquals( this , obj ) )
                return true;

            return obj.GetType() == GetType() && Equals( (Binding) obj );
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Multiplying the source hash by 397 before the XOR makes the two sides contribute
                // asymmetrically; a null member hashes as 0.
                return ( ( _source != null ? _source.GetHashCode() : 0 ) * 397 ) ^ ( _target != null ? _target.GetHashCode() : 0 );
            }
        }

        public Binding Clone()
        {
            // Unlike Equals and GetHashCode, this dereferences both members, so it needs both to
            // be non-null.
            return new Binding( Source.Clone() , Target.Clone() );
        }

        object ICloneable.Clone()
        {
            return Clone();
        }
    }
}
