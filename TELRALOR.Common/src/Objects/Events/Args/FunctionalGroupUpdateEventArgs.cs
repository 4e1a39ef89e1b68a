namespace TELRALOR.Common.Objects.Events.Args
{
    /// <summary>
    /// Four independent flags, one per functional group, which RecordsAvailableEvent carries as its
    /// payload.
    /// </summary>
    public class FunctionalGroupUpdateEventArgs
    {
        public bool NotificationsGroup { get; set; }
        public bool FuelGaugesGroup { get; set; }
        public bool PrintCalculatorGroup { get; set; }
        public bool MaintenanceGroup { get; set; }
    }
}
