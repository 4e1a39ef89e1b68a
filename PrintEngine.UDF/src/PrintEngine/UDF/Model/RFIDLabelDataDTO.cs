using System;

namespace PrintEngine.UDF
{
    /// <summary>
    /// RFID tag data of one label (EPC and user memory, passwords, locks), saved in the UDF
    /// application data (LabelContentRfidData) and handed to the print processors.
    /// </summary>
    [Serializable]
    public class RFIDLabelDataDTO
    {
        public string EpcData { get; set; }
        public string UserData { get; set; }
        public string AccessPassword { get; set; }
        public bool AppliesToAllTagsAccessPW { get; set; }
        public bool AppliesToAllTagsKillPW { get; set; }
        public bool AppliesToAllTagsPrevPW { get; set; }
        public bool DisableKillPassword { get; set; }
        public string KillPassword { get; set; }
        public string PreviousPassword { get; set; }
        public string EpcInputDataType { get; set; }
        public string UserInputDataType { get; set; }
        public string EPCLockType { get; set; }
        public string UserMemoryLockType { get; set; }
        public string ReservedMemoryLockType { get; set; }
        public string EpcSegments { get; set; }
        public string UserSegments { get; set; }
        public string EpcSourceType { get; set; }
        public string UserMemorySourceType { get; set; }

        public RFIDLabelDataDTO Clone()
        {
            return (RFIDLabelDataDTO)MemberwiseClone();
        }
    }
}
