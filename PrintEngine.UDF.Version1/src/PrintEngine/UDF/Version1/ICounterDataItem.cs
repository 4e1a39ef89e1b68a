using System.ComponentModel;
using System.Windows;


namespace PrintEngine.UDF.Version1
{
    /// <summary>
    /// Contract for a counter data item. Its start, step, bounds and base sequence control how
    /// values advance.
    /// </summary>
    public interface ICounterDataItem : IDataItem
    {
        object StartData { get; set; }
        int StepValue { get; set; }
        int ProcessFrequency { get; set; }
        /// <summary>
        /// The number of times the counter as been incremented since it was last added to/updated in labels
        /// </summary>
        int QtySinceLastProcess { get; set; }
        CountMode CountModeValue { get; set; }
        ResetMode ResetModeValue { get; set; }
        IDataItem CountMonitorSource { get; set; }
        IDataItem ResetMonitorSource { get; set; }
        BaseType BaseTypeValue { get; set; }
        string BaseSequence { get; set; }
        string MinimumValue { get; set; }
        string MaximumValue { get; set; }        

        event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Reports whether the base settings are valid.
        /// </summary>
        bool IsBaseValid();        
    }
}
