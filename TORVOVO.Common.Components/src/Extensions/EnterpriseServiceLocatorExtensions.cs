using TORVOVO.Core;
using TORVOVO.Enterprise.Contracts;
using TORVOVO.ShellAppCommunication.AddInView;

namespace TORVOVO.Common.Components.Extensions
{
    /// <summary>
    /// Provides extensions to the service locator for enterprise services
    /// consumed by this component.
    /// </summary>
    public static class EnterpriseServiceLocatorExtensions
    {
        /// <summary>
        /// Gets the enterprise labels client.
        /// </summary>
        /// <param name="locator">The service locator</param>
        /// <returns>The client, or null if it cannot be resolved.</returns>
        public static IEnterpriseLabelsClient GetEnterpriseLabelsClient(this IBWServiceLocator locator)
        {
            try
            {
                // Any resolution failure is swallowed and reported as null, so callers must check
                // for null.
                return locator.GetInstance<IEnterpriseLabelsClient>();
            }
            catch (System.Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Gets the enterprise user access client.
        /// </summary>
        /// <param name="locator">The service locator</param>
        /// <returns>The client, or null if it cannot be resolved.</returns>
        public static IEnterpriseUserAccessClient GetEnterpriseUserAccessClient(this IBWServiceLocator locator)
        {
            try
            {
                return locator.GetInstance<IEnterpriseUserAccessClient>();
            }
            catch (System.Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Gets the user profile for the current user.
        /// </summary>
        /// <param name="locator">The service locator</param>
        /// <returns>The user profile, or null if it cannot be resolved.</returns>
        public static IUser GetUserProfile(this IBWServiceLocator locator)
        {
            try
            {
                // A bare catch also catches non-CLS exceptions; the result is null on any failure.
                return locator.GetInstance<IUser>();
            }
            catch
            {
                return null;
            }
        }
    }
}
