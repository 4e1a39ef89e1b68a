/*
 * Checks for an application update, returning availability and a release notes URI, and applies
 * it.
 */
using System.Threading.Tasks;

namespace TELRALOR.Common.Interfaces.Services
{
   public interface IUpdateService
   {
      Task<(bool isUpdateAvailable, string releaseNotesUri)> CheckForUpdatesAsync();

      Task UpdateAsync();
   }
}
