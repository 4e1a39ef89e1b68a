/*
 * Maintenance actions for a printer, passed to IMaintenance.PerformMaintenanceAsync.
 */
namespace TELRALOR.Common.Objects.Enums
{
   public enum MaintenanceTasks
   {
      CleanInkNozzles,
      AlignPrinthead,
      PrintTestLabel
   }
}
