/*
 * Header and body text for a message box shown by the implementer.
 */
namespace TELRALOR.Common.Interfaces.UI
{
   public interface IMessageContext
   {
      string MessageBoxHeader { get; set; }
      string MessageBoxMessage { get; set; }
   }
}
