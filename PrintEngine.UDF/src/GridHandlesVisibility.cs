/*
 * Bit flags choosing which grid edges show handles; the combined members are ORs of the single
 * edges.
 */
namespace PrintEngine.UDF;

using System;

[Flags]
public enum GridHandlesVisibility
{
    None = 0,
    Left = 1,
    Right = 2,
    Top = 4,
    Bottom = 8,
    LeftAndRight = Left | Right,
    TopAndBottom = Top | Bottom,
    All = LeftAndRight | TopAndBottom
}
