// Written for the build: which scheme files the load-scheme window lists (LoadSchemeViewModel).
using System;

namespace TORVOVO.Common.Components.Schemes
{
    [Flags]
    public enum SchemeFilter
    {
        SequenceSchemes = 1,
        ImportSchemes = 2,
        All = SequenceSchemes | ImportSchemes
    }
}
