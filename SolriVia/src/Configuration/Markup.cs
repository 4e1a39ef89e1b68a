/*
 * Central string table for the channel configuration XML: the namespace URI and its prefix, then
 * attribute names and element names in two nested classes. Code that reads or writes the
 * configuration uses these constants so that both sides spell each name the same way. XML names
 * are case-sensitive, so changing a value here changes which elements and attributes are matched.
 * Several constants are named differently from the text they hold, and only the value appears in
 * the files.
 */
namespace SolriVia.Configuration
{
	internal static class Markup
	{
		/// <summary>
		/// Elements must be in this URI for prefixed XPath queries bound through NamespacePrefix to
		/// find them. FieldMapSerializer's parameterless constructor passes the same prefix and URI
		/// as literals instead of reading these constants, so editing them here does not affect it.
		/// </summary>
		internal const string Namespace = "uri://SyranexCorp/DataAutomation/ChannelConfig/2015-04-24";
		internal const string NamespacePrefix = "cc";

		internal static class Attribute
		{
			/// <summary>
			/// Hyphenated, unlike the camelCase names around it; it must be matched exactly as
			/// written.
			/// </summary>
			internal const string MaxAllowed = "max-allowed";
			internal const string EnableTemplateOverrideByRow = "enableTemplateOverrideByRow";
			internal const string Name = "name";
			internal const string Index = "index";
			internal const string ChannelID = "channelID";
			internal const string ChannelGuid = "channelGuid";
			internal const string Path = "path";
			internal const string FileName = "filename";
			internal const string FilePath = "filepath";
			internal const string FileFilter = "fileFilter";
			internal const string DisplayName = "displayName";
			internal const string PartiallyConfigured = "partiallyConfigured";
			internal const string HasEverStarted = "hasEverStarted";
			internal const string Enabled = "enabled";
			internal const string Active = "active";
			internal const string HasHeaderRow = "hasHeaderRow";
			internal const string Delimiter = "delimiter";
			internal const string Encapsulator = "encapsulator";
			internal const string Key = "key";
			internal const string Source = "source";
			internal const string Target = "target";
			internal const string Value = "value";
			/// <summary>
			/// In this constant and the next few, the identifier differs from the stored text; this
			/// one is written to files as duplicateToSide2.
			/// </summary>
			internal const string PrinterDuplicateDataSide2 = "duplicateToSide2";
			internal const string PrinterSecondSideReverse = "printSide2InReverse";
			internal const string PrintReverse = "reverseOrder";
			internal const string PrintSeparatorAtStart = "separatorAtStart";
			internal const string PrintSeparatorAtEnd = "separatorAtEnd";
			internal const string VerifyInstalledPart = "verifyInstalledPart";
			internal const string PrinterFriendlyName = "friendlyName";
			internal const string ShouldGenerateReprints = "shouldGenerateReprints";
			internal const string IPAddress = "ipAddress";
			internal const string PortNumber = "portNumber";
			internal const string EPlanCategory = "ePlanSampleCategory";
			internal const string SelectedDefinitionOption = "selectedDefinitionOption";
			internal const string ColumnName = "columnName";
			internal const string UseSelectedTemplateList = "useSelectedTemplateList";
		}

		internal static class Tag
		{
			internal const string Config = "Config";
			internal const string PrintChannel = "PrintChannel";
			internal const string ConvertChannel = "ConvertChannel";
			internal const string DefinitionStep = "DefinitionStep";
			internal const string WatchFolder = "WatchFolder";
			internal const string ErrorFolder = "ErrorFolder";
			internal const string SuccessFolder = "SuccessFolder";
			internal const string WorkFolder = "WorkFolder";
			internal const string NetworkConfiguration = "NetworkConfiguration";
			internal const string EPlanSampleCategory = "EPlanSampleCategory";
			internal const string ControlVariables = "ControlVariables";
			internal const string LabelCountOverride = "LabelCountOverride";
			internal const string PrinterOverride = "PrinterOverride";
			internal const string TemplateOverride = "TemplateOverride";
			internal const string AdapterSettings = "AdapterSettings";
			/// <summary>
			/// The FieldMap, ColumnSources, ColumnSource, EntityTargets, EntityTarget, Bindings and
			/// Binding values match the literals that FieldMapSerializer writes and queries.
			/// </summary>
			internal const string FieldMap = "FieldMap";
			internal const string TemplateOverrideFieldMaps = "TemplateOverrideFieldMaps";
			internal const string OverrideFieldMap = "OverrideFieldMap";
			internal const string OverrideTemplateFilepath = "OverrideTemplateFilepath";
			internal const string ColumnSources = "ColumnSources";
			internal const string ColumnSource = "ColumnSource";
			internal const string EntityTargets = "EntityTargets";
			internal const string EntityTarget = "EntityTarget";
			internal const string Bindings = "Bindings";
			internal const string Binding = "Binding";
			internal const string Defaults = "Defaults";
			internal const string Template = "Template";
			internal const string SampleData = "SampleData";
			internal const string LabelCount = "LabelCount";
			internal const string Printer = "Printer";
			/// <summary>
			/// Written to files as TwoSidedInfo, not as the identifier's name.
			/// </summary>
			internal const string TwoSidedPrinting = "TwoSidedInfo";
			internal const string Converter = "Converter";
			internal const string Arguments = "Arguments";
		}
	}
}
