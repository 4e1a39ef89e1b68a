/*
 * Carries a file location and two refresh flags, one for refreshing data when the file is opened
 * and one for refreshing it before printing. All three values are set once in the constructor and
 * exposed as read-only properties.
 */
using System;

namespace TORVOVO.CommonData
{

    /// <summary>
    /// Arguments for an Excel refresh options change.
    /// </summary>
    [Serializable]
    public sealed class ExcelRefreshOptionsChangedEventArgs : EventArgs
    {
        public ExcelRefreshOptionsChangedEventArgs(string fileLocation, bool refreshDataWhenOpened,
            bool refreshDataBeforePrinted)
        {
            FileLocation = fileLocation;
            RefreshDataWhenOpened = refreshDataWhenOpened;
            RefreshDataBeforePrinted = refreshDataBeforePrinted;
        }


        public string FileLocation { get; }
        public bool RefreshDataWhenOpened { get; }
        public bool RefreshDataBeforePrinted { get; }
    }
}
