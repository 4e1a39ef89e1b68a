/*
 * Categories a notification can relate to: CMY, MONO, substrate or general.
 */
namespace TELRALOR.Common.Objects.Enums
{
   public enum NotificationPropertyKeys
   {
      CMY,
      MONO,
      Substrate,
      General
   }
}
