/*
 * Single asynchronous action for pausing or resuming a print job.
 */
using System.Threading.Tasks;

namespace TELRALOR.Common.Interfaces.UI
{
   public interface IPrintControl
   {
      Task PauseResumeJobAsync();
   }
}
