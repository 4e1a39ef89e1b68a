/*
 * Internal yes/no dialog contract: title and body text, plus a handler awaited with the user's
 * answer that returns a bool.
 */
using System.Threading.Tasks;

namespace TELRALOR.Common.Interfaces.UI;

internal interface IYesNoDataContext
{
   #region Properties

   public string DialogTitle { get; }
   public string BodyText { get; }

   #endregion Properties


   Task<bool> OnYesNoResponse(bool response);
}
