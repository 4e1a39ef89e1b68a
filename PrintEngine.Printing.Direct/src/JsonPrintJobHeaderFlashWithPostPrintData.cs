using PrintEngine.Serialization;
using System.Runtime.Serialization;

namespace PrintEngine.Printing.Direct
{
    /// <summary>
    ///  Create a class to hold the details of the print job in json format which will be used by the job manager and for post print operations
    /// </summary>
    [DataContract]
    public class JsonPrintJobHeaderFlashWithPostPrintData : SerializedJsonObjectBase<JsonPrintJobHeaderFlashWithPostPrintData>
    {
        /// <summary>
        /// Members carry no EmitDefaultValue setting, so every key including nulls and zeros is
        /// written in this fixed order.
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
        [DataMember(Order = 11)]
        public int PrintStyle { get; private set; }
        [DataMember(Order = 12)]
        public int PrintSpeed { get; private set; }
        /// <summary>
        /// Filled from the printEnergy argument, so the JSON key name differs from the constructor
        /// parameter.
        /// </summary>
        [DataMember(Order = 13)]
        public int PrintDensity { get; private set; }
        [DataMember(Order = 14)]
        public string UserPostPrintOperation { get; private set; }
        [DataMember(Order = 15)]
        public int NumberOfDocuments { get; private set; }
        [DataMember(Order = 16)]
        public int Copies { get; private set; }
        [DataMember(Order = 17)]
        public bool Collate { get; private set; }
        /// <summary>
        /// Serialized last as member 18; new members need higher Order values to keep existing
        /// positions.
        /// </summary>
        [DataMember(Order = 18)]
        public bool HasRfidOperations { get; private set; }
        /// <summary>
        ///  Construct object for the flash print header which has post print actions defined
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
        /// <param name="printSpeed"></param>
        /// <param name="printEnergy"></param>
        /// <param name="printStyle"></param>
        /// <param name="userPostPrintOperation"></param>
        /// <param name="hasRfidOperations"></param>
        public JsonPrintJobHeaderFlashWithPostPrintData(string jobID, string jobName, string jobCreator, string jobTime, int numberOfPages, string substratePart, string jobType, string jobSource, string printSides, string jobClientId, int printSpeed, int printEnergy, int printStyle, string userPostPrintOperation, int numberOfDocuments , int copies,bool collate, bool hasRfidOperations)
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
            // The argument order is printSpeed, printEnergy, printStyle, unlike the member order
            // of style, speed, density; callers passing positionally must follow the parameter
            // list.
            PrintStyle = printStyle;
            // Energy is stored and emitted as PrintDensity.
            PrintDensity = printEnergy;
            PrintSpeed = printSpeed;
            UserPostPrintOperation = userPostPrintOperation;
            // Unlike the plain header, these values are kept whether or not collate is set.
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
