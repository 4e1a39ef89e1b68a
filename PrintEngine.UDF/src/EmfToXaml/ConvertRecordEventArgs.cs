using System;

namespace EmfToXaml
{
    /// <summary>
    /// Data of the event raised before a metafile record is converted (see BeforeConvertRecordEventHandler).
    /// </summary>
    public class BeforeConvertRecordEventArgs : EventArgs
    {
    }

    /// <summary>
    /// Data of the event raised after a metafile record has been converted (see AfterConvertRecordEventHandler).
    /// </summary>
    public class AfterConvertRecordEventArgs : EventArgs
    {
    }
}
