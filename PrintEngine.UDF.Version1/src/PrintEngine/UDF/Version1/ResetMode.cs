namespace PrintEngine.UDF.Version1
{
    /// <summary>
    /// Describes the reset behavior at the beginning of each 'for' cycle with non-zero step.
    /// </summary>
    public enum ResetMode
    {
        /// <summary>
        /// Getting the end position at the last item of a for (end of the list).
        /// </summary>
        EndVal = 0,

        /// <summary>
        /// Getting end position only when the monitored editable elements start new strings.
        /// </summary>
        MonitoredChanged = 1
    }
}
