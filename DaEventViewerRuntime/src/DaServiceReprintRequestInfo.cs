/*
 * Carries the identifiers, reprint index and code, channel, printer name and print time of one
 * reprint request. Serialize and Deserialize are static wrappers over Json.NET's JsonConvert, so
 * the JSON form covers exactly the properties marked JsonProperty.
 */
#region

using System;
using Newtonsoft.Json;

#endregion

namespace DaEventViewerRuntime
{
    public class DaServiceReprintRequestInfo
    {
        private const int DaServiceReprintRequestInfoVersion = 1;
        private static readonly Guid DaServiceReprintInfoGuid = new Guid("95facdb6-da22-4528-a23a-a2a5261e7582");

        /// <summary>
        /// Sets Version to the format constant; the public constructor does not assign Version, so
        /// objects built through it hold 0 there.
        /// </summary>
        private DaServiceReprintRequestInfo()
        {
            Version = DaServiceReprintRequestInfoVersion;
        }

        public DaServiceReprintRequestInfo(Guid reprintGuid, uint reprintIndex, string reprintCode, uint channelNumber, Guid channelGuid,
            string printerName, DateTime dateTimeOfPrint)
        {
            ReprintGuid = reprintGuid;
            ReprintIndex = reprintIndex;
            ReprintCode = reprintCode;
            ChannelNumber = channelNumber;
            ChannelGuid = channelGuid;
            PrinterName = printerName;
            DateTimeOfPrint = dateTimeOfPrint;
        }

        /// <summary>
        /// JsonProperty lets Json.NET read and write these properties even though their setters are
        /// private.
        /// </summary>
        [JsonProperty]
        public Guid ReprintGuid { get; private set; }

        /// <summary>
        /// ReprintCode is the only property with a public setter, so it alone can change after
        /// construction.
        /// </summary>
        [JsonProperty]
        public string ReprintCode { get; set; }

        [JsonProperty]
        public uint ChannelNumber { get; private set; }

        [JsonProperty]
        public Guid ChannelGuid { get; private set; }

        [JsonProperty]
        public uint ReprintIndex { get; private set; }

        [JsonProperty]
        public string PrinterName { get; private set; }

        [JsonProperty]
        public int Version { get; private set; }

        [JsonProperty]
        public DateTime DateTimeOfPrint { get; private set; }

        public static DaServiceReprintRequestInfo Deserialize(string json)
        {
            return JsonConvert.DeserializeObject<DaServiceReprintRequestInfo>(json);
        }

        public static string Serialize(DaServiceReprintRequestInfo reprintInfo)
        {
            return JsonConvert.SerializeObject(reprintInfo);
        }
    }
}
