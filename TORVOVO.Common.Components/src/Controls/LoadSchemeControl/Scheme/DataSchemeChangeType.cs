using System;

namespace TORVOVO.Common.Components.Controls.LoadSchemeControl.Scheme
{
    /// <summary>
    /// What changed in a data import scheme (DataSchemeChangeEventArgs).
    /// </summary>
    [Flags]
    public enum DataSchemeChangeType
    {
        Data = 1
    }
}
