/*
 * Header plus current and maximum progress values for a progress dialog.
 */
namespace TELRALOR.Common.Interfaces.UI
{
   public interface IProgressContext
   {
      string ProgressDialogHeader { get; set; }
      double MaxProgress { get; set; }
      double CurrentProgress { get; set; }
   }
}
