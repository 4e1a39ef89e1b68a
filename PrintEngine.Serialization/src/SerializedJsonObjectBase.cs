using System.Runtime.Serialization;

namespace PrintEngine.Serialization
{
    /// <summary>
    /// The JSON helper of the print-job records: the shared one of ME.MonitoringEngineShared
    /// (SerializeToJson, DeserializeFromJson) under the name the printing code uses.
    /// </summary>
    [DataContract]
    public class SerializedJsonObjectBase<T> : ME.MonitoringEngineShared.SerializedJsonObjectBase<T>
    {
    }
}
