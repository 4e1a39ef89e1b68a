/*
 * Implements IApplicationFileService by forwarding each member to the wrapped extension. The
 * path-based members are virtual so subclasses can intercept them; the stream overload is not.
 */
namespace TORVOVO.Common.Components.CustomApp
{
	using System.IO;
	using TORVOVO.ShellAppCommunication.AddInView;

	public class ExtensionFileService : ExtensionServiceBase, IApplicationFileService
	{
		public ExtensionFileService(CustomExtensionBase extension)
			: base(extension)
		{
		}

		public int OpenedFilesCount
		{
			get
			{
				return this.Extension.OpenedFilesCount;
			}
		}

		public virtual bool IsFileOpened(string filePath)
		{
			return this.Extension.IsFileOpened(filePath);
		}

		public virtual bool OpenFile(string filePath)
		{
			return this.Extension.OpenFile(filePath);
		}

		public bool OpenFile(Stream stream)
		{
			return this.Extension.OpenFile(stream);
		}
	}
}
