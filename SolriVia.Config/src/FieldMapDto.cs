/*
 * Describes field mappings as a list of bindings, each with Source, Index and Target.
 * FieldMapDto.Clone copies every binding into a new list, so editing the clone leaves the original
 * untouched.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SolriVia.Config
{
    public class BindingDto : ICloneable
    {
        public string Source { get; set; }

        public int Index { get; set; }

        public string Target { get; set; }

        public BindingDto Clone()
        {
            return (BindingDto)this.MemberwiseClone();
        }

        object ICloneable.Clone()
        {
            return this.Clone();
        }
    }

    public class FieldMapDto : List<BindingDto>, ICloneable
    {
        public FieldMapDto Clone()
        {
            var clone = new FieldMapDto();
            // A null entry in the list makes this throw NullReferenceException.
            clone.AddRange(this.Select(b => b.Clone()));
            return clone;
        }

        object ICloneable.Clone()
        {
            return Clone();
        }
    }
}
