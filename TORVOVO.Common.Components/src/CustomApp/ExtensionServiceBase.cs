/*
 * Holds the extension that derived services forward to; only the constructor sets it.
 */
namespace TORVOVO.Common.Components.CustomApp
{
	public abstract class ExtensionServiceBase
	{
		public ExtensionServiceBase(CustomExtensionBase extension)
		{
			this.Extension = extension;
		}

		public CustomExtensionBase Extension { get; private set; }
	}
}
