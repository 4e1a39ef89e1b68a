/*
 * Holds a print job header as a DataContract and turns it into JSON bytes through the base class's
 * SerializeToJson. Members are written in their Order values; those marked EmitDefaultValue =
 * false are left out when null, 0 or false. The constructor keeps the document count, copies and
 * collate flag only when collate is true, so for uncollated jobs those three stay at their
 * defaults and vanish from the JSON.
 */
using PrintEngine.Serialization;
using System.Runtime.Serialization;

namespace PrintEngine.Printing.Direct
{
    /// <summary>
    ///  Create a class to hold the details of the print job in json format which will be used by the job manager and for post print operations
    /// </summary>
    [DataContract]
    public class JsonPrintJobHeader : SerializedJsonObjectBase<JsonPrintJobHeader>
    {
        [DataMember(Order = 1)]
        public string JobID { get; private set; }
        [DataMember(Order = 2)]
        public string JobName { get; private set; }
        /// <summary>
        /// Null or omitted creator, time and substrate values produce no JSON member at all, rather
        /// than a null member.
        /// </summary>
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
        [DataMember(Order = 11, EmitDefaultValue = false)]
        public string UserPostPrintOperation { get; private set; }
        /// <summary>
        /// Stays 0, and so is omitted, for every job built with collate false, whatever
        /// numberOfDocuments was passed.
        /// </summary>
        [DataMember(Order = 12, EmitDefaultValue = false)]
        public int NumberOfDocuments { get; private set; }
        [DataMember(Order = 13, EmitDefaultValue = false)]
        public int Copies { get; private set; }
        [DataMember(Order = 14, EmitDefaultValue = false)]
        public bool Collate { get; private set; }


        public JsonPrintJobHeader(string jobID, string jobName, string jobCreator, string jobTime, int numberOfPages, string substratePart, string jobType, string jobSource, string printSides, string jobClientId, string userPostPrintOperation, int numberOfDocuments = 0, int copies = 0, bool collate = false)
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
            // Ignoring numberOfDocuments and copies unless collating keeps the three
            // collate-related members together: either all present or all defaulted.
            if (collate == true)
            {
                NumberOfDocuments = numberOfDocuments;
                Copies = copies;
                Collate = collate;
            }
        }
        /// <summary>
        /// serialize to json string.
        /// </summary>
        /// <returns></returns>
        public byte[] Serialize()
        {
            // Passes this instance to the generic base serializer typed on JsonPrintJobHeader, so
            // the attributes above decide the output.
            return SerializeToJson(this);
        }
    }
}
