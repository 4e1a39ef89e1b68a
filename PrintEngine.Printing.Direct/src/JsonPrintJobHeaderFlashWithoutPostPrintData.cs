using PrintEngine.Serialization;
using System.Runtime.Serialization;

namespace PrintEngine.Printing.Direct
{
    /// <summary>
    ///  Create a class to hold the details of the print job in json format which will be used by the job manager and for post print operations
    /// </summary>
    [DataContract]
    public class JsonPrintJobHeaderFlashWithoutPostPrintData : SerializedJsonObjectBase<JsonPrintJobHeaderFlashWithoutPostPrintData>
    {
        /// <summary>
        /// Every member is always emitted, including null strings and zero counts, since none sets
        /// EmitDefaultValue false.
        /// </summary>
        [DataMember(Order = 1)]
        public string JobID { get; private set; }
        [DataMember(Order = 2)]
        public string JobName { get; private set; }
        [DataMember(Order = 3, EmitDefaultValue = false)]
        public string JobCreator { get; private set; }
        [DataMember(Order = 4, EmitDefaultValue = false)]
        public string JobTime { get; private set; }
        [DataMember(Order = 5)]
        public int NumberOfPages { get; private set; }
        [DataMember(Order = 6, EmitDefaultValue = false)]
        public string SubstratePart { get; private set; }
        [DataMember(Order = 7)]
        public string JobType { get; private set; }
        [DataMember(Order = 8)]
        public string JobSource { get; private set; }
        [DataMember(Order = 9)]
        public string PrintSides { get; private set; }
        [DataMember(Order = 10)]
        public string JobClientId { get; private set; }
        /// <summary>
        /// Always written here, even when null, while the plain header omits it when null.
        /// </summary>
        [DataMember(Order = 11)]
        public string UserPostPrintOperation { get; private set; }
        [DataMember(Order = 12)]
        public int NumberOfDocuments { get; private set; }
        [DataMember(Order = 13)]
        public int Copies { get; private set; }
        [DataMember(Order = 14)]
        public bool Collate { get; private set; }
        /// <summary>
        /// Member 15 is last; this header has no style, speed or density members.
        /// </summary>
        [DataMember(Order = 15)]
        public bool HasRfidOperations { get; private set; }
        /// <summary>
        ///  Construct object for the flash print header which has no post print actions defined
        /// </summary>
        /// <param name="jobID"></param>
        /// <param name="jobName"></param>
        /// <param name="jobCreator"></param>
        /// <param name="jobTime"></param>
        /// <param name="numberOfPages"></param>
        /// <param name="substratePart"></param>
        /// <param name="jobType"></param>
        /// <param name="jobSource"></param>
        /// <param name="printSides"></param>
        /// <param name="jobClientId"></param>
        /// <param name="userPostPrintOperation"></param>
        /// <param name="hasRfidOperations"></param>
        public JsonPrintJobHeaderFlashWithoutPostPrintData(string jobID, string jobName, string jobCreator, string jobTime, int numberOfPages, string substratePart, string jobType, string jobSource, string printSides, string jobClientId, string userPostPrintOperation, int numberOfDocuments, int copies,bool collate, bool hasRfidOperations)
        {
            JobID = jobID;
            JobName = jobName;
            JobCreator = jobCreator;
            JobTime = jobTime;
            NumberOfPages = numberOfPages;
            SubstratePart = substratePart;
            JobType = jobType;
            JobSource = jobSource;
            PrintSides = printSides;
            JobClientId = jobClientId;
            UserPostPrintOperation = userPostPrintOperation;
            // Stored as given regardless of collate, unlike the plain header which zeroes them
            // when not collating.
            NumberOfDocuments = numberOfDocuments;
            Copies = copies;
            Collate = collate;
            HasRfidOperations = hasRfidOperations;
        }
        /// <summary>
        /// serialize to json string.
        /// </summary>
        /// <returns></returns>
        public byte[] Serialize()
        {
            return SerializeToJson(this);
        }
    }
}
