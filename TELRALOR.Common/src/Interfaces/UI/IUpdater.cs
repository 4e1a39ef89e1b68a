/*
 * Checks for and applies updates, with HasUpdates holding the check's result.
 */
using System.Threading.Tasks;

namespace TELRALOR.Common.Interfaces.UI
{
   public interface IUpdater
   {
      bool? HasUpdates { get; set; }
      Task CheckForUpdatesAsync();

      Task<bool> UpdateAsync();
   }
}
