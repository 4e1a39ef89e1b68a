using System;
using System.Collections.Generic;

namespace TORVOVO.InstallAction
{
    /// <summary>
    /// Interface for install actions that can be executed during package installation
    /// </summary>
    public interface IInstallAction : IDisposable
    {
        /// <summary>
        /// Execute the install action
        /// </summary>
        /// <param name="environment">Dictionary containing environment variables and their values</param>
        /// <returns>Updated environment dictionary</returns>
        Dictionary<string, object> Execute(Dictionary<string, object> environment);
    }
    
    /// <summary>
    /// Base class for install actions that can be executed
    /// </summary>
    public abstract class InstallActionBase : MarshalByRefObject, IInstallAction
    {
        /// <summary>
        /// Execute the install action
        /// </summary>
        /// <param name="environment">Dictionary containing environment variables and their values</param>
        /// <returns>Updated environment dictionary</returns>
        public abstract Dictionary<string, object> Execute(Dictionary<string, object> environment);
        
        /// <summary>
        /// Dispose resources
        /// </summary>
        public abstract void Dispose();
        
        /// <summary>
        /// Initialize lifetime service to prevent remoting lease expiration
        /// </summary>
        /// <returns>Always returns null for infinite lease</returns>
        public override object InitializeLifetimeService()
        {
            // A null lease means the remoting runtime never expires this object, so a caller in
            // another application domain can hold it through a long install without losing the
            // proxy. The object then lives until its domain unloads or it is disconnected, so
            // Dispose alone does not end its remoting lifetime; subclasses must still release
            // their own resources there.
            return null; // Infinite lease
        }
    }
}
