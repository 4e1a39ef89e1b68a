/*
 * Event data carrying a value's old and new state, with both properties still settable afterwards.
 */
#region Using declarations

using System;

#endregion Using declarations

namespace TORVOVO.Presentation;

public class ValueChangedEventArgs<T> : EventArgs
{
    public ValueChangedEventArgs(T oldValue, T newValue)
    {
        OldValue = oldValue;
        NewValue = newValue;
    }

    public T OldValue { get; set; }
    public T NewValue { get; set; }
}
