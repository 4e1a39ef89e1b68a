/*
 * Plain data pairing a cut-at-end flag for small labels with its message.
 */
namespace TORVOVO.Common.Components
{
    public class ResultForCutOption
    {
        public bool IsCutAtEndOfJobSinceLabelTooSmall { get; set; }
        public string CutAtEndOfLabelErrorMessage { get; set; }
    }
}
