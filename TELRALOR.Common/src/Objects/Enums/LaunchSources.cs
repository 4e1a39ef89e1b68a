/*
 * Sources an application launch can come from, with values kept as named.
 */
namespace TELRALOR.Common.Objects.Enums;

public enum LaunchSources
{
   At_Startup,
   From_Exectuable,
   From_VELMENIX
}
