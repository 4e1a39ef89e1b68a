/*
 * Lets a caller cancel whatever the implementer is doing.
 */
namespace TELRALOR.Common.Interfaces.UI
{
   public interface ICancel
   {
      void Cancel();
   }
}
