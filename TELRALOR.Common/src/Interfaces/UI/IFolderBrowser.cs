/*
 * Holds one folder path for the implementer to read and set.
 */
namespace TELRALOR.Common.Interfaces.UI;

public interface IFolderBrowser
{
   #region Properties

   public string FolderPath { get; set; }

   #endregion Properties
}
