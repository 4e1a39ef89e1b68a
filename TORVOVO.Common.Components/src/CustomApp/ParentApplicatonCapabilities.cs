/*
 * Holds three flags for what the parent application allows, with private setters. The label editor
 * reads SupportSaveOperation through the service locator to choose between a save prompt and a
 * plain close prompt.
 */
using System.Windows;

namespace TORVOVO.Common.Components.CustomApp
{
	public class ParentApplicatonCapabilities
	{
		public ParentApplicatonCapabilities(bool supportSaveOperation, bool supportRemoveOperation, bool allowModifyNonTemplateItems)
		{
			this.SupportSaveOperation = supportSaveOperation;
			this.SupportRemoveOperation = supportRemoveOperation;
			this.AllowModifyNonTemplateItems = allowModifyNonTemplateItems;
		}

		public bool SupportSaveOperation { get; private set; }

		public bool SupportRemoveOperation { get; private set; }

		public bool AllowModifyNonTemplateItems { get; private set; }
	}
}
