// Written for the build: the label pattern's order and sequence placement, as the label pattern
// controls, their converters and the data scheme loader use them.
namespace TORVOVO.Common.Components
{
    /// <summary>The order in which data fills the labels of a sheet.</summary>
    public enum LabelOrderType
    {
        OverThenDown = 0,
        DownThenOver = 1,

        /// <summary>The converter's name for OverThenDown.</summary>
        OverDown = OverThenDown,
    }

    /// <summary>Which labels receive the next value of a sequence.</summary>
    public enum SequencePlacementType
    {
        EveryLabel = 0,
        EveryOtherLabel = 1,
        Other = 2,
    }
}
