namespace PrintEngine.Common
{
    /// <summary>
    /// Describes the behavior of peel off mode at the end of job when the label taken sensor is present.
    /// </summary>
    public enum EndOfJobPeelWithLabelTakenSensor
    {
        /// <summary>
        /// Peel off label at the end of the job, the next label must be manually taken to begin a new job.
        /// </summary>
        PeelPresentWithManualNextLabel,

        /// <summary>
        /// Peel off label at the end of the job, the next label is automatically advanced to the peel position.
        /// </summary>
        PeelPresentWithAutoNextLabel,

        /// <summary>
        /// Printing with internal rewind, no label taken required.
        /// </summary>
        PrintWithInternalRewind,

        /// <summary>
        /// Printing without internal rewind, no label taken required.
        /// </summary>
        PrintWithoutInternalRewind
    }
}
