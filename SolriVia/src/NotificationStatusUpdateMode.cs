/*
 * Three phases of a status update: startup, printing and refresh.
 */
namespace SolriVia
{
	internal enum NotificationStatusUpdateMode
	{
		Startup,
		Printing,
		Refresh
	}
}
