/*
 * Data context that loads third-party info asynchronously when asked.
 */
using System.Threading.Tasks;

namespace TELRALOR.Common.Interfaces.UI
{
   public interface IThirdPartyDataContext
   {
      Task LoadThirdPartyInfoAsync();
   }
}
