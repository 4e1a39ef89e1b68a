/*
 * Maintenance contract: validates readiness and performs one MaintenanceTasks step, exposing a
 * waiting message through IWaiting and an event aggregator.
 */
using TELRALOR.Common.Objects.Enums;
using Prism.Events;
using System.Threading.Tasks;

namespace TELRALOR.Common.Interfaces.UI
{
   public interface IMaintenance : IWaiting
   {
      #region Properties

      public IEventAggregator EventAggregator { get; set; }

      #endregion Properties

      Task PerformMaintenanceAsync(MaintenanceTasks task);
      Task<bool> ValidateAsync();
   }
}
