namespace PrintEngine.Common
{
    /// <summary>This enumeration allow users to configure cut behavior of printers 
    /// at the end of a single job.</summary>
    public enum EndOfJobCutOption
    {
        /// <summary>Cut at the end of every label</summary>
        EndOfLabel,
        /// <summary>Cut at the end of the job</summary>
        EndOfJob,
        /// <summary>Never cut</summary>
        Never,
        /// <summary>Cut after print the current index</summary>
        CutAfterIndex,
        /// <summary>Perforation cut at the end of the job</summary>
        PerfEndOfJob,
        /// <summary>Perforation cut at current index</summary>
        PerfAfterIndex,
        /// <summary>Perforation cut after current index and cut at the end of the job</summary>
        PerfAndCutAfterIndexes,
        /// <summary>Cut after each media (per-printer registry setting, code 0)</summary>
        CUT_AFTER_EACH_MEDIA,
        /// <summary>Registry-setting name of <see cref="EndOfLabel"/> (code 1)</summary>
        CUT_AFTER_EACH_LABEL = EndOfLabel,
        /// <summary>Registry-setting name of <see cref="EndOfJob"/> (code 2)</summary>
        CUT_AT_END_OF_JOB = EndOfJob,

        /// <summary>Perforation cut (cut partly through) at the end of the job</summary>
        PerfCutEndOfJob = CUT_AFTER_EACH_MEDIA + 1,
        /// <summary>Perforation cut after the current index</summary>
        PerfCutAfterIndex,

        // Choices only some printers offer.
        /// <summary>Cut after every even row</summary>
        CutAfterEvenRows,
        /// <summary>Cut the label only (not the liner)</summary>
        LabelOnly,
        /// <summary>Cut after the last copy and after each label</summary>
        CutAfterLastCopyAndEachLabel,
        /// <summary>Cut after the last copy and after each copy</summary>
        CutAfterLastCopyAndEachCopy,
        /// <summary>Cut before printing (a tear-off printer)</summary>
        PreCut,
        /// <summary>No cut: the label is torn off</summary>
        TearOff,
        /// <summary>The perforator marks the labels</summary>
        Perforator,
        /// <summary>Cut at the start of the job</summary>
        CutAtStart,
        /// <summary>Cut after every ulticket (a set of layouts)</summary>
        CutAfterEveryUlticket,
        /// <summary>Cut after each label</summary>
        CutAfter,
        /// <summary>Cut before each label</summary>
        CutBefore,
        /// <summary>Cut before and after each label</summary>
        CutBeforeAndAfter,
        /// <summary>No cut at the end of the page</summary>
        NonEndOfPage,
        /// <summary>Cut path along X travel, over several pages</summary>
        XTravel,
        /// <summary>Cut path along Y travel, over several pages</summary>
        YTravel,
        /// <summary>Cut at the end of the substrate (two-sided jobs)</summary>
        EndOfSubstrate,
        /// <summary>The job feeds off the end of the substrate</summary>
        OffEnd,
        /// <summary>Wrap-label printer: wrap after each row</summary>
        WrapAfterRow,
        /// <summary>Wrap-label printer: flag, wrap, and wrap after the set</summary>
        FlagWrapAndWrapAfterSet,
        /// <summary>Wrap-label printer: flag, wrap, and wrap after the row</summary>
        FlagWrapAndWrapAfterRow,
        /// <summary>Wrap-label printer: perforate</summary>
        Perforate,
        /// <summary>Wrap-label printer: perforate after each row</summary>
        PerforateAfterRow,

        // Other names the callers (printer families) use for the same choices.
        None = Never,
        NeverCut = Never,
        NoCut = Never,
        NoAutoCut = Never,
        CUT_NEVER = Never,
        CutAtEndOfLabel = EndOfLabel,
        CutAfterLabel = EndOfLabel,
        CutAfterEachLabel = EndOfLabel,
        CutBetween = EndOfLabel,
        EveryLabel = EndOfLabel,
        CUT_END_OF_LABEL = EndOfLabel,
        CutAfterEveryLayout = EndOfLabel,
        FeedAndCut = EndOfLabel,
        Wrap = EndOfLabel,
        CutAtEndOfJob = EndOfJob,
        CutAfterJob = EndOfJob,
        CutAtEnd = EndOfJob,
        CutAfterLastCopy = EndOfJob,
        CUT_END_OF_JOB = EndOfJob,
        CutOnly = EndOfJob,
        FlagAndWrap = EndOfJob,
        CutAfterSet = CutAfterIndex,
        CUT_AFTER_SET = CutAfterIndex,
        CUT_END_OF_SET = CutAfterIndex,
        CutAfterRowInterval = CutAfterIndex,
        PERF_END_OF_JOB = PerfEndOfJob,
        PERF_AFTER_SET = PerfAfterIndex,
        PerforateAfterRowInterval = PerfAfterIndex,
        PERF_AND_CUT_AFTER_SET = PerfAndCutAfterIndexes,
        CutAfterSetAndPerfCutAfterSet = PerfAndCutAfterIndexes,
        CutAndPerforateAfterRowInterval = PerfAndCutAfterIndexes,
        PERFCUT_END_OF_JOB = PerfCutEndOfJob,
        PerfCutAtEnd = PerfCutEndOfJob,
        PerforationCut = PerfCutEndOfJob,
        PERFCUT_AFTER_SET = PerfCutAfterIndex,
        PerfCutAfterSet = PerfCutAfterIndex
    }
}
