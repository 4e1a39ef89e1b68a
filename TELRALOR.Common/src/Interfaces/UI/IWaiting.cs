/*
 * Read-only message text the implementer shows while waiting.
 */
namespace TELRALOR.Common.Interfaces.UI
{
   public interface IWaiting
   {
      string WaitingMessage { get; }
   }
}
