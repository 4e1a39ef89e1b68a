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
        CUT_AT_END_OF_JOB = EndOfJob
    }
}
