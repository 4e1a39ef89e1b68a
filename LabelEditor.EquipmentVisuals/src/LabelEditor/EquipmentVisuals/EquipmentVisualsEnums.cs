using System;

namespace LabelEditor.EquipmentVisuals
{
    // The settings enums of the equipment visuals. They are stored in the entity's dynamic
    // properties as their int values (GradientScalePropertyAdapter), so the member order is kept.

    /// <summary>How the end of a gradient scale is found: a fixed interval between marks, or an ending value.</summary>
    public enum EndingType
    {
        Interval,
        Value,
        // The scale ends where its interval count gives out (auto), or at a share of the length.
        Auto,
        Ratio,
        // The equipment-visual shapes' name for Value.
        EndingValue = Value
    }

    /// <summary>Font size of the scale numbers: worked out from the mark spacing, or set by the user.</summary>
    public enum FontSizeType
    {
        Automatic,
        Custom,
        // The equipment-visual shapes' names for Automatic and Custom.
        Calculated = Automatic,
        FixedSize = Custom
    }

    /// <summary>Direction in which the scale numbers count up.</summary>
    public enum NumberingDirection
    {
        LeftToRight,
        RightToLeft
    }

    /// <summary>Tick marks all of one height, or alternating two or three heights.</summary>
    public enum TickMarkHeight
    {
        Equal,
        TwoHeights,
        ThreeHeights
    }

    /// <summary>Direction in which the scale numbers are written.</summary>
    public enum Orientation
    {
        Horizontal,
        Vertical
    }

    /// <summary>Sides of a shape that get the cut overlap (BuilderHelper.GetCutOverlapBorder).</summary>
    [Flags]
    public enum OverlapPlacement
    {
        BorderNone = 0,
        BorderTop = 1,
        BorderBottom = 2,
        BorderLeft = 4,
        BorderRight = 8,
        All = BorderTop | BorderBottom | BorderLeft | BorderRight
    }
}
