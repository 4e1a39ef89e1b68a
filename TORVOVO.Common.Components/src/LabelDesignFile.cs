/*
 * Keeps a label design and a string-keyed header dictionary together, and reads and writes them as
 * one label or template file. Most properties are typed views over HeaderData; PartInfo,
 * PersistedPrintOptions and PersistedDocumentLabelProperties also cache the parsed object, which
 * their getters fill lazily and their setters replace. Open deserializes the design and header,
 * checks both, restores embedded fonts into memory and adjusts the design. Save normalizes the
 * file format marker, makes sure a file ID exists, rebuilds the stored print options, refreshes
 * embedded fonts, makes the first two regions' label lengths equal, writes the file and then sends
 * analytics events. Dispose releases the in-memory fonts and empties the design.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using System.Windows.Media;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using TORVOVO.Common.Components.FontEmbedding;
using TORVOVO.Compatibility;
using TORVOVO.Core;
using TORVOVO.Core.Application;
using TORVOVO.Core.Services;
using log4net;
using PrintEngine.BuildUDF;
using PrintEngine.Common;
using PrintEngine.LabelEditor;
using PrintEngine.LabelEditor.CommandHistory;
using PrintEngine.LabelPartsDB;
using PrintEngine.Logging;
using PrintEngine.Printing;
using PrintEngine.PrinterServices;
using PrintEngine.UDF;
using PrintEngine.UDF.Databinding;
using PrintEngine.UDF.Databinding.SerializedData;
using PrintEngine.UDF.Logic;
using SolriVia;
using Syranex.GS1.Models;
using TORVOVO.Common.Components.ErrorProcessing;
using TORVOVO.CommonData;

namespace TORVOVO.Common.Components
{
	public class LabelDesignFile : IDisposable
	{
		/// <summary>
		/// Placeholder image bytes that CreateFileMetadataFromLabelFile uses when the design has no
		/// readable, non-empty thumbnail; while this stays null, the design's own thumbnail stream,
		/// possibly null, is passed through instead.
		/// </summary>
		public static byte[] ThumbnailNotAvailableImage;

		/// <summary>
		/// Public and static but not readonly, and the PrinterName property reads and writes
		/// through it, so assigning it elsewhere changes which header key every instance uses for
		/// the printer name.
		/// </summary>
		public static string HeaderKeyPrinterName = "PrinterName";

		/// <summary>
		/// The properties below pass the same literal strings rather than these constants, so a key
		/// has to be changed in both places for stored files to stay readable.
		/// </summary>
		protected const string HeaderKeyFileFormat = "FileFormat";
		private const string HeaderKeyFileFormatSchemaVersion = "FileFormatSchemaVersion";
		private const string HeaderKeyPartInfo = "PartInfo";

		/// <summary>
		/// Header key of the per-file GUID that AddFileIDToHeaderDataIfMissing creates when it is
		/// absent.
		/// </summary>
		public static string HeaderKeyLabelDesignFileId = "LabelDesignFileId";

		private const string HeaderKeyAppName = "AppName";

		private const string HeaderKeyAppVersion = "AppVersion";

		private const string HeaderKeyPartWidth = "PartWidth";

		private const string HeaderKeyPartHeight = "PartHeight";

		private const string HeaderKeyCreateDate = "CreateDate";

		private const string HeaderKeyLastSavedUser = "LastSavedUser";

		private const string HeaderKeyDescription = "Description";

		private const string HeaderKeyAllowFreeFormText = "AllowFreeFormText";

		private const string HeaderKeyIsAutoSizeLabel = "IsAutoSizeLabel";

		private const string HeaderKeyIsAutoRepeatLength = "UseAutoRepeatLength";

		public const string HeaderKeyIsDuplicateEnds = "IsDuplicateEnds";

		public const string HeaderKeyIsRotateEnds = "IsRotateEnds";

		private const string HeaderKeyName = "Name";

		private const string HeaderKeyAuthor = "Author";

		private const string HeaderKeyKeywords = "Keywords";

		private const string HeaderKeySite = "Site";

		private const string HeaderKeyArea = "Area";

		private const string HeaderKeyEquipment = "Equipment";

		private const string HeaderKeyCategory = "Category";

		private const string HeaderKeySubCategory = "SubCategory";

		private const string HeaderKeyLastSaveDate = "LastSaveDate";

		private const string HeaderKeyPrintOptions = "PrintOptions";

		private const string HeaderKeyPrinterDriverName = "PrinterDriverName";

		private const string HeaderKeyPrinterDPI = "PrinterDPI";

		private const string HeaderKeyPrinterId = "PrinterId";

		private const string HeaderKeyUseRowCopies = "UseRowCopies";

		private const string HeaderKeyViewRotation = "ViewRotation";

		private const string HeaderKeyCloudLabelId = "CloudLabelId";

		private const string HeaderKeyAlternateColorSetId = "AlternateColorId";

		private const string HeaderKeyDocumentLabelProperties = "DocumentLabelProperties";

		private const string HeaderKeyAssociatedProfileId = "AssociatedProfileId";

		private const string HeaderKeyAssociatedProfileLastSavedDateTime = "AssociatedProfileLastSavedDateTime";

		private const string HeaderKeyWasPrintEngineValidated = "WasPrintEngineValidated";

		private const string HeaderKeySourceLayoutId = "SourceLayoutId";

		private const string HeaderKeySourceLayoutLanguage = "SourceLayoutLanguage";

		private const string HeaderKeyChangeSingleLabelSize = "ChangeSingleLabelSize";

		private const string HeaderKeyEmbedTrueTypeFonts = "EmbedTrueTypeFonts";

		private const string HeaderKeySubsetFonts = "SubsetFonts";

		private const string HeaderKeyEmbeddedFontsData = "EmbeddedFonts";

		/// <summary>
		/// Handles returned by FontEmbeddingHelper.InstallFontToMemory while a file is opened;
		/// Dispose passes them to RemoveFontsFromMemory and empties the list.
		/// </summary>
		private readonly List<IntPtr> _embeddedFontHandles = new List<IntPtr>();

		/// <summary>
		/// Cache of the parsed PartInfo header; the getter fills it once, and writes made straight
		/// to the "PartInfo" header through SetHeaderValue do not refresh it.
		/// </summary>
		private PrintEngine.LabelPartsDB.LabelPartInfo partInfo;

		/// <summary>
		/// Cache of the parsed PrintOptions header; Save reads this field directly for analytics,
		/// after SetPersistedPrintOptions has assigned it.
		/// </summary>
		private PrintOptions persistedPrintOptions;

		private DocumentLabelProperties persistedDocumentLabelProperties;

		protected readonly string[] LabelMarkFileFormats = new string[4] { "L6F", "L6T", "L5F", "L5T" };

		/// <summary>
		/// Save maps these format values to the current template marker, and IsTemplate treats them
		/// as templates.
		/// </summary>
		protected readonly string[] LabelMarkTemplateFormats = new string[2] { "L6T", "L5T" };

		/// <summary>
		/// Printer names that IsDesignOnlyPrinter reports as design-only; List.Contains compares
		/// them exactly and case-sensitively.
		/// </summary>
		private static List<string> _designOnlyPrinters = new List<string> { "M211" };

		private PrintEngine.UDF.Design _udfDesign;

		/// <summary>
		/// Set once in the parameterless constructor, before any constructor assigns UDFDesign, so
		/// the UDFDesign setter already sees the right value on the first assignment.
		/// </summary>
		private bool _convertToLatestDesign;

		// Version-1 files and files with legacy data sections deserialize only once legacy data
		// support is registered.
		static LabelDesignFile()
		{
#pragma warning disable 618
			PrintEngine.UDF.LegacyData.LegacyDataInitializer.InitializeLegacyDataSupport();
#pragma warning restore 618
		}

		public bool IsAutoSizeLabel
		{
			get
			{
				string value;
				bool result;
				// A missing key or text bool.TryParse rejects gives false; the setter writes
				// "True" or "False", which TryParse reads without regard to case.
				return HeaderData.TryGetValue("IsAutoSizeLabel", out value) && bool.TryParse(value, out result) && result;
			}
			set
			{
				HeaderData["IsAutoSizeLabel"] = Convert.ToString(value);
			}
		}

		public bool ChangeSingleLabelSize
		{
			get
			{
				string value;
				bool result;
				return HeaderData.TryGetValue("ChangeSingleLabelSize", out value) && bool.TryParse(value, out result) && result;
			}
			set
			{
				HeaderData["ChangeSingleLabelSize"] = Convert.ToString(value);
			}
		}

		/// <summary>
		/// Kept only in memory: it is not backed by a header key, so it is neither saved nor
		/// restored.
		/// </summary>
		public int? OverrideLabelLength { get; set; }

		/// <summary>
		/// Stored under "UseAutoRepeatLength", not under the property's own name.
		/// </summary>
		public bool IsAutoRepeatLength
		{
			get
			{
				string value;
				bool result;
				return HeaderData.TryGetValue("UseAutoRepeatLength", out value) && bool.TryParse(value, out result) && result;
			}
			set
			{
				HeaderData["UseAutoRepeatLength"] = Convert.ToString(value);
			}
		}

		/// <summary>
		/// Only when IsAutoRepeatLength is on, builds one RichTextStack for each zone and region
		/// pair, asks every stack for the length it needs from minLineNumber onward, and applies
		/// the largest of those lengths to all stacks. This keeps every region and zone of the
		/// label the same length. When no stack reports a need, every stack is given null.
		/// </summary>
		public void CheckSizeFitToLineModeContent(int minLineNumber, int labelNumber, UdfFont defaultFont, Action<IHistoryItem> pushHistory)
		{
			if (IsAutoRepeatLength)
			{
				List<RichTextStack> richTextStacks = new List<RichTextStack>();
				// DefaultIfEmpty makes a part without zones still loop once with Guid.Empty, so
				// each region still gets a stack; for example, 2 zones and 2 regions give 4
				// stacks.
				foreach (Guid resizableZoneId in PartInfo.Zones.Select((LabelZoneInfo x) => x.Id).DefaultIfEmpty())
				{
					foreach (Region region in UDFDesign.Regions)
					{
						richTextStacks.Add(GetRichTextStackInstance(region, resizableZoneId, labelNumber, defaultFont));
					}
				}
				double? maxLengthInInches = null;
				foreach (RichTextStack stack in richTextStacks)
				{
					double? maxLengthInInchesNeeded = stack.GetMaxLengthInInchesNeeded(minLineNumber);
					if (maxLengthInInchesNeeded.HasValue)
					{
						// The first reported value seeds the maximum and later ones raise it; for
						// example, needs of 2.5, none and 3.0 inches leave 3.0.
						maxLengthInInches = ((!maxLengthInInches.HasValue) ? maxLengthInInchesNeeded : new double?(Math.Max(maxLengthInInches.Value, maxLengthInInchesNeeded.Value)));
					}
				}
				// A second pass is needed because the common length is only known after every
				// stack has been asked.
				foreach (RichTextStack stack in richTextStacks)
				{
					stack.UpdateLength(maxLengthInInches);
				}
			}
		}

		private RichTextStack GetRichTextStackInstance(Region region, Guid zoneId, int labelIndex, UdfFont defaultFont)
		{
			return new RichTextStack(this, region, zoneId, labelIndex, defaultFont);
		}

		public IRichTextStack GetRichTextStack(Region region, Guid zoneId, int labelIndex, UdfFont defaultFont)
		{
			return GetRichTextStackInstance(region, zoneId, labelIndex, defaultFont);
		}

		/// <summary>
		/// Same as the overload above with no default font, so null reaches the RichTextStack
		/// constructor.
		/// </summary>
		public IRichTextStack GetRichTextStack(Region region, Guid zoneId, int labelIndex)
		{
			return GetRichTextStack(region, zoneId, labelIndex, null);
		}

		/// <summary>
		/// Replaced wholesale by Open and OpenHeaderData, so a reference to the old dictionary held
		/// elsewhere no longer reflects this file.
		/// </summary>
		public Dictionary<string, string> HeaderData { get; protected set; }

		public string FilePath { get; set; }

		/// <summary>
		/// Empty string, not null, when no path is set, for example on a design built in memory.
		/// </summary>
		public string FileName
		{
			get
			{
				if (string.IsNullOrEmpty(FilePath))
				{
					return string.Empty;
				}
				return Path.GetFileName(FilePath);
			}
		}

		/// <summary>
		/// The extension without its dot, for example "L6F" for a path ending in ".L6F"; empty when
		/// no path is set.
		/// </summary>
		public string FileExtension
		{
			get
			{
				if (string.IsNullOrEmpty(FilePath))
				{
					return string.Empty;
				}
				return Path.GetExtension(FilePath).Replace(".", string.Empty);
			}
		}

		public Design UDFDesign
		{
			get
			{
				return _udfDesign;
			}
			// When this file was built with convertToLatestDesign, every non-null assignment runs the
			// line conversion, including the assignment made while opening a file.
			set
			{
				_udfDesign = value;
				if (_convertToLatestDesign && _udfDesign != null)
				{
					ConvertToLatestDesign();
				}
			}
		}

		/// <summary>
		/// Returns null when the header has no PartInfo text or the text is empty. The setter
		/// serializes the value before caching it, so it needs a non-null value.
		/// </summary>
		public PrintEngine.LabelPartsDB.LabelPartInfo PartInfo
		{
			get
			{
				if (partInfo == null)
				{
					string headerValue = GetHeaderValue("PartInfo");
					if (!string.IsNullOrEmpty(headerValue))
					{
						partInfo = PrintEngine.LabelPartsDB.LabelPartInfo.CreateFromBasicData(headerValue);
					}
				}
				return partInfo;
			}
			set
			{
				SetHeaderValue("PartInfo", value.GetBasicDataXmlString());
				partInfo = value;
			}
		}

		/// <summary>
		/// The getter parses the header once through SetPrintOptionsData. The setter stores the XML
		/// from GetPrintOptionsData; assigning null writes an empty string, which the getter then
		/// skips, so it keeps returning null.
		/// </summary>
		public PrintOptions PersistedPrintOptions
		{
			get
			{
				if (persistedPrintOptions == null)
				{
					string headerValue = GetHeaderValue("PrintOptions");
					if (!string.IsNullOrEmpty(headerValue))
					{
						persistedPrintOptions = SetPrintOptionsData(headerValue);
					}
				}
				return persistedPrintOptions;
			}
			set
			{
				SetHeaderValue("PrintOptions", GetPrintOptionsData(value));
				persistedPrintOptions = value;
			}
		}

		/// <summary>
		/// Built from the driver name by ExtendedPrintOptionsFactory in the constructor and again
		/// each time PrinterDriverName is set.
		/// </summary>
		public ExtendedPrintOptions ExtendedPrintOptions { get; set; }

		/// <summary>
		/// Lazily parsed and cached like PartInfo; the setter calls ToXmlString on the value, so it
		/// needs a non-null value.
		/// </summary>
		public DocumentLabelProperties PersistedDocumentLabelProperties
		{
			get
			{
				if (persistedDocumentLabelProperties == null)
				{
					string headerValue = GetHeaderValue("DocumentLabelProperties");
					if (!string.IsNullOrEmpty(headerValue))
					{
						persistedDocumentLabelProperties = DocumentLabelProperties.Create(headerValue);
					}
				}
				return persistedDocumentLabelProperties;
			}
			set
			{
				SetHeaderValue("DocumentLabelProperties", value.ToXmlString());
				persistedDocumentLabelProperties = value;
			}
		}

		/// <summary>
		/// A missing key or text that is not a boolean reads as false; the setter always writes
		/// lowercase "true" or "false".
		/// </summary>
		public bool EmbedTrueTypeFonts
		{
			get
			{
				bool result = false;
				string key = "EmbedTrueTypeFonts";
				if (HeaderData.ContainsKey(key))
				{
					bool.TryParse(HeaderData[key], out result);
				}
				return result;
			}
			set
			{
				string key = "EmbedTrueTypeFonts";
				HeaderData[key] = (value ? "true" : "false");
				// Keep the EmbeddedFonts payload in sync with the toggle: clear it when disabled.
				if (!value && HeaderData.ContainsKey("EmbeddedFonts"))
				{
					HeaderData.Remove("EmbeddedFonts");
				}
			}
		}

		public bool SubsetFonts
		{
			get
			{
				bool result = false;
				string key = "SubsetFonts";
				if (HeaderData.ContainsKey(key))
				{
					bool.TryParse(HeaderData[key], out result);
				}
				return result;
			}
			set
			{
				string key = "SubsetFonts";
				HeaderData[key] = (value ? "true" : "false");
			}
		}

		/// <summary>
		/// A missing or malformed value gives Guid.Empty; the setter writes the default "D" format.
		/// </summary>
		public Guid AssociatedProfileId
		{
			get
			{
				Guid result = Guid.Empty;
				HeaderData.TryGetValue("AssociatedProfileId", out var value);
				if (value != null)
				{
					Guid.TryParse(value, out result);
				}
				return result;
			}
			set
			{
				HeaderData["AssociatedProfileId"] = value.ToString();
			}
		}

		/// <summary>
		/// Stored with the invariant full date/time pattern "F", which keeps whole seconds only, so
		/// a round trip drops fractions of a second. A stored value Parse cannot read throws
		/// FormatException; a missing key gives default(DateTime).
		/// </summary>
		public DateTime AssociatedProfileLastSavedDateTime
		{
			get
			{
				if (HeaderData.ContainsKey("AssociatedProfileLastSavedDateTime"))
				{
					return DateTime.Parse(HeaderData["AssociatedProfileLastSavedDateTime"], DateTimeFormatInfo.InvariantInfo);
				}
				return default(DateTime);
			}
			set
			{
				HeaderData["AssociatedProfileLastSavedDateTime"] = value.ToString("F", DateTimeFormatInfo.InvariantInfo);
			}
		}

		/// <summary>
		/// True for either legacy template format value or the current template marker, compared
		/// without regard to case. The setter only ever writes the current template or label
		/// marker, never a legacy value.
		/// </summary>
		public virtual bool IsTemplate
		{
			get
			{
				HeaderData.TryGetValue("FileFormat", out var value);
				if (string.Compare(value, "L6T", StringComparison.OrdinalIgnoreCase) == 0 || string.Compare(value, "L5T", StringComparison.OrdinalIgnoreCase) == 0)
				{
					return true;
				}
				return string.Compare(value, Properties.Resources.TemplateFileFormatMarker, StringComparison.OrdinalIgnoreCase) == 0;
			}
			set
			{
				if (value)
				{
					SetHeaderValue("FileFormat", Properties.Resources.TemplateFileFormatMarker);
				}
				else
				{
					SetHeaderValue("FileFormat", Properties.Resources.LabelFileFormatMarker);
				}
			}
		}

		public bool AllowFreeFormText
		{
			get
			{
				// XmlConvert.ToBoolean accepts only "true", "false", "1" and "0" and throws
				// FormatException for text such as "True"; the setter lowercases its value so its
				// own output reads back.
				return HeaderData.ContainsKey("AllowFreeFormText") && XmlConvert.ToBoolean(HeaderData["AllowFreeFormText"]);
			}
			set
			{
				HeaderData["AllowFreeFormText"] = value.ToString().ToLowerInvariant();
			}
		}

		public bool IsDuplicateEnds
		{
			get
			{
				return HeaderData.ContainsKey("IsDuplicateEnds") && XmlConvert.ToBoolean(HeaderData["IsDuplicateEnds"]);
			}
			set
			{
				HeaderData["IsDuplicateEnds"] = value.ToString().ToLowerInvariant();
			}
		}

		public bool IsRotateEnds
		{
			get
			{
				return HeaderData.ContainsKey("IsRotateEnds") && XmlConvert.ToBoolean(HeaderData["IsRotateEnds"]);
			}
			set
			{
				HeaderData["IsRotateEnds"] = value.ToString().ToLowerInvariant();
			}
		}

		/// <summary>
		/// Same storage rules as AssociatedProfileLastSavedDateTime: invariant "F" text,
		/// default(DateTime) when missing, and an exception when the text cannot be parsed.
		/// </summary>
		public DateTime LastSavedDate
		{
			get
			{
				if (HeaderData.ContainsKey("LastSaveDate"))
				{
					return DateTime.Parse(HeaderData["LastSaveDate"], DateTimeFormatInfo.InvariantInfo);
				}
				return default(DateTime);
			}
			set
			{
				HeaderData["LastSaveDate"] = value.ToString("F", DateTimeFormatInfo.InvariantInfo);
			}
		}

		/// <summary>
		/// Unlike LastSavedDate, a missing or unreadable value gives DateTime.MinValue instead of
		/// throwing, and the parsed value is adjusted to universal time.
		/// </summary>
		public DateTime CreateDate
		{
			get
			{
				DateTime result = DateTime.MinValue;
				if (HeaderData.TryGetValue("CreateDate", out var value))
				{
					DateTime.TryParse(value, DateTimeFormatInfo.InvariantInfo, DateTimeStyles.AdjustToUniversal, out result);
				}
				return result;
			}
			set
			{
				HeaderData["CreateDate"] = value.ToString("F", DateTimeFormatInfo.InvariantInfo);
			}
		}

		/// <summary>
		/// Reading this can write to the header: a new GUID is generated and stored the first time
		/// it is read on a file that has none.
		/// </summary>
		public string LabelDesignFileId
		{
			get
			{
				AddFileIDToHeaderDataIfMissing();
				return GetHeaderValue(HeaderKeyLabelDesignFileId);
			}
		}

		/// <summary>
		/// Null when the header has no Name key; GetHeaderValue returns null for missing keys, not
		/// an empty string.
		/// </summary>
		public string Name
		{
			get
			{
				return GetHeaderValue("Name");
			}
			set
			{
				SetHeaderValue("Name", value);
			}
		}

		public bool WasPrintEngineValidated
		{
			get
			{
				return HeaderData.ContainsKey("WasPrintEngineValidated") && XmlConvert.ToBoolean(HeaderData["WasPrintEngineValidated"]);
			}
			set
			{
				HeaderData["WasPrintEngineValidated"] = value.ToString().ToLowerInvariant();
			}
		}

		public string Author
		{
			get
			{
				return GetHeaderValue("Author");
			}
			set
			{
				SetHeaderValue("Author", value);
			}
		}

		public string Keywords
		{
			get
			{
				return GetHeaderValue("Keywords");
			}
			set
			{
				SetHeaderValue("Keywords", value);
			}
		}

		public string Site
		{
			get
			{
				return GetHeaderValue("Site");
			}
			set
			{
				SetHeaderValue("Site", value);
			}
		}

		public string Area
		{
			get
			{
				return GetHeaderValue("Area");
			}
			set
			{
				SetHeaderValue("Area", value);
			}
		}

		public string Equipment
		{
			get
			{
				return GetHeaderValue("Equipment");
			}
			set
			{
				SetHeaderValue("Equipment", value);
			}
		}

		public string Category
		{
			get
			{
				return GetHeaderValue("Category");
			}
			set
			{
				SetHeaderValue("Category", value);
			}
		}

		public string SubCategory
		{
			get
			{
				return GetHeaderValue("SubCategory");
			}
			set
			{
				SetHeaderValue("SubCategory", value);
			}
		}

		public string LastSavedUser
		{
			get
			{
				return GetHeaderValue("LastSavedUser");
			}
			set
			{
				SetHeaderValue("LastSavedUser", value);
			}
		}

		public string Description
		{
			get
			{
				return GetHeaderValue("Description");
			}
			set
			{
				SetHeaderValue("Description", value);
			}
		}

		public string PrinterName
		{
			get
			{
				return GetHeaderValue(HeaderKeyPrinterName);
			}
			set
			{
				SetHeaderValue(HeaderKeyPrinterName, value);
			}
		}

		/// <summary>
		/// Falls back to PrinterName when no driver name is stored or it is empty, so the factory
		/// call in the constructor receives null on a new file.
		/// </summary>
		public string PrinterDriverName
		{
			get
			{
				string headerValue = GetHeaderValue("PrinterDriverName");
				if (!string.IsNullOrEmpty(headerValue))
				{
					return headerValue;
				}
				return PrinterName;
			}
			set
			{
				SetHeaderValue("PrinterDriverName", value);
				// Setting the driver name also rebuilds ExtendedPrintOptions. For the
				// ExtendedPrintOptionsI4311 type, existing print options are switched to the Smart
				// accessory; reading PersistedPrintOptions here may parse it from the header
				// first.
				ExtendedPrintOptions = ExtendedPrintOptionsFactory.MakeExtendedPrintOptionsPrinter(value);
				if (ExtendedPrintOptions is ExtendedPrintOptionsI4311 && PersistedPrintOptions != null)
				{
					PersistedPrintOptions.PostPrintAccessoryTypeInstalled = PostPrintAccessoryInstalled.Smart;
				}
			}
		}

		/// <summary>
		/// Missing or non-numeric text gives 0.
		/// </summary>
		public int PrinterDPI
		{
			get
			{
				if (int.TryParse(GetHeaderValue("PrinterDPI"), out var result))
				{
					return result;
				}
				return 0;
			}
			set
			{
				SetHeaderValue("PrinterDPI", value.ToString());
			}
		}

		/// <summary>
		/// Never null: a missing key gives an empty string.
		/// </summary>
		public string AppName
		{
			get
			{
				return GetHeaderValue("AppName") ?? string.Empty;
			}
			set
			{
				SetHeaderValue("AppName", value);
			}
		}

		public bool UseRowCopies
		{
			get
			{
				// Only the exact lowercase text "true" counts; any other text, or a missing key,
				// gives false.
				return (GetHeaderValue("UseRowCopies") == "true") ? true : false;
			}
			set
			{
				SetHeaderValue("UseRowCopies", value ? "true" : "false");
			}
		}

		/// <summary>
		/// False for an empty path, since File.Exists returns false for it.
		/// </summary>
		public bool IsStored => File.Exists(FilePath);

		/// <summary>
		/// Both Parse and ToString use the current culture, so the stored text depends on the
		/// culture of the machine that saved it; malformed text makes Parse throw, and a missing
		/// key gives 0.
		/// </summary>
		public double ViewRotation
		{
			get
			{
				string headerValue = GetHeaderValue("ViewRotation");
				if (headerValue != null)
				{
					return double.Parse(headerValue);
				}
				return 0.0;
			}
			set
			{
				SetHeaderValue("ViewRotation", value.ToString());
			}
		}

		public string CloudLabelId
		{
			get
			{
				return GetHeaderValue("CloudLabelId");
			}
			set
			{
				SetHeaderValue("CloudLabelId", value);
			}
		}

		public string AlternateColorId
		{
			get
			{
				return GetHeaderValue("AlternateColorId");
			}
			set
			{
				SetHeaderValue("AlternateColorId", value);
			}
		}

		public Guid SourceLayoutId
		{
			get
			{
				Guid result = Guid.Empty;
				HeaderData.TryGetValue("SourceLayoutId", out var value);
				if (value != null)
				{
					Guid.TryParse(value, out result);
				}
				return result;
			}
			set
			{
				HeaderData["SourceLayoutId"] = value.ToString();
			}
		}

		/// <summary>
		/// Null when the key is missing, because TryGetValue overwrites the initial empty string;
		/// the setter calls ToString on the value, so it needs a non-null value.
		/// </summary>
		public string SourceLayoutLanguage
		{
			get
			{
				string value = string.Empty;
				HeaderData.TryGetValue("SourceLayoutLanguage", out value);
				return value;
			}
			set
			{
				HeaderData["SourceLayoutLanguage"] = value.ToString();
			}
		}

		/// <summary>
		/// No constant exists for this key; it is read and written only through these two
		/// accessors.
		/// </summary>
		public string PrintQualityMode
		{
			get
			{
				return GetHeaderValue("PrintQualityMode");
			}
			set
			{
				SetHeaderValue("PrintQualityMode", value);
			}
		}

		/// <summary>
		/// Seeds the header with empty defaults, the label format marker and a rotation of "0".
		/// Because no printer keys exist yet, the factory receives a null driver name. The other
		/// constructors chain here, so HeaderData always exists before they run.
		/// </summary>
		public LabelDesignFile(bool convertToLatestDesign = false)
		{
			HeaderData = new Dictionary<string, string>();
			IsTemplate = false;
			Name = string.Empty;
			Author = string.Empty;
			Keywords = string.Empty;
			Site = string.Empty;
			Area = string.Empty;
			Equipment = string.Empty;
			Category = string.Empty;
			SubCategory = string.Empty;
			Description = string.Empty;
			FilePath = string.Empty;
			ViewRotation = 0.0;
			// This must be set before any UDFDesign assignment, because the UDFDesign setter reads
			// it; none of the assignments above touch the design.
			_convertToLatestDesign = convertToLatestDesign;
			ExtendedPrintOptions = ExtendedPrintOptionsFactory.MakeExtendedPrintOptionsPrinter(PrinterDriverName);
		}

		/// <summary>
		/// Opens a file by path. The default path calls Open, whose FileStream asks for read/write
		/// access; isOpenBlockedFile uses OpenBlockedFile, which only needs read access and lets
		/// other readers share the file.
		/// </summary>
		public LabelDesignFile(string filePath, bool convertToLatestDesign = false, bool isOpenBlockedFile = false)
			: this(convertToLatestDesign)
		{
			if (isOpenBlockedFile)
			{
				OpenBlockedFile(filePath);
			}
			else
			{
				Open(filePath);
			}
		}

		/// <summary>
		/// Builds a new, unsaved file from a part and a design. The arguments are checked before
		/// anything is assigned, and PartInfo is set before UDFDesign so the part is in the header
		/// before any line conversion runs. The creation and save dates are set to the current UTC
		/// time, and the print options start bound to the part.
		/// </summary>
		public LabelDesignFile(PrintEngine.LabelPartsDB.LabelPartInfo partInfo, Design udfDesign, bool allowFreeFormText, bool convertToLatestDesign = false)
			: this(convertToLatestDesign)
		{
			ExceptionHelper.EnsureArgumentNotNull(udfDesign, "udfDesign");
			ExceptionHelper.EnsureArgumentNotNull(partInfo, "partInfo");
			PartInfo = partInfo;
			UDFDesign = udfDesign;
			AllowFreeFormText = allowFreeFormText;
			CreateDate = DateTime.UtcNow;
			LastSavedDate = DateTime.UtcNow;
			LastSavedUser = Environment.UserName;
			PersistedPrintOptions = new PrintOptions
			{
				LabelPartInfo = partInfo
			};
		}

		/// <summary>
		/// Replaces each top-level LineEntity, and each LineEntity directly inside a top-level
		/// group, with an equivalent PolyPolyLineEntity. Nested groups inside groups are not
		/// visited. Removals and insertions are collected first and applied after each loop, so the
		/// collections are not changed while they are being enumerated.
		/// </summary>
		public void ConvertToLatestDesign()
		{
			foreach (Region region in _udfDesign.Regions)
			{
				List<EntityBase> linesToRemove = new List<EntityBase>();
				List<KeyValuePair<int, EntityBase>> polyLinesToAdd = new List<KeyValuePair<int, EntityBase>>();
				foreach (EntityBase labelEntity in region.LabelEntities)
				{
					if (labelEntity is LineEntity lineEntity)
					{
						// The label number used to reinsert the polyline is the first one
						// GetLabelNumbers reports for entities equal to this line, and it is
						// passed to AddLabelEntity below.
						int index = region.LabelEntities.Where((EntityBase x) => x.Equals(lineEntity)).GetLabelNumbers().ToList()
							.First();
						PolyPolyLineEntity polyLineEntityFromLineEntity = ConvertLineObject(lineEntity);
						linesToRemove.Add(lineEntity);
						polyLinesToAdd.Add(new KeyValuePair<int, EntityBase>(index, polyLineEntityFromLineEntity));
					}
					if (labelEntity is GroupEntity groupEntity)
					{
						List<EntityBase> groupLinesToRemove = new List<EntityBase>();
						List<KeyValuePair<int, EntityBase>> groupPolyLinesToInsert = new List<KeyValuePair<int, EntityBase>>();
						foreach (EntityBase entity in groupEntity.EntityList)
						{
							if (entity is LineEntity groupedLineEntity)
							{
								// The index is taken before any removal, so each replacement goes
								// back to the original position of its line.
								int groupIndex = groupEntity.EntityList.IndexOf(groupedLineEntity);
								PolyPolyLineEntity groupPolyLineEntity = ConvertLineObject(groupedLineEntity);
								groupPolyLineEntity.IsInGroup = true;
								groupLinesToRemove.Add(groupedLineEntity);
								groupPolyLinesToInsert.Add(new KeyValuePair<int, EntityBase>(groupIndex, groupPolyLineEntity));
							}
						}
						// All lines are removed before any insert, and the inserts run in
						// ascending index order. For example, the group [A, L1, B, L2] becomes [A,
						// B], then [A, P1, B], then [A, P1, B, P2].
						foreach (EntityBase groupLine in groupLinesToRemove)
						{
							groupEntity.RemoveEntity(groupLine);
						}
						foreach (KeyValuePair<int, EntityBase> groupPolyLine in groupPolyLinesToInsert)
						{
							groupEntity.InsertEntity(groupPolyLine.Key, groupPolyLine.Value);
						}
					}
				}
				foreach (EntityBase line in linesToRemove)
				{
					region.RemoveLabelEntity(line);
				}
				foreach (KeyValuePair<int, EntityBase> polyLine in polyLinesToAdd)
				{
					region.AddLabelEntity(polyLine.Value, polyLine.Key);
				}
			}
		}

		/// <summary>
		/// Copies the header-backed fields of a file into a new FileMetadata. Any exception is
		/// logged and the partly filled metadata is still returned. Dates are formatted with the
		/// current culture's "F" pattern, unlike the invariant text stored in the header.
		/// </summary>
		public static FileMetadata CreateFileMetadataFromLabelFile(LabelDesignFile labelFile, bool updatePartInfo = true)
		{
			FileMetadata fileMetadata = new FileMetadata();
			try
			{
				// A null Name, meaning the key is missing, falls back to the file name without its
				// extension; an empty Name is kept as it is.
				if (labelFile.Name == null)
				{
					fileMetadata.FileName = Path.GetFileNameWithoutExtension(labelFile.FilePath);
				}
				else
				{
					fileMetadata.FileName = labelFile.Name;
				}
				fileMetadata.PrinterName = labelFile.PrinterName;
				fileMetadata.DriverName = labelFile.PrinterDriverName;
				if (updatePartInfo)
				{
					fileMetadata.PartInfo = labelFile.PartInfo;
				}
				// The placeholder is used when the thumbnail is null, cannot be read or is empty,
				// and a placeholder is set; each call wraps the shared byte array in a new
				// MemoryStream.
				if ((labelFile?.UDFDesign?.ThumbnailView == null || !labelFile.UDFDesign.ThumbnailView.CanRead || labelFile.UDFDesign.ThumbnailView.Length == 0L) && ThumbnailNotAvailableImage != null)
				{
					fileMetadata.LabelThumbnail = new MemoryStream(ThumbnailNotAvailableImage);
				}
				else
				{
					fileMetadata.LabelThumbnail = labelFile.UDFDesign?.ThumbnailView;
				}
				fileMetadata.FilePath = labelFile.FilePath;
				fileMetadata.Author = labelFile.Author;
				fileMetadata.Keywords = labelFile.Keywords;
				fileMetadata.Site = labelFile.Site;
				fileMetadata.Area = labelFile.Area;
				fileMetadata.Equipment = labelFile.Equipment;
				fileMetadata.Category = labelFile.Category;
				fileMetadata.Application = labelFile.AppName;
				fileMetadata.IsTemplateFile = labelFile.IsTemplate;
				fileMetadata.CreateDate = labelFile.CreateDate.ToString("F");
				fileMetadata.LastSaveDate = labelFile.LastSavedDate.ToString("F");
				fileMetadata.LastWriteTimeUTC = labelFile.LastSavedDate;
			}
			catch (Exception exception)
			{
				BWServiceLocator.Current.GetLogger<ApplicationBaseWithErrorHandling>().Error("Error creating metadata file from label file.", exception);
			}
			return fileMetadata;
		}

		/// <summary>
		/// Checks that the file exists first, so a missing file gives FileNotFoundException with
		/// the resource message rather than the FileStream error.
		/// </summary>
		public void Open(string filePath)
		{
			if (!File.Exists(filePath))
			{
				throw new FileNotFoundException(Properties.Resources.ErrOpenLabelFile, filePath);
			}
			using FileStream stream = new FileStream(filePath, FileMode.Open);
			Open(stream);
		}

		/// <summary>
		/// Same as Open(string) but reads with FileAccess.Read and FileShare.Read, so a file
		/// another process holds open for reading can still be loaded.
		/// </summary>
		public void OpenBlockedFile(string filePath)
		{
			if (!File.Exists(filePath))
			{
				throw new FileNotFoundException(Properties.Resources.ErrOpenLabelFile, filePath);
			}
			using FileStream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read);
			Open(stream);
		}

		/// <summary>
		/// Loads a whole design and its header. Order matters: the design is assigned first, which
		/// may run the line conversion, then the header is checked and replaces HeaderData, a file
		/// ID is added, PartInfo is required, the name is resolved, fonts are restored, and finally
		/// the design is adjusted to the part. A failed header check throws after UDFDesign has
		/// already been replaced.
		/// </summary>
		public virtual void Open(Stream stream)
		{
			if (stream is FileStream fileStream)
			{
				FilePath = fileStream.Name;
			}
			// The serializer is chosen from the stream, and the stream is then rewound so
			// Deserialize starts at offset 0; Seek needs a seekable stream.
			IUdfSerializer udfSerializer = DeserializationHelper.CreateSerializer(stream);
			stream.Seek(0L, SeekOrigin.Begin);
			Dictionary<string, string> header = new Dictionary<string, string>();
			UDFDesign = udfSerializer.Deserialize(stream, out header);
			// The recombine callback of GS1 rows is not saved: each adapter gets it back here, so that
			// refreshing the data rebuilds the rows from their sources.
			UDFDesign.RehookGs1GeneratedAdapters(RecombineGs1Row);
			if (header == null || header.Count <= 0)
			{
				throw new FileLoadException(Properties.Resources.InvalidFileFormat);
			}
			HeaderData = header;
			AddFileIDToHeaderDataIfMissing();
			if (string.IsNullOrEmpty(GetHeaderValue("PartInfo")))
			{
				throw new FileLoadException(Properties.Resources.ErrInvalidFilePartNotFound);
			}
			// ResolveName prefers the file name from the path over the Name stored in the header.
			Name = ResolveName(header);
			RestoreEmbeddedFontsToMemory(header);

			ManipulateDesign.VerifyAndGenerateEndOfLabelContentsGraphicsMode(UDFDesign);
			ManipulateDesign.ManipulateDesignToModelAssumptions(UDFDesign, header, PartInfo);

			// When the header says false or has no value, free-form text is allowed only if no
			// region contains a ZoneContainerEntity, and the result is written back to the header.
			if (!AllowFreeFormText)
			{
				AllowFreeFormText = !UDFDesign.Regions.SelectMany((Region x) => x.LabelEntities).OfType<ZoneContainerEntity>().Any();
			}
		}

		/// <summary>
		/// The recombine callback of a GS1 adapter: a row's element strings are built into the data of
		/// the barcode bound to the adapter's scheme, as the GS1 builder builds it. Without such a
		/// barcode, or when the elements build no GS1 string, the rows stay as saved.
		/// </summary>
		private Func<IEnumerable<Gs1ResolvedElementString>, string> RecombineGs1Row(Gs1GeneratedDataAdapter adapter)
		{
			// First throws InvalidOperationException when no scheme in the design holds this
			// adapter.
			Guid schemeId = UDFDesign.GetDataSchemes((UdfDataScheme x) => x.DataAdapter == adapter).First().SchemeId;
			// The barcode is found once, in both Regions and TemplateRegions, when the callback is
			// hooked up; a barcode bound to the scheme later is not seen by the delegate.
			BarcodeEntity barcode = UDFDesign.Regions.Concat(UDFDesign.TemplateRegions).SelectMany((Region x) => x.GetDataAllBoundEntites(schemeId)).OfType<BarcodeEntity>().FirstOrDefault();
			if (barcode == null)
			{
				return null;
			}
			return delegate(IEnumerable<Gs1ResolvedElementString> elements)
			{
				// Each element's application identifier is mapped to its element string, and null
				// values are passed on as empty strings.
				string data = SyranexGS1Service.BuildGs1BarcodeString(barcode, elements.Select((Gs1ResolvedElementString x) => new Gs1ElementStringData(SyranexGS1Service.GetElementStringFromAI(x.ApplicationIdentifier), x.Value ?? string.Empty)).ToList());
				return string.IsNullOrEmpty(data) ? null : data;
			};
		}

		/// <summary>
		/// Reads only the header and, when the serializer is a UdfSerializer, a thumbnail-only
		/// design; any other serializer leaves UDFDesign null. Unlike Open, it neither restores
		/// fonts nor hooks up GS1 callbacks. Assigning UDFDesign can still run the line conversion
		/// when this file was built with that option.
		/// </summary>
		public void OpenHeaderData(Stream stream, bool updateIncorrectLabelPartname = true)
		{
			if (stream is FileStream fileStream)
			{
				FilePath = fileStream.Name;
			}
			IUdfSerializer udfSerializer = DeserializationHelper.CreateSerializer(stream);
			stream.Seek(0L, SeekOrigin.Begin);
			Dictionary<string, string> headerData = udfSerializer.GetHeaderData(stream);
			if (headerData == null || headerData.Count <= 0)
			{
				throw new FileLoadException(Properties.Resources.InvalidFileFormat);
			}
			if (updateIncorrectLabelPartname)
			{
				// The PartInfo indexer throws KeyNotFoundException when the key is missing, so the
				// empty check below is only reached for that case when
				// updateIncorrectLabelPartname is false.
				UpdateIncorrectLabelPartName(headerData["PartInfo"], out var labelPartName);
				headerData["PartInfo"] = labelPartName;
			}
			HeaderData = headerData;
			if (string.IsNullOrEmpty(GetHeaderValue("PartInfo")))
			{
				throw new FileLoadException(Properties.Resources.ErrInvalidFilePartNotFound);
			}
			AddFileIDToHeaderDataIfMissing();
			Name = ResolveName(headerData);
			Design designTumbnail = null;
			if (udfSerializer is UdfSerializer)
			{
				designTumbnail = ((UdfSerializer)udfSerializer).GetDesignTumbnail(stream);
			}
			// Assigned even when null, which clears any design loaded earlier.
			UDFDesign = designTumbnail;
		}

		/// <summary>
		/// Blank keys and blank values are ignored, so this method can add or overwrite header
		/// values but never clear one.
		/// </summary>
		public void UpdateHeaderData(string fieldName, string value)
		{
			if (!string.IsNullOrWhiteSpace(fieldName) && !string.IsNullOrWhiteSpace(value))
			{
				SetHeaderValue(fieldName, value);
			}
		}

		public void UpdatePartInfoInHeaderData(string value)
		{
			if (!string.IsNullOrWhiteSpace(value))
			{
				SetHeaderValue("PartInfo", value);
			}
		}

		/// <summary>
		/// Adds or overwrites keys and never removes any; it bypasses the property setters, so
		/// cached PartInfo, print options and document properties are not refreshed.
		/// </summary>
		public void CopyHeaderDataFromDesign(LabelDesignFile sourceFile)
		{
			foreach (KeyValuePair<string, string> headerDatum in sourceFile.HeaderData)
			{
				UpdateHeaderData(headerDatum.Key, headerDatum.Value);
			}
		}

		/// <summary>
		/// Writes the current design and header with a UdfSerializer into a new MemoryStream
		/// rewound to offset 0, which the caller must dispose. None of Save's preparation steps run
		/// here.
		/// </summary>
		public MemoryStream Serialize()
		{
			MemoryStream memoryStream = new MemoryStream();
			new UdfSerializer().Serialize(memoryStream, UDFDesign, HeaderData);
			memoryStream.Seek(0L, SeekOrigin.Begin);
			return memoryStream;
		}

		/// <summary>
		/// Copies the design thumbnail into the metadata and the metadata into the header, then
		/// writes the file; LastWriteTimeUTC is set just before the file is written. StoreMetadata
		/// also runs the PrinterDriverName setter and its side effects.
		/// </summary>
		public void Save(FileMetadata fileMetadata)
		{
			fileMetadata.LabelThumbnail = UDFDesign.ThumbnailView;
			StoreMetadata(fileMetadata);
			fileMetadata.LastWriteTimeUTC = DateTime.UtcNow;
			Save(fileMetadata.FilePath);
		}

		/// <summary>
		/// Normalizes the file format marker before writing: legacy template values become the
		/// current template marker, the legacy label values "L5F" and "L6F" become the current
		/// label marker, and any other value is left alone. Analytics run only after the file is
		/// written.
		/// </summary>
		public void Save(string filePath)
		{
			string headerVal = GetHeaderValue("FileFormat").ToUpper();
			if (LabelMarkTemplateFormats.Any((string x) => x.ToUpper() == headerVal))
			{
				SetHeaderValue("FileFormat", Properties.Resources.TemplateFileFormatMarker);
			}
			else if (headerVal == "L5F" || headerVal == "L6F")
			{
				SetHeaderValue("FileFormat", Properties.Resources.LabelFileFormatMarker);
			}
			AddFileIDToHeaderDataIfMissing();
			// Stores a fresh page total; the analytics below read the persistedPrintOptions field,
			// which this call has just assigned.
			SetPersistedPrintOptions();
			LastSavedDate = DateTime.UtcNow;
			SaveContent(filePath);
			// FilePath changes only after SaveContent returns, so a failed write keeps the old
			// path, though LastSavedDate has already changed.
			FilePath = filePath;
			int totalCountOfPrintableEntities = GetTotalCountOfPrintableEntities();
			IAnalyticsService analyticsService = BWServiceLocator.Current.GetAnalyticsService();
			using (analyticsService.StartSuperEvent("Save. Project 11 Feature Super Event"))
			{
				// For example, a quantity of 5 is reported as "Quantity: 5", and 1 or less as "Not
				// used".
				string labelQuantityText = ((persistedPrintOptions.LabelQuantity > 1) ? $"Quantity: {persistedPrintOptions.LabelQuantity}" : $"Not used");
				analyticsService.TrackEvent("Save. Label Quantity Count", labelQuantityText);
				analyticsService.TrackEvent("Save. Label Quantity Prompt at Print", HeaderData.TryGetValue("IsPromptAtPrintQuantity", out var promptAtPrintQuantity) ? promptAtPrintQuantity : "false");
				analyticsService.TrackEvent("File Saved", $"ID: {LabelDesignFileId}, Object Count: {totalCountOfPrintableEntities}");
				analyticsService.TrackEvent("Save. Embedded fonts included", EmbedTrueTypeFonts.ToString());
				if (EmbedTrueTypeFonts && HeaderData.ContainsKey("EmbeddedFonts") && analyticsService != null)
				{
					// Reading back the stored font list is only for reporting, so a failure is
					// logged at debug level and the save still succeeds.
					try
					{
						List<EmbeddedFont> embeddedFonts = EmbeddedFontsSerializer.DeserializeFromXml(HeaderData["EmbeddedFonts"]);
						if (embeddedFonts != null && embeddedFonts.Count > 0)
						{
							string fontNames = string.Join(", ", embeddedFonts.Select((EmbeddedFont f) => f.FontName));
							analyticsService.TrackEvent("Save. Embedded fonts", fontNames);
						}
					}
					catch (Exception ex)
					{
						ProxyLogger.Instance.Debug("Failed to track embedded fonts analytics", ex);
					}
				}
			}
		}

		/// <summary>
		/// For templates only, counts barcodes with a pick list across every label of Regions and
		/// TemplateRegions, and the total number of values in their lists. For example, two
		/// barcodes, one of them with lists of 3 and 2 values, give a barcode count of 1 and an
		/// item count of 5. Every exception is logged at debug level and swallowed.
		/// </summary>
		private void TrackBarcodePicklistAnalytics()
		{
			if (UDFDesign == null || !IsTemplate)
			{
				return;
			}
			try
			{
				IAnalyticsService analyticsService = BWServiceLocator.Current.GetAnalyticsService();
				if (analyticsService == null)
				{
					return;
				}
				using (analyticsService.StartSuperEvent("Save. Project 11 Feature Super Event"))
				{
					int picklistBarcodeCount = 0;
					int picklistItemCount = 0;
					foreach (Region region in (from r in UDFDesign.Regions.Concat(UDFDesign.TemplateRegions)
						select r).ToList())
					{
						foreach (LabelContent labelContent in region.LabelContents)
						{
							foreach (BarcodeEntity barcode in labelContent.LabelEntities.GetAllEntities().OfType<BarcodeEntity>())
							{
								if (TemplateObjectHelper.GetHasPickList(barcode))
								{
									picklistBarcodeCount++;
									foreach (IEnumerable<string> picklistValues in TemplateObjectHelper.GetPickList(barcode).Values)
									{
										picklistItemCount += picklistValues.Count();
									}
								}
							}
						}
					}
					string barcodeCountText = $"Barcode Count: {picklistBarcodeCount}";
					analyticsService.TrackEvent("Save. Barcode picklist", barcodeCountText);
					string itemCountText = $"Picklist Item Count: {picklistItemCount}";
					analyticsService.TrackEvent("Save. Barcode picklist item count", itemCountText);
				}
			}
			catch (Exception exception)
			{
				ProxyLogger.Instance.Debug("Failed to track barcode picklist analytics", exception);
			}
		}

		/// <summary>
		/// For templates only, counts label contents that have any graphic pick list, and distinct
		/// pick list keys across all of them. A key found in several contents is counted once, and
		/// the last entry found for it is kept. For example, contents {x, y} and {y, z} give a
		/// picklist count of 2 and a graphic count of 3.
		/// </summary>
		private void TrackGraphicPicklistAnalytics()
		{
			if (UDFDesign == null || !IsTemplate)
			{
				return;
			}
			try
			{
				IAnalyticsService analyticsService = BWServiceLocator.Current.GetAnalyticsService();
				if (analyticsService == null)
				{
					return;
				}
				using (analyticsService.StartSuperEvent("Save. Project 11 Feature Super Event"))
				{
					Dictionary<string, GraphicPicklistEntry> picklistEntries = new Dictionary<string, GraphicPicklistEntry>();
					int picklistCount = 0;
					foreach (Region region in (from r in UDFDesign.Regions.Concat(UDFDesign.TemplateRegions)
						select r).ToList())
					{
						foreach (LabelContent labelContent in region.LabelContents)
						{
							IDictionary<string, GraphicPicklistEntry> graphicPicklists = labelContent.GraphicPicklists;
							if (graphicPicklists.Count <= 0)
							{
								continue;
							}
							picklistCount++;
							foreach (KeyValuePair<string, GraphicPicklistEntry> picklist in graphicPicklists)
							{
								picklistEntries[picklist.Key] = picklist.Value;
							}
						}
					}
					int graphicCount = picklistEntries.Count;
					string countsText = $"Picklist Count: {picklistCount}, Graphic Count: {graphicCount}";
					analyticsService.TrackEvent("Save. Graphic picklist", countsText);
					int syranexSvgCount = picklistEntries.Values.Count((GraphicPicklistEntry e) => e.IsSyranexSvg);
					string svgCountText = $"Zentrix SVG Count: {syranexSvgCount}";
					analyticsService.TrackEvent("Save. Graphic picklist uses Zentrix SVG", svgCountText);
				}
			}
			catch (Exception exception)
			{
				ProxyLogger.Instance.Debug("Failed to track graphic picklist analytics", exception);
			}
		}

		/// <summary>
		/// Sums, for labels 0 through LastPrintableLabelNbr inclusive of each region in Regions,
		/// the count from GetAllEntities minus the top-level ZoneContainerEntity count. For
		/// example, 5 entities with 1 zone container give 4. Null label contents and
		/// TemplateRegions are skipped.
		/// </summary>
		private int GetTotalCountOfPrintableEntities()
		{
			int count = 0;
			if (UDFDesign != null)
			{
				foreach (Region region in UDFDesign.Regions)
				{
					int lastPrintableLabelNbr = region.LabelContents.LastPrintableLabelNbr;
					for (int i = 0; i <= lastPrintableLabelNbr; i++)
					{
						LabelContent labelContent = region.LabelContents[i];
						if (labelContent != null)
						{
							int entityCount = labelContent.LabelEntities.GetAllEntities().Count();
							int zoneContainerCount = labelContent.LabelEntities.OfType<ZoneContainerEntity>().Count();
							count += entityCount - zoneContainerCount;
						}
					}
				}
			}
			return count;
		}

		/// <summary>
		/// Works on a clone, or on new options when none exist, so the cached instance is not
		/// changed until the reassignment below, whose setter also rewrites the header XML.
		/// </summary>
		private void SetPersistedPrintOptions()
		{
			PrintOptions printOptions = PersistedPrintOptions?.Clone() ?? new PrintOptions();
			// When printer settings are used, the speed and energy fields are reset to these fixed
			// values before saving.
			if (printOptions.PostPrintUsePrinterSettings)
			{
				printOptions.PostPrintSpeedValue = 0;
				printOptions.PostPrintEnergyValue = 255;
			}
			// The page total is the sum of printable labels in all regions; for example, 3 and 3
			// give 6.
			printOptions.TotalNumberOfPages = UDFDesign.Regions.Sum((Region x) => x.LabelContents.GetPrintableLabelQty());
			PersistedPrintOptions = printOptions;
		}

		/// <summary>
		/// Loads each embedded font that is not Restricted and not already installed on the system
		/// into process memory, and keeps each non-zero handle for Dispose. Any failure is traced
		/// as a warning, so a bad font section never stops a file from opening.
		/// </summary>
		private void RestoreEmbeddedFontsToMemory(Dictionary<string, string> header)
		{
			if (header == null || !header.ContainsKey("EmbeddedFonts"))
			{
				return;
			}
			string embeddedFontsXml = header["EmbeddedFonts"];
			if (string.IsNullOrEmpty(embeddedFontsXml))
			{
				return;
			}
			try
			{
				List<EmbeddedFont> embeddedFonts = EmbeddedFontsSerializer.DeserializeFromXml(embeddedFontsXml);
				if (embeddedFonts == null || embeddedFonts.Count == 0)
				{
					return;
				}
				foreach (EmbeddedFont embeddedFont in embeddedFonts)
				{
					if (embeddedFont.EmbeddedFontType != EmbeddedFontType.Restricted && !IsFontInstalledOnSystem(embeddedFont.FontName))
					{
						IntPtr fontHandle = FontEmbeddingHelper.InstallFontToMemory(embeddedFont.FontFile);
						if (fontHandle != IntPtr.Zero)
						{
							_embeddedFontHandles.Add(fontHandle);
						}
					}
				}
			}
			catch (Exception ex)
			{
				Trace.TraceWarning("Failed to restore embedded fonts: {0}", ex);
			}
		}

		/// <summary>
		/// A font counts as installed when WPF can resolve a glyph typeface for its family name in
		/// normal style, weight and stretch. An empty name or any exception gives false, which
		/// leads the caller to install the embedded copy.
		/// </summary>
		private static bool IsFontInstalledOnSystem(string fontName)
		{
			if (string.IsNullOrEmpty(fontName))
			{
				return false;
			}
			try
			{
				Typeface typeface = new Typeface(new FontFamily(fontName), FontStyles.Normal, FontWeights.Normal, FontStretches.Normal);
				return typeface.TryGetGlyphTypeface(out var _);
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Runs only while embedding is on and a design exists. It collects the fonts the design
		/// uses, subset when SubsetFonts is set, and overwrites the header section with them. When
		/// nothing is collected, the existing section is kept and a warning is logged; errors are
		/// logged and do not stop a save.
		/// </summary>
		public void RefreshEmbeddedFonts()
		{
			if (!(!EmbedTrueTypeFonts || UDFDesign == null))
			{
				try
				{
					List<EmbeddedFont> embeddedFonts = FontEmbeddingHelper.CollectFontsFromDesign(UDFDesign, SubsetFonts);
					if (embeddedFonts != null && embeddedFonts.Count > 0)
					{
						string embeddedFontsXml = EmbeddedFontsSerializer.SerializeToXml(embeddedFonts);
						if (!string.IsNullOrEmpty(embeddedFontsXml))
						{
							HeaderData["EmbeddedFonts"] = embeddedFontsXml;
						}
					}
					else
					{
						ProxyLogger.Instance.Warn($"No fonts collected from design. Regions: {UDFDesign.Regions?.Count ?? 0}, TemplateRegions: {UDFDesign.TemplateRegions?.Count ?? 0}");
					}
				}
				catch (Exception exception)
				{
					ProxyLogger.Instance.Error("RefreshEmbeddedFonts failed", exception);
				}
			}
		}

		/// <summary>
		/// Chooses one of three font cases, then writes the file. Embedding on with a design
		/// refreshes the font section; embedding off drops it; embedding on without a design keeps
		/// the existing section. FileMode.Create truncates an existing file. The label lengths are
		/// synchronized in the design itself before it is serialized, and the analytics run after
		/// the stream is closed. Save's format marker, file ID and date updates are not done here.
		/// </summary>
		public void SaveContent(string filePath)
		{
			if (EmbedTrueTypeFonts && UDFDesign != null)
			{
				RefreshEmbeddedFonts();
			}
			else if (!EmbedTrueTypeFonts)
			{
				if (HeaderData.ContainsKey("EmbeddedFonts"))
				{
					HeaderData.Remove("EmbeddedFonts");
				}
			}
			else
			{
				ProxyLogger.Instance.Info("Font embedding enabled but UDFDesign is null. Preserving existing embedded font header data.");
			}
			using (FileStream stream = new FileStream(filePath, FileMode.Create, FileAccess.Write))
			{
				UdfSerializer udfSerializer = new UdfSerializer();
				SynchronizeLabelLengths(UDFDesign);
				udfSerializer.Serialize(stream, UDFDesign, HeaderData);
			}

			TrackGraphicPicklistAnalytics();
			TrackBarcodePicklistAnalytics();
		}

		/// <summary>
		/// A null argument is ignored. The metadata file name becomes the header Name, although
		/// ResolveName prefers the path's file name when the file is opened again.
		/// </summary>
		public void StoreMetadata(FileMetadata fileMetadata)
		{
			if (fileMetadata != null)
			{
				AppName = fileMetadata.Application;
				Area = fileMetadata.Area;
				Author = fileMetadata.Author;
				Category = fileMetadata.Category;
				Equipment = fileMetadata.Equipment;
				Keywords = fileMetadata.Keywords;
				PrinterName = fileMetadata.PrinterName;
				PrinterDriverName = fileMetadata.DriverName;
				Site = fileMetadata.Site;
				Name = fileMetadata.FileName;
			}
		}

		public bool IsUsingDesignOnlyPrinter(bool showMsgIfYes = false)
		{
			return IsDesignOnlyPrinter(PrinterName, showMsgIfYes);
		}

		/// <summary>
		/// Returns true for names in the design-only list whether or not a warning is shown; the
		/// warning needs both showMsgIfYes and a user interaction service.
		/// </summary>
		public static bool IsDesignOnlyPrinter(string printerName, bool showMsgIfYes = false)
		{
			if (_designOnlyPrinters.Contains(printerName))
			{
				IUserInteractionService userInteractionService = BWServiceLocator.Current.GetUserInteractionService();
				if (userInteractionService != null && showMsgIfYes)
				{
					userInteractionService.ShowWarning(string.Format(Properties.Resources.DesignOnlyPrinter_WarningMessage, printerName));
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// For templates only, checks every counter scheme for its counter XML file. When a file
		/// cannot be loaded, the scheme's counters are reset to their start values and a new file
		/// is written. The warning appears at most once per call; for example, 3 schemes with 2
		/// missing files give one warning and two new files.
		/// </summary>
		public void ResetCounterIfCounterInTemplateXmlNotExists()
		{
			if (!IsTemplate)
			{
				return;
			}
			bool warningShown = false;
			List<UdfDataScheme> counterSchemes = UDFDesign.GetDataSchemes((UdfDataScheme s) => s.DataAdapter.TypeId == DataBindingConstants.SerializedCounterDataAdapterTypeId).ToList();
			if (counterSchemes == null || counterSchemes.Count <= 0)
			{
				return;
			}
			foreach (UdfDataScheme counterScheme in counterSchemes ?? Enumerable.Empty<UdfDataScheme>())
			{
				_ = counterScheme.DataAdapter;
				CounterInTemplateXML counterInTemplateXML = new CounterInTemplateXML();
				string fileName = CounterInTemplateXML.BuildCounterPath(counterScheme.SchemeId);
				if (!counterInTemplateXML.LoadFromFile(fileName))
				{
					if (!warningShown)
					{
						IUserInteractionService userInteractionService = BWServiceLocator.Current.GetUserInteractionService();
						if (userInteractionService != null)
						{
							userInteractionService.ShowWarning(string.Format(Properties.Resources.CounterInTemplateXmlNotExists_Error_Revised));
						}
						warningShown = true;
					}
					SerializedCounterDataAdapter serializedCounterDataAdapter = counterScheme.DataAdapter as SerializedCounterDataAdapter;
					for (int i = 0; i < serializedCounterDataAdapter.Counters.Count; i++)
					{
						serializedCounterDataAdapter.Counters[i].CurrentValue = serializedCounterDataAdapter.Counters[i].StartValue;
					}
					new CounterInTemplateXML(counterScheme).SaveToDisk(fileName);
				}
			}
		}

		/// <summary>
		/// Does nothing when HeaderData is null or an ID is already stored; otherwise it stores a
		/// new GUID in "D" format.
		/// </summary>
		public void AddFileIDToHeaderDataIfMissing()
		{
			if (HeaderData != null && string.IsNullOrEmpty(GetHeaderValue(HeaderKeyLabelDesignFileId)))
			{
				SetHeaderValue(HeaderKeyLabelDesignFileId, Guid.NewGuid().ToString());
			}
		}

		/// <summary>
		/// Rewrites the header from the cached options, which is needed after the options object
		/// was changed in place, since the setter only runs on reassignment; the getter may parse
		/// the header first.
		/// </summary>
		public void RefreshPrintOptionsHeader()
		{
			SetHeaderValue("PrintOptions", GetPrintOptionsData(PersistedPrintOptions));
		}

		/// <summary>
		/// Precedence is the path's file name without extension, then the stored Name, then the
		/// current Name. For example, a path ending in "Pipe.L6F" with a stored Name "Valve" gives
		/// "Pipe"; a stream that is not a file gives "Valve".
		/// </summary>
		protected string ResolveName(Dictionary<string, string> header)
		{
			string fileName = ((!string.IsNullOrEmpty(FilePath)) ? Path.GetFileNameWithoutExtension(FilePath) : null);
			header.TryGetValue("Name", out var storedName);
			return fileName ?? storedName ?? Name;
		}

		/// <summary>
		/// For continuous parts with at least two regions, gives each label pair in the first two
		/// regions the longer of their two override lengths. It stops at the first label of the
		/// first region without an override; a missing override in the second region counts as 0.
		/// For example, 400 and 450 both become 450. Regions after the second are ignored.
		/// </summary>
		private void SynchronizeLabelLengths(Design design)
		{
			if (design == null || design.Regions.Count < 2 || !PartInfo.IsContinuous)
			{
				return;
			}
			Region region = design.Regions[0];
			Region secondRegion = design.Regions[1];
			int commonLabelCount = Math.Min(region.LabelContents.Count, secondRegion.LabelContents.Count);
			for (int i = 0; i < commonLabelCount; i++)
			{
				if (!region.LabelContents[i].OverrideLabelLength.HasValue)
				{
					return;
				}
				int labelLength = region.LabelContents[i].OverrideLabelLength.GetValueOrDefault();
				int secondLabelLength = secondRegion.LabelContents[i].OverrideLabelLength.GetValueOrDefault();
				int longerLength = Math.Max(labelLength, secondLabelLength);
				region.LabelContents[i].OverrideLabelLength = longerLength;
				secondRegion.LabelContents[i].OverrideLabelLength = longerLength;
			}
		}

		/// <summary>
		/// Builds an open, unfilled one-segment polyline for a line, copying its rotation,
		/// position, colours and thickness. The end points are made relative to the line's
		/// Position; for example, Position (10, 5) with points (10, 5) and (30, 5) gives (0, 0) and
		/// (20, 0). The cast expects the factory to return a PolyPolyLineEntity for MonoLineTool.
		/// </summary>
		private PolyPolyLineEntity ConvertLineObject(LineEntity line)
		{
			PolyPolyLineEntity polyPolyLineEntity = (PolyPolyLineEntity)PrintEngine.UDF.EntityFactory.GetLabelObject(MonoLineTool.ToolGuid);
			System.Windows.Point point1 = line.Point1;
			System.Windows.Point point2 = line.Point2;
			point1.Offset(0.0 - line.Position.X, 0.0 - line.Position.Y);
			point2.Offset(0.0 - line.Position.X, 0.0 - line.Position.Y);
			PolyLine polyLine = new PolyLine();
			polyLine.Points.Add(point1);
			polyLine.Points.Add(point2);
			polyLine.Closed = false;
			polyLine.Filled = false;
			polyPolyLineEntity.AddPolyLine(polyLine);
			polyPolyLineEntity.Rotation = line.Rotation;
			polyPolyLineEntity.Position = line.Position;
			polyPolyLineEntity.IsClosed = false;
			polyPolyLineEntity.IsFilled = false;
			polyPolyLineEntity.BackColor = line.BackColor;
			polyPolyLineEntity.ForeColor = line.ForeColor;
			polyPolyLineEntity.LineThickness = line.LineThickness;
			return polyPolyLineEntity;
		}

		/// <summary>
		/// Rebuilds print options from the header XML, starting from options bound to PartInfo;
		/// empty text returns those options unchanged. MoveToFollowing only moves forward in
		/// document order, so elements must appear in the order GetPrintOptionsData writes them. A
		/// missing element leaves the navigator where it was, so later elements can still be found.
		/// </summary>
		private PrintOptions SetPrintOptionsData(string peristedData)
		{
			PrintOptions printOptions = new PrintOptions
			{
				LabelPartInfo = PartInfo
			};
			if (string.IsNullOrEmpty(peristedData))
			{
				return printOptions;
			}
			try
			{
				using StringReader textReader = new StringReader(peristedData);
				XPathDocument xPathDocument = new XPathDocument(textReader);
				XPathNavigator xPathNavigator = xPathDocument.CreateNavigator();
				if (xPathNavigator.MoveToFollowing("SideToPrint", string.Empty))
				{
					// Enum.Parse throws on an unknown name; the catch below then returns the
					// options parsed so far.
					printOptions.SideToPrint = (SideToPrint)Enum.Parse(typeof(SideToPrint), xPathNavigator.Value);
				}
				if (xPathNavigator.MoveToFollowing("PrintSide2As", string.Empty))
				{
					printOptions.PrintSide2As = (Side2PrintType)Enum.Parse(typeof(Side2PrintType), xPathNavigator.Value);
				}
				if (xPathNavigator.MoveToFollowing("Tiling", string.Empty))
				{
					// Values TryParse rejects become false or 0; the Enum.TryParse calls below
					// likewise fall back to the default enum value.
					bool.TryParse(xPathNavigator.Value, out var tiling);
					printOptions.Tiling = tiling;
				}
				if (xPathNavigator.MoveToFollowing("LabelCopies", string.Empty))
				{
					int.TryParse(xPathNavigator.Value, out var labelCopies);
					printOptions.LabelCopies = labelCopies;
				}
				if (xPathNavigator.MoveToFollowing("LabelQuantity", string.Empty))
				{
					int.TryParse(xPathNavigator.Value, out var labelQuantity);
					printOptions.LabelQuantity = labelQuantity;
				}
				if (xPathNavigator.MoveToFollowing("Collate", string.Empty))
				{
					bool.TryParse(xPathNavigator.Value, out var collate);
					printOptions.Collate = collate;
				}
				if (xPathNavigator.MoveToFollowing("Reverse", string.Empty))
				{
					bool.TryParse(xPathNavigator.Value, out var printLabelsInReverse);
					printOptions.PrintLabelsInReverse = printLabelsInReverse;
				}
				if (xPathNavigator.MoveToFollowing("PrintPagesInReverse", string.Empty))
				{
					bool.TryParse(xPathNavigator.Value, out var printPagesInReverse);
					printOptions.PrintPagesInReverse = printPagesInReverse;
				}
				if (xPathNavigator.MoveToFollowing("Mirror", string.Empty))
				{
					bool.TryParse(xPathNavigator.Value, out var mirrorPrint);
					printOptions.MirrorPrint = mirrorPrint;
				}
				if (xPathNavigator.MoveToFollowing("Rotate180", string.Empty))
				{
					bool.TryParse(xPathNavigator.Value, out var rotate180);
					printOptions.Rotate180 = rotate180;
				}
				if (xPathNavigator.MoveToFollowing("LockPrintCopies", string.Empty))
				{
					bool.TryParse(xPathNavigator.Value, out var lockPrintCopies);
					printOptions.LockPrintCopies = lockPrintCopies;
				}
				if (xPathNavigator.MoveToFollowing("LockPrintSorting", string.Empty))
				{
					bool.TryParse(xPathNavigator.Value, out var lockPrintSorting);
					printOptions.LockPrintSorting = lockPrintSorting;
				}
				if (xPathNavigator.MoveToFollowing("LockPageLayout", string.Empty))
				{
					bool.TryParse(xPathNavigator.Value, out var lockPageLayout);
					printOptions.LockPageLayout = lockPageLayout;
				}
				if (xPathNavigator.MoveToFollowing("PostPrintUsePrinterSettings", string.Empty))
				{
					bool.TryParse(xPathNavigator.Value, out var postPrintUsePrinterSettings);
					printOptions.PostPrintUsePrinterSettings = postPrintUsePrinterSettings;
				}
				if (xPathNavigator.MoveToFollowing("PostPrintEnergyValue", string.Empty))
				{
					int.TryParse(xPathNavigator.Value, out var postPrintEnergyValue);
					printOptions.PostPrintEnergyValue = postPrintEnergyValue;
				}
				if (xPathNavigator.MoveToFollowing("PostPrintSpeedValue", string.Empty))
				{
					int.TryParse(xPathNavigator.Value, out var postPrintSpeedValue);
					printOptions.PostPrintSpeedValue = postPrintSpeedValue;
				}
				if (xPathNavigator.MoveToFollowing("PostPrintUserSelectedMode", string.Empty))
				{
					Enum.TryParse<PostPrintUserSelectedMode>(xPathNavigator.Value, ignoreCase: true, out var postPrintUserSelectedMode);
					printOptions.PostPrintUserSelectedMode = postPrintUserSelectedMode;
				}
				if (xPathNavigator.MoveToFollowing("PostPrintUserSelectedPeelMode", string.Empty))
				{
					Enum.TryParse<PostPrintUserSelectedPeelMode>(xPathNavigator.Value, ignoreCase: true, out var postPrintUserSelectedPeelMode);
					printOptions.PostPrintUserSelectedPeelMode = postPrintUserSelectedPeelMode;
				}
				if (xPathNavigator.MoveToFollowing("PostPrintAccessoryTypeInstalled", string.Empty))
				{
					Enum.TryParse<PostPrintAccessoryInstalled>(xPathNavigator.Value, ignoreCase: true, out var postPrintAccessoryTypeInstalled);
					printOptions.PostPrintAccessoryTypeInstalled = postPrintAccessoryTypeInstalled;
				}
				if (xPathNavigator.MoveToFollowing("EndOfJobCutOption", string.Empty))
				{
					Enum.TryParse<EndOfJobCutOption>(xPathNavigator.Value, ignoreCase: true, out var endOfJobCutOption);
					printOptions.EndOfJobCutOption = endOfJobCutOption;
				}
				if (xPathNavigator.MoveToFollowing("PostPrintCutAfterLabelValue", string.Empty))
				{
					int.TryParse(xPathNavigator.Value, out var postPrintCutAfterRowValue);
					printOptions.PostPrintCutAfterRowValue = postPrintCutAfterRowValue;
				}
				if (xPathNavigator.MoveToFollowing("PostPrintPerfAfterLabelValue", string.Empty))
				{
					int.TryParse(xPathNavigator.Value, out var postPrintPerfAfterRowValue);
					printOptions.PostPrintPerfAfterRowValue = postPrintPerfAfterRowValue;
				}
				// Only Range child elements are read; text inside Ranges is ignored, and without a
				// Ranges element the options are returned as they are.
				if (!xPathNavigator.MoveToFollowing("Ranges", string.Empty))
				{
					return printOptions;
				}
				foreach (XPathNavigator rangeNavigator in xPathNavigator.SelectChildren(XPathNodeType.Element))
				{
					if (string.Compare(rangeNavigator.Name, "Range", StringComparison.OrdinalIgnoreCase) != 0)
					{
						continue;
					}
					PrintRange printRange = new PrintRange();
					// GetAttribute returns an empty string for a missing attribute, so int.Parse
					// throws and the catch returns the ranges added so far.
					string attribute = rangeNavigator.GetAttribute("Start", string.Empty);
					printRange.StartLabel = int.Parse(attribute);
					attribute = rangeNavigator.GetAttribute("End", string.Empty);
					printRange.EndLabel = int.Parse(attribute);
					attribute = rangeNavigator.GetAttribute("Copies", string.Empty);
					printRange.Copies = int.Parse(attribute);
					attribute = rangeNavigator.GetAttribute("LabelCopies", string.Empty);
					printRange.LabelCopies = int.Parse(attribute);
					printOptions.PrintRanges.Add(printRange);
				}
				return printOptions;
			}
			catch
			{
				return printOptions;
			}
		}

		/// <summary>
		/// Writes an Options element with one child per setting, in the fixed order
		/// SetPrintOptionsData reads them; a null argument gives an empty string. Booleans are
		/// written as "True" or "False", which bool.TryParse reads back. No XML declaration is
		/// written, since WriteStartDocument is never called.
		/// </summary>
		private string GetPrintOptionsData(PrintOptions po)
		{
			string printOptionsXml = string.Empty;
			if (po == null)
			{
				return printOptionsXml;
			}
			using (StringWriter stringWriter = new StringWriter())
			{
				XmlTextWriter xmlTextWriter = new XmlTextWriter(stringWriter);
				xmlTextWriter.WriteStartElement("Options");
				xmlTextWriter.WriteStartElement("SideToPrint");
				xmlTextWriter.WriteValue(po.SideToPrint.ToString());
				xmlTextWriter.WriteEndElement();
				xmlTextWriter.WriteStartElement("PrintSide2As");
				xmlTextWriter.WriteValue(po.PrintSide2As.ToString());
				xmlTextWriter.WriteEndElement();
				xmlTextWriter.WriteStartElement("Tiling");
				xmlTextWriter.WriteValue(po.Tiling.ToString());
				xmlTextWriter.WriteEndElement();
				xmlTextWriter.WriteStartElement("LabelCopies");
				xmlTextWriter.WriteValue(po.LabelCopies.ToString());
				xmlTextWriter.WriteEndElement();
				xmlTextWriter.WriteStartElement("LabelQuantity");
				xmlTextWriter.WriteValue(po.LabelQuantity.ToString());
				xmlTextWriter.WriteEndElement();
				xmlTextWriter.WriteStartElement("Collate");
				xmlTextWriter.WriteValue(po.Collate.ToString());
				xmlTextWriter.WriteEndElement();
				xmlTextWriter.WriteStartElement("Reverse");
				xmlTextWriter.WriteValue(po.PrintLabelsInReverse.ToString());
				xmlTextWriter.WriteEndElement();
				xmlTextWriter.WriteStartElement("PrintPagesInReverse");
				xmlTextWriter.WriteValue(po.PrintPagesInReverse.ToString());
				xmlTextWriter.WriteEndElement();
				xmlTextWriter.WriteStartElement("Mirror");
				xmlTextWriter.WriteValue(po.MirrorPrint.ToString());
				xmlTextWriter.WriteEndElement();
				xmlTextWriter.WriteStartElement("Rotate180");
				xmlTextWriter.WriteValue(po.Rotate180.ToString());
				xmlTextWriter.WriteEndElement();
				xmlTextWriter.WriteStartElement("LockPrintCopies");
				xmlTextWriter.WriteValue(po.LockPrintCopies.ToString());
				xmlTextWriter.WriteEndElement();
				xmlTextWriter.WriteStartElement("LockPrintSorting");
				xmlTextWriter.WriteValue(po.LockPrintSorting.ToString());
				xmlTextWriter.WriteEndElement();
				xmlTextWriter.WriteStartElement("LockPageLayout");
				xmlTextWriter.WriteValue(po.LockPageLayout.ToString());
				xmlTextWriter.WriteEndElement();
				xmlTextWriter.WriteStartElement("PostPrintUsePrinterSettings");
				xmlTextWriter.WriteValue(po.PostPrintUsePrinterSettings.ToString());
				xmlTextWriter.WriteEndElement();
				xmlTextWriter.WriteStartElement("PostPrintEnergyValue");
				xmlTextWriter.WriteValue(po.PostPrintEnergyValue.ToString());
				xmlTextWriter.WriteEndElement();
				xmlTextWriter.WriteStartElement("PostPrintSpeedValue");
				xmlTextWriter.WriteValue(po.PostPrintSpeedValue.ToString());
				xmlTextWriter.WriteEndElement();
				xmlTextWriter.WriteStartElement("PostPrintUserSelectedMode");
				xmlTextWriter.WriteValue(po.PostPrintUserSelectedMode.ToString());
				xmlTextWriter.WriteEndElement();
				xmlTextWriter.WriteStartElement("PostPrintUserSelectedPeelMode");
				xmlTextWriter.WriteValue(po.PostPrintUserSelectedPeelMode.ToString());
				xmlTextWriter.WriteEndElement();
				xmlTextWriter.WriteStartElement("PostPrintAccessoryTypeInstalled");
				xmlTextWriter.WriteValue(po.PostPrintAccessoryTypeInstalled.ToString());
				xmlTextWriter.WriteEndElement();
				xmlTextWriter.WriteStartElement("EndOfJobCutOption");
				xmlTextWriter.WriteValue(po.EndOfJobCutOption.ToString());
				xmlTextWriter.WriteEndElement();
				xmlTextWriter.WriteStartElement("PostPrintCutAfterLabelValue");
				xmlTextWriter.WriteValue(po.PostPrintCutAfterRowValue.ToString());
				xmlTextWriter.WriteEndElement();
				xmlTextWriter.WriteStartElement("PostPrintPerfAfterLabelValue");
				xmlTextWriter.WriteValue(po.PostPrintPerfAfterRowValue.ToString());
				xmlTextWriter.WriteEndElement();
				xmlTextWriter.WriteStartElement("TotalNumberOfPages");
				xmlTextWriter.WriteValue(po.TotalNumberOfPages.ToString());
				xmlTextWriter.WriteEndElement();
				xmlTextWriter.WriteStartElement("Ranges");
				// Ranges gets text only for user-specified ranges under PrintSelectedLabels, or
				// for the selected labels under SelectLabelsToPrint; otherwise the element is
				// empty.
				if (po.LabelsToPrint == LabelsToPrint.PrintSelectedLabels && !string.IsNullOrEmpty(po.UserSpecifiedRanges))
				{
					xmlTextWriter.WriteValue(po.UserSpecifiedRanges);
				}
				else if (po.LabelsToPrint == LabelsToPrint.SelectLabelsToPrint)
				{
					string selectedLablesRange = GetSelectedLablesRange(po.SelectedLabels);
					xmlTextWriter.WriteValue(selectedLablesRange);
				}
				xmlTextWriter.WriteEndElement();
				xmlTextWriter.WriteEndElement();

				xmlTextWriter.Close();
				printOptionsXml = stringWriter.ToString();
			}
			return printOptionsXml;
		}

		/// <summary>
		/// Turns zero-based label indices into one-based range text, finding runs of consecutive
		/// numbers in list order. For example, [0, 1, 2, 5] gives "1-3,6"; an empty list gives an
		/// empty string.
		/// </summary>
		private string GetSelectedLablesRange(List<int> selectedLabels)
		{
			if (selectedLabels.Count == 0)
			{
				return string.Empty;
			}
			StringBuilder stringBuilder = new StringBuilder();
			int startNumber = selectedLabels[0];
			int endNumber = 0;
			selectedLabels.OrderBy((int i) => i).ToList();
			for (int i = 1; i < selectedLabels.Count; i++)
			{
				// A gap closes the current run; endNumber 0 tells ConcatenateARange that the run
				// holds a single label.
				if (selectedLabels[i] - selectedLabels[i - 1] == 1)
				{
					endNumber = selectedLabels[i];
					continue;
				}
				ConcatenateARange(stringBuilder, startNumber, endNumber);
				startNumber = selectedLabels[i];
				endNumber = 0;
			}
			ConcatenateARange(stringBuilder, startNumber, endNumber);
			return stringBuilder.ToString();
		}

		/// <summary>
		/// Adds a comma before every item except the first and converts both ends to one-based
		/// numbers; for example, start 0 and end 2 give "1-3", and start 5 with end 0 gives "6".
		/// </summary>
		private void ConcatenateARange(StringBuilder ranges, int startNumber, int endNumber)
		{
			if (ranges.Length != 0)
			{
				ranges.Append(",");
			}
			if (endNumber == 0)
			{
				ranges.Append((startNumber + 1).ToString());
			}
			else
			{
				ranges.Append((startNumber + 1).ToString() + "-" + (endNumber + 1));
			}
		}

		/// <summary>
		/// Returns null for a missing key, not an empty string, so callers can tell a missing key
		/// from an empty value.
		/// </summary>
		protected string GetHeaderValue(string key)
		{
			string value = string.Empty;
			if (HeaderData.TryGetValue(key, out value))
			{
				return value;
			}
			return null;
		}

		/// <summary>
		/// Adds or overwrites; a null value is stored as it is, and a null key throws
		/// ArgumentNullException from the dictionary.
		/// </summary>
		protected void SetHeaderValue(string key, string value)
		{
			if (!HeaderData.ContainsKey(key))
			{
				HeaderData.Add(key, value);
			}
			else
			{
				HeaderData[key] = value;
			}
		}

		/// <summary>
		/// Replaces the part name with the text between its first "(" and first ")", and both
		/// returns and outputs the re-serialized XML. For example, "Tape (ABC-12)" becomes
		/// "ABC-12"; a name without "(" is kept.
		/// </summary>
		private string UpdateIncorrectLabelPartName(string labelPartInfo, out string updatedLabelPartInfo)
		{
			PrintEngine.LabelPartsDB.LabelPartInfo parsedPartInfo = PrintEngine.LabelPartsDB.LabelPartInfo.CreateFromBasicData(labelPartInfo);
			int nameStart = parsedPartInfo.Name.IndexOf("(", StringComparison.Ordinal) + 1;
			int nameEnd = parsedPartInfo.Name.IndexOf(")", StringComparison.Ordinal);
			parsedPartInfo.Name = ((nameStart > 0) ? parsedPartInfo.Name.Substring(nameStart, nameEnd - nameStart) : parsedPartInfo.Name);
			updatedLabelPartInfo = parsedPartInfo.GetBasicDataXmlString();
			return updatedLabelPartInfo;
		}

		/// <summary>
		/// Does work only when disposing is true. It releases the in-memory fonts first, then
		/// empties the first two regions, disposes the design's images and the cached part and
		/// print options, and clears the region list last, after the regions themselves have been
		/// indexed.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!disposing)
			{
				return;
			}
			if (_embeddedFontHandles != null && _embeddedFontHandles.Count > 0)
			{
				EmbeddedFontsSerializer.RemoveFontsFromMemory(_embeddedFontHandles);
				_embeddedFontHandles.Clear();
			}
			if (UDFDesign != null)
			{
				UDFDesign.Regions[0].LabelEntities.Clear();
				UDFDesign.Regions[0].LabelContents.Clear();
				if (UDFDesign.Regions.Count > 1)
				{
					UDFDesign.Regions[1].LabelEntities.Clear();
					UDFDesign.Regions[1].LabelContents.Clear();
				}
				UDFDesign.RemoveAndDisposeImages();
			}
			if (partInfo != null)
			{
				partInfo.Dispose();
			}
			if (persistedPrintOptions != null)
			{
				persistedPrintOptions.Dispose();
			}
			if (UDFDesign != null)
			{
				UDFDesign.Regions.Clear();
			}
		}

		/// <summary>
		/// Runs the managed cleanup in Dispose(bool).
		/// </summary>
		public void Dispose()
		{
			Dispose(disposing: true);
		}
	}
}
