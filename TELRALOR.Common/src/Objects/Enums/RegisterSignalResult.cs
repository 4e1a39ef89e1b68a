namespace TELRALOR.Common.Objects.Enums
{
   /// <summary>
   /// Mutex register signal results.
   /// </summary>
   public enum RegisterSignalResult
   {
      /// <summary>
      /// Registered.
      /// </summary>
      Registered,

      /// <summary>
      /// Opened for current user.
      /// </summary>
      OpenedForCurrentUser,

      /// <summary>
      /// Opened for other user.
      /// </summary>
      OpenedForOtherUser
   }
}
