/*
 * String keys that name values kept on work items, grouped into common fields, reprint data, child
 * work item links and per-print values.
 */
namespace SolriVia
{
	/// <remarks>
	/// Fields common to both print and convert channels
	/// </remarks>
	internal static class WorkItemFields
	{
		#region Common
		internal const string InputDataFilePath = "InputDataFilePath";
	    internal const string EplanJsonData = "EplanJsonData";
        internal const string EplanCategory = "EplanCategory";
        internal const string CreateDateTime = "CreateDateTime";
		/// <summary>
		/// The constant's name and its text differ, so code must use the constant. A key written as
		/// CopyCount is a different entry from NumberOfLabelCopies further down.
		/// </summary>
		internal const string DefaultCopyCount = "CopyCount";
		internal const string DefaultTemplateOverride = "DefaultTemplateOverride";
		internal const string TemplateOverridePaths = "TemplateOverridePaths";
		internal const string LabelCount = "LabelCount";
		internal const string ImportDataScheme = "ImportDataScheme";
		internal const string GeneratedLabelFile = "GeneratedLabelFile";

		/// <summary>
		/// Same text as the WorkItemType enum's name, but it is only a string key.
		/// </summary>
		internal const string WorkItemType = "WorkItemType";

		internal const string ChildWorkItems = "ChildWorkItems";
		internal const string ChildWorkItemPrinterName = "ChildWorkItemPrinterName";
		/// <summary>
		/// This key and ItemPrintedSuccessfully below hold different strings, so they name separate
		/// entries. Each value must be matched exactly as written.
		/// </summary>
		internal const string ChildWorkItemPrintedSuccesfully = "ChildWorkItemPrintedSuccesfully";
		/// <summary>
		/// Stored as ColumnCountValid, without the Is prefix.
		/// </summary>
		internal const string IsColumnCountValid = "ColumnCountValid";
		#endregion

		#region Reprint
		internal const string IsReprint = "IsReprint";
		/// <summary>
		/// The input and output reprint data formats are separate keys, and a third key holds the
		/// output file path format.
		/// </summary>
		internal const string OutputReprintDataPathFormat = "OutputReprintDataPathFormat";
		internal const string InputReprintDataPathFormat = "InputReprintDataPathFormat";
		internal const string OutputReprintFilePathFormat = "OutputReprintFilePathFormat";
		internal const string ReprintWorkFolder = "ReprintWorkFolder";
		internal const string ReprintGuid = "ReprintGuid";
		internal const string ReprintIndex = "ReprintIndex";
		internal const string ReprintOriginalFileName = "ReprintOriginalFileName";
		internal const string ReprintOriginalDateTimeOfPrint = "ReprintOriginalDateTimeOfPrint";
		internal const string ReprintPrinterName = "ReprintPrinterName";
		internal const string ReprintCode = "ReprintCode";
		internal const string ReprintRequestPath = "ReprintRequestPath";
		#endregion

		#region Child Work Items
		internal const string ParentWorkItem = "ParentWorkItem";
		internal const string ItemPrintedSuccessfully = "ItemPrintedSuccesfully";
		#endregion

		//Prints
		internal const string NumberOfLabelCopies = "NumberOfLabelCopies";
		internal const string CounterSchemeDictionary = "CounterSchemeDictionary";
		internal const string LabelCopiesIndex = "LabelCopiesIndex";
	}
}
