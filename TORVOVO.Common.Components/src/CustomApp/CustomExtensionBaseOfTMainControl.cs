/*
 * Lets an extension name its main control type: CreateMainControl builds a new TMainControl
 * through the new() constraint, and MainControl casts the base's control back to that type.
 */
namespace TORVOVO.Common.Components.CustomApp
{
	using System;
	using System.Windows;
	using TORVOVO.ShellAppCommunication.AddInView;

	public abstract class CustomExtensionBase<TMainControl> : CustomExtensionBase, IApplicationCustomExtensionService, IApplicationFileService where TMainControl : FrameworkElement, new()
	{
		public CustomExtensionBase(Type applicationType, string applicationId)
			: base(typeof(CustomExtensionBase), applicationId)
		{
		}

		public new TMainControl MainControl
		{
			get
			{
				return (TMainControl)base.MainControl;
			}
		}

		protected override UIElement CreateMainControl()
		{
			return new TMainControl();
		}
	}
}
