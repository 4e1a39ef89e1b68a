namespace PrintEngine.Common
{
    /// <summary>
    /// Describes the behavior of peel off mode at the end of job when the label taken sensor is not present.
    /// </summary>
    public enum EndOfJobPeelWithoutLabelTakenSensor
    {
        /// <summary>
        /// Peel off label at the end of the job, the next label is automatically advanced to the peel position.
        /// The next job will be only started after the previous label is taken.
        /// </summary>
        PeelPresentWithManualNextLabel,

        /// <summary>
        /// Printing with internal rewind.
        /// </summary>
        PrintWithInternalRewind,

        /// <summary>
        /// Printing without internal rewind, the printing will wait until the previous label is taken and then will print the new job.
        /// </summary>
        PrintWithoutInternalRewind
    }
}
