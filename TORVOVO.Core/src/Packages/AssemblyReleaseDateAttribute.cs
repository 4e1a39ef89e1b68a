/*
 * Assembly-level attribute that carries a release date as an unparsed string; the parameterless
 * constructor stores an empty string.
 */
using System;

namespace TORVOVO.Core.Packages
{
    [AttributeUsage(AttributeTargets.Assembly)]
    public class AssemblyReleaseDateAttribute : Attribute
    {
        public string ReleaseDate { get; set; }

        public AssemblyReleaseDateAttribute(string datetime)
        {
            ReleaseDate = datetime;
        }

        public AssemblyReleaseDateAttribute()
            : this(string.Empty)
        {
        }
    }
}
