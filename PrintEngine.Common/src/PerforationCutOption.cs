namespace PrintEngine.Common
{
    /// <summary>This enumeration allow users to configure perforation and cut behavior of printers 
    /// at the end of a single job.</summary>
    public enum PerforationCutOption
    {
        /// <summary>Perforation cut at end of every label row.</summary>
        EndOfLabelRow,
        
        /// <summary>Perforation then cut at the end of the whole job.</summary>
        EndOfJob,
        
        /// <summary>Perforation cuts at indexes, not cut at the end of the job.</summary>
        PerfCutAfterIndexAndPerfCutAtEnd,
        
        /// <summary>Perforation cuts at indexes, and cut at the end of the job.</summary>
        PerfCutAfterIndexAndFullCutAtEnd,
        
        /// <summary>Perforation cuts and cuts at indexes, and cut at the end of the job.</summary>
        PerfCutAndFullCutAfterIndexAndFullCutAtEnd,

        /// <summary>Never cut.</summary>
        Never,

        /// <summary>Other names the print options of the post-print cutters (TORVOVO.Common.Components) use for <see cref="Never"/>: no perforation cut.</summary>
        None = Never,
        NoCutAfterRow = Never
    }
}
