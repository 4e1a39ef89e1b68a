// Written for the build: the tags of the cut options (CuttingOption) and of the post-print
// accessory options (PostPrintAccessoryOption) that CuttingOptionMapper maps to localized text.
namespace TORVOVO.Common.Components.Controls.PrintControl
{
    public enum CuttingOptionTags
    {
        CUT_END_OF_LABEL,
        CUT_END_OF_JOB,
        CUT_END_OF_SET,
        CUT_NEVER
    }

    public enum PostPrintOptionTags
    {
        TEAR_OFF,
        PEEL_AND_PRESENT_MANUAL,
        PEEL_AND_PRESENT_AUTO,
        INTERNAL_REWIND,
        AUTO_CUTTER,
        PERF_CUTTER,
        CUT_END_OF_LABEL,
        CUT_END_OF_JOB,
        CUT_NEVER,
        CUT_AFTER_SETTING,
        PERF_END_OF_JOB,
        PERF_AFTER_SETTING,
        PERF_AND_CUT_AFTER_SETTING,
        PERFCUT_END_OF_JOB,
        PERFCUT_AFTER_SETTING,
        PERF_CUT_AND_CUT_AFTER_SETTING
    }
}
