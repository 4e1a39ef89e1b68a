// Written for the build: what each print engine version of the printer supports, as read from
// AEPPSupport\printengine_version_features.json by AEPPSupportHelper (DataContractJsonSerializer: the
// JSON names are the member names), and the parsed form that the helper checks labels against.
using System.Collections.Generic;
using System.Runtime.Serialization;
using PrintEngine.UDF;

namespace TORVOVO.Common.Components.AEPPSupport
{
    [DataContract]
    public class AEPPPrintEngineVersionsInfo
    {
        [DataMember]
        public List<AEPPPrintEngineFeatures> AEPPPrintEngineVersions { get; set; }
    }

    /// <summary>One version's entry in the JSON file.</summary>
    [DataContract]
    public class AEPPPrintEngineFeatures
    {
        [DataMember]
        public string aeppPrintEngineVersion { get; set; }

        /// <summary>Entity type names the version can't print.</summary>
        [DataMember]
        public List<string> missingEntities { get; set; }

        /// <summary>Graphic files the version can't print.</summary>
        [DataMember]
        public List<string> unsupportedSVGFiles { get; set; }

        /// <summary>BarcodeType names the version prints.</summary>
        [DataMember]
        public List<string> supportedSymbologies { get; set; }
    }

    /// <summary>One version's features, parsed.</summary>
    public class AEPPPrintEngineFeatureVersion
    {
        public double AeppPrintEngineVersion { get; set; }

        public List<string> UnsupportedEntityNames { get; set; }

        public List<string> UnsupportedSVGFiles { get; set; }

        public List<BarcodeType> SupportedSymbologies { get; set; }
    }
}
