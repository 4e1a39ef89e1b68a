// Written for the build: the routed commands of a job tab (bound by JobView to its view model) and
// those the save and delete pages raise when they are done (handled by the main control).
using System.Windows.Input;

namespace TORVOVO.BatchPrint.App
{
    public static class JobCommands
    {
        public static RoutedUICommand PrintAll { get; } = new RoutedUICommand("Print All", nameof(PrintAll), typeof(JobCommands));
        public static RoutedUICommand RemoveFilesGroup { get; } = new RoutedUICommand("Remove", nameof(RemoveFilesGroup), typeof(JobCommands));
        public static RoutedUICommand RemoveFileFromGroup { get; } = new RoutedUICommand("Remove File", nameof(RemoveFileFromGroup), typeof(JobCommands));
        public static RoutedUICommand RefreshSupplyInfo { get; } = new RoutedUICommand("Refresh", nameof(RefreshSupplyInfo), typeof(JobCommands));
        public static RoutedUICommand EnableSupplySaver { get; } = new RoutedUICommand("Supply Saver On", nameof(EnableSupplySaver), typeof(JobCommands));
        public static RoutedUICommand DisableSupplySaver { get; } = new RoutedUICommand("Supply Saver Off", nameof(DisableSupplySaver), typeof(JobCommands));
        public static RoutedUICommand PrintQuantityChanged { get; } = new RoutedUICommand("Quantity", nameof(PrintQuantityChanged), typeof(JobCommands));
        public static RoutedUICommand PrintQuantityForAllChanged { get; } = new RoutedUICommand("Quantity For All", nameof(PrintQuantityForAllChanged), typeof(JobCommands));
        public static RoutedUICommand AfterSave { get; } = new RoutedUICommand("Saved", nameof(AfterSave), typeof(JobCommands));
        public static RoutedUICommand AfterDelete { get; } = new RoutedUICommand("Deleted", nameof(AfterDelete), typeof(JobCommands));
    }
}
