namespace SolriVia
{
	/// <summary>
	/// The work item keys as the steps name them; each points at its entry in WorkItemFields.
	/// </summary>
	internal static class WorkItemFieldNames
	{
		/// <summary>
		/// Each key takes its value from WorkItemFields, so a work item field written through
		/// either class is read back through the other under the same string.
		/// </summary>
		internal const string ChildWorkItemPrintedSuccesfully = WorkItemFields.ChildWorkItemPrintedSuccesfully;
		internal const string ChildWorkItemPrinterName = WorkItemFields.ChildWorkItemPrinterName;
		internal const string ChildWorkItems = WorkItemFields.ChildWorkItems;
		internal const string CreateDateTime = WorkItemFields.CreateDateTime;
		internal const string EplanCategory = WorkItemFields.EplanCategory;
		internal const string EplanJsonData = WorkItemFields.EplanJsonData;
		internal const string InputDataFilePath = WorkItemFields.InputDataFilePath;
		internal const string InputReprintDataPathFormat = WorkItemFields.InputReprintDataPathFormat;
		internal const string IsReprint = WorkItemFields.IsReprint;
		/// <summary>
		/// Here the name on the left has one "s" in Succesfully and the WorkItemFields entry has
		/// two. Both name the same string.
		/// </summary>
		internal const string ItemPrintedSuccesfully = WorkItemFields.ItemPrintedSuccessfully;
		internal const string LabelCount = WorkItemFields.LabelCount;
		internal const string ParentWorkItem = WorkItemFields.ParentWorkItem;
		internal const string ReprintCode = WorkItemFields.ReprintCode;
		internal const string ReprintGuid = WorkItemFields.ReprintGuid;
		internal const string ReprintIndex = WorkItemFields.ReprintIndex;
		internal const string ReprintOriginalFileName = WorkItemFields.ReprintOriginalFileName;
		internal const string ReprintPrinterName = WorkItemFields.ReprintPrinterName;
		internal const string ReprintRequestPath = WorkItemFields.ReprintRequestPath;
		internal const string ReprintWorkFolder = WorkItemFields.ReprintWorkFolder;
		internal const string TemplateOverridePaths = WorkItemFields.TemplateOverridePaths;
		internal const string WorkItemType = WorkItemFields.WorkItemType;
	}
}
