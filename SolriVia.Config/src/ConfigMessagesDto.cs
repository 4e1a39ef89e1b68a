/*
 * A list of message strings whose Clone builds a new list; string.Clone returns the same instance,
 * so entries are shared and nulls kept.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SolriVia.Config
{
    public class ConfigMessagesDto : List<string>, ICloneable
    {
        public ConfigMessagesDto Clone()
        {
            var clone = new ConfigMessagesDto();
            clone.AddRange( this.Select(s => s?.Clone() as string));
            return clone;
        }

        object ICloneable.Clone()
        {
            return Clone();
        }
    }
}
