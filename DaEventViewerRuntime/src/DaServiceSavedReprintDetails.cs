/*
 * Holds what is needed to repeat a saved print: the printer names, the original file name and
 * print time, and named lists of counter schemes keyed by Guid. Serialize and Deserialize are
 * static wrappers that round-trip the JsonProperty-marked properties through Json.NET.
 */
#region

using System;
using System.Collections.Generic;
using Newtonsoft.Json;

#endregion

namespace DaEventViewerRuntime
{
    public class DaServiceSavedReprintDetails
    {
        private const int DaServiceSavedReprintDetailsVersion = 1;
        private static readonly Guid DaServiceSavedReprintDetailsGuid = new Guid("6f7aab13-9a0c-44b9-ab1f-746b2b7e38db");

        private DaServiceSavedReprintDetails()
        {
            Version = DaServiceSavedReprintDetailsVersion;
        }

        public DaServiceSavedReprintDetails(string[] printerNames, string originalFileName, DateTime originalDateTimeOfPrint,
            Dictionary<Guid, List<string>> counterSchemes)
        {
            PrinterNames = printerNames;
            OriginalFileName = originalFileName;
            OriginalDateTimeOfPrint = originalDateTimeOfPrint;
            CounterSchemes = counterSchemes;
        }

        [JsonProperty]
        public int Version { get; private set; }

        [JsonProperty]
        public string[] PrinterNames { get; private set; }

        /// <summary>
        /// Json.NET writes the Guid keys as JSON property names and parses them back to Guid when
        /// reading.
        /// </summary>
        [JsonProperty]
        public Dictionary<Guid, List<string>> CounterSchemes { get; private set; }

        [JsonProperty]
        public string OriginalFileName { get; private set; }

        [JsonProperty]
        public DateTime OriginalDateTimeOfPrint { get; private set; }

        /// <summary>
        /// JsonConvert returns null for the JSON text null and throws on malformed text, so callers
        /// get either an object, null or an exception.
        /// </summary>
        public static DaServiceSavedReprintDetails Deserialize(string json)
        {
            return JsonConvert.DeserializeObject<DaServiceSavedReprintDetails>(json);
        }

        public static string Serialize(DaServiceSavedReprintDetails reprintDetails)
        {
            return JsonConvert.SerializeObject(reprintDetails);
        }
    }
}
