/*
 * Data contracts that describe one print job page as JSON. JsonPrintJobPage holds the job identity
 * and label size and builds its own JsonPages, which holds lists of bitmap layers, pre-print
 * operations, post-print operations, an optional list of RFID operations and an optional preview.
 * Callers create the page, add items to the lists under Pages, then call Serialize, which hands
 * the page to SerializeToJson from the base class. DataMember Order fixes member order in the
 * output, and EmitDefaultValue = false leaves a member out when it holds its type's default. Two
 * static classes hold string constants named after RFID commands and locations.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using PrintEngine.Serialization;

namespace PE.Printing.Direct
{
    /// <summary>
    /// Every property but Pages has a private setter, so these values are fixed once the
    /// constructor runs.
    /// </summary>
    [DataContract]
    public class JsonPrintJobPage : SerializedJsonObjectBase<JsonPrintJobPage>
    {
        [DataMember(Order = 1)]
        public string PrintFileName { get; private set; }

        [DataMember(Order = 2)]
        public string JobID { get; private set; }

        [DataMember(Order = 3)]
        public int PageNumber { get; private set; }

        [DataMember(Order = 4)]
        public int LabelWidth { get; private set; }

        [DataMember(Order = 5)]
        public int LabelHeight { get; private set; }

        /// <summary>
        /// Code in the same assembly can replace the whole Pages object, not just add to its lists.
        /// </summary>
        [DataMember(Order = 6)]
        public JsonPages Pages { get; internal set; }

        /// <summary>
        /// With createRfidPage at its default of false, Pages.RfidOperations stays null and is left
        /// out of the JSON.
        /// </summary>
        public JsonPrintJobPage(
            string printFileName,
            string jobID,
            int pageNumber,
            int labelWidth,
            int labelHeight,
            bool createRfidPage = false)
        {
            PrintFileName = printFileName;
            JobID = jobID;
            PageNumber = pageNumber;
            LabelWidth = labelWidth;
            LabelHeight = labelHeight;
            Pages = new JsonPages(createRfidPage);
        }

        public byte[] Serialize()
        {
            // The base class does the serialization; this wrapper only passes this instance to it.
            return SerializeToJson(this);
        }
    }

    [DataContract]
    public class JsonPages : SerializedJsonObjectBase<JsonPages>
    {
        [DataMember(Order = 1)]
        public List<JsonLayer> Layers { get; internal set; }

        [DataMember(Order = 2)]
        public List<JsonPrePrintOperation> PrePrintOperations { get; internal set; }

        /// <summary>
        /// EmitDefaultValue = false only drops null, and the constructor always creates this list,
        /// so an empty list still appears in the output.
        /// </summary>
        [DataMember(Order = 3, EmitDefaultValue = false)]
        public List<JsonPostPrintOperation> PostPrintOperations { get; internal set; }

        [DataMember(Order = 4, EmitDefaultValue = false)]
        public List<JsonRfidOperation> RfidOperations { get; internal set; }

        /// <summary>
        /// No constructor sets this, so it stays null and is left out unless assigned.
        /// </summary>
        [DataMember(EmitDefaultValue = false, Order = 5)]
        public PagePreview PagePreview { get; internal set; }

        public JsonPages(bool includeRfid)
        {
            Layers = new List<JsonLayer>();
            PrePrintOperations = new List<JsonPrePrintOperation>();
            PostPrintOperations = new List<JsonPostPrintOperation>();
            // Null means the RFID key is absent from the output; an empty list from includeRfid =
            // true still appears.
            RfidOperations = includeRfid ? new List<JsonRfidOperation>() : null;
        }
    }

    [DataContract]
    public class JsonLayer : SerializedJsonObjectBase<JsonLayer>
    {
        [DataMember(Order = 1)]
        public string Bitmap { get; private set; }

        [DataMember(Order = 2)]
        public string Compression { get; private set; }

        /// <summary>
        /// A null colour is left out, while Bitmap and Compression are written even when null.
        /// </summary>
        [DataMember(EmitDefaultValue = false, Order = 3)]
        public JsonColor Color { get; private set; }

        public JsonLayer(JsonColor colorRgb, string bitmap, string compression)
        {
            Color = colorRgb;
            Bitmap = bitmap;
            Compression = compression;
        }
    }

    [DataContract]
    public class JsonColor : SerializedJsonObjectBase<JsonLayer>
    {
        /// <summary>
        /// Channels are stored as given with no range check, so new JsonColor(255, 0, 0) writes Red
        /// 255, Green 0, Blue 0.
        /// </summary>
        public JsonColor(int red, int green, int blue)
        {
            Red = red;
            Green = green;
            Blue = blue;
        }

        [DataMember(Order = 1)]
        public int Red { get; private set; }

        [DataMember(Order = 2)]
        public int Green { get; private set; }

        [DataMember(Order = 3)]
        public int Blue { get; private set; }
    }


    [DataContract]
    public class JsonPrePrintOperation : SerializedJsonObjectBase<JsonPrePrintOperation>
    {
        [DataMember(EmitDefaultValue = false, Order = 1)]
        public string SetQualityMode { get; private set; }

        /// <summary>
        /// With the default null mode, the operation carries no members at all.
        /// </summary>
        public JsonPrePrintOperation(string setQualityMode = null)
        {
            SetQualityMode = setQualityMode;
        }
    }

    [DataContract]
    public class JsonPostPrintOperation : SerializedJsonObjectBase<JsonPostPrintOperation>
    {
        /// <summary>
        /// Every member here shares Order 1, and DataContract ordering then sorts members that
        /// share an Order by name.
        /// </summary>
        [DataMember(EmitDefaultValue = false, Order = 1)]
        public string Cut { get; private set; }

        [DataMember(EmitDefaultValue = false, Order = 1)]
        public string Flag { get; private set; }

        [DataMember(EmitDefaultValue = false, Order = 1)]
        public string Wrap { get; private set; }

        [DataMember(EmitDefaultValue = false, Order = 1)]
        public string Separator { get; private set; }

        [DataMember(EmitDefaultValue = false, Order = 1)]
        public IEnumerable<string> XYCuts { get; private set; }

        [DataMember(EmitDefaultValue = false, Order = 1)]
        public string Tear { get; private set; }

        [DataMember(EmitDefaultValue = false, Order = 1)]
        public string Peel { get; private set; }

        [DataMember(EmitDefaultValue = false, Order = 1)]
        public string Rewind { get; private set; }

        [DataMember(EmitDefaultValue = false, Order = 1)]
        public string SetByPrinter { get; private set; }

        /// <summary>
        /// Every argument is optional and defaults to null, so a caller names only the ones it
        /// needs; for example passing only cut writes only Cut and leaves all other members out.
        /// </summary>
        public JsonPostPrintOperation(
            string cut = null,
            string flag = null,
            string wrap = null,
            string separator = null,
            IEnumerable<string> xycut = null,
            string tear = null,
            string peel = null,
            string rewind = null,
            string setByPrinter = null
            )
        {
            Cut = cut;
            Flag = flag;
            Wrap = wrap;
            Separator = separator;
            XYCuts = xycut;
            Tear = tear;
            Peel = peel;
            Rewind = rewind;
            SetByPrinter = setByPrinter;
        }
    }

    [DataContract]
    public class JsonRfidOperation : SerializedJsonObjectBase<JsonRfidOperation>
    {
        [DataMember(EmitDefaultValue = false, Order = 1)]
        public string Command { get; private set; }

        [DataMember(EmitDefaultValue = false, Order = 2)]
        public string Location { get; private set; }

        [DataMember(EmitDefaultValue = false, Order = 3)]
        public string Data { get; private set; }

        /// <summary>
        /// Nullable so that 0 is still written; only null is left out.
        /// </summary>
        [DataMember(EmitDefaultValue = false, Order = 4)]
        public int? Value { get; private set; }

        [DataMember(EmitDefaultValue = false, Order = 5)]
        public string Compression { get; private set; }

        /// <summary>
        /// Password is not nullable, so a value of 0, the constructor default, is left out of the
        /// output.
        /// </summary>
        [DataMember(EmitDefaultValue = false, Order = 6)]
        public uint Password { get; private set; }

        [DataMember(EmitDefaultValue = false, Order = 7)]
        public int? Offset { get; private set; }

        [DataMember(EmitDefaultValue = false, Order = 8)]
        public int? NumberOfBlocks { get; private set; }

        /// <summary>
        /// Value comes last in the parameter list although it is fourth in output order, so
        /// positional callers must supply it after numberOfBlocks.
        /// </summary>
        public JsonRfidOperation(
            string command = null,
            string location = null,
            string data = null,
            string compression = null,
            uint password = 0,
            int? offset = null,
            int? numberOfBlocks = null,
            int? value = null)
        {
            Command = command;
            Location = location;
            Data = data;
            Value = value;
            Compression = compression;
            Password = password;
            Offset = offset;
            NumberOfBlocks = numberOfBlocks;
        }
    }

    public static class RfidCommandTags
    {
        /// <summary>
        /// nameof yields the member's own name, so each constant's value is its name, for example
        /// Write is "Write".
        /// </summary>
        public static string Write = nameof(Write);
        public static string Lock = nameof(Lock);
        public static string Unlock = nameof(Unlock);
        public static string PermaLock = nameof(PermaLock);
        public static string PermaUnlock = nameof(PermaUnlock);
    }

    public static class RfidLocationTags
    {
        /// <summary>
        /// Each value here is also its own field name.
        /// </summary>
        public static string ElectronicProductCode = nameof(ElectronicProductCode);
        public static string TagIdentifier = nameof(TagIdentifier);
        public static string User = nameof(User);
        public static string AccessPassword = nameof(AccessPassword);
        public static string KillPassword = nameof(KillPassword);
    }

    [DataContract]
    public class PagePreview : SerializedJsonObjectBase<PagePreview>
    {
        /// <summary>
        /// These members lack EmitDefaultValue = false, so null values are written out rather than
        /// left out.
        /// </summary>
        [DataMember(Order = 1)]
        public string Format { get; private set; }

        [DataMember(Order = 2)]
        public string Compression { get; private set; }

        [DataMember(Order = 3)]
        public string Data { get; private set; }

        /// <summary>
        /// The image text is stored under the name Data.
        /// </summary>
        public PagePreview(string format, string compression, string imageData)
        {
            Format = format;
            Compression = compression;
            Data = imageData;
        }

        /// <summary>
        /// Leaves Format, Compression and Data null.
        /// </summary>
        public PagePreview() { }
    }
}
