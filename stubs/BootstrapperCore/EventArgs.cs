// Stand-in for the WiX v3 engine event arguments that the bootstrapper UI handles: the values it
// reads, and Result, its answer to the engine.
using System;

namespace Microsoft.Tools.WindowsInstallerXml.Bootstrapper
{
    public abstract class ResultEventArgs : EventArgs
    {
        public Result Result { get; set; }
    }

    public class ProgressEventArgs : ResultEventArgs
    {
        public ProgressEventArgs(int progressPercentage, int overallPercentage)
        {
            ProgressPercentage = progressPercentage;
            OverallPercentage = overallPercentage;
        }

        public int ProgressPercentage { get; }
        public int OverallPercentage { get; }
    }

    public class ExecuteProgressEventArgs : ResultEventArgs
    {
        public ExecuteProgressEventArgs(string packageId, int progressPercentage, int overallPercentage)
        {
            PackageId = packageId;
            ProgressPercentage = progressPercentage;
            OverallPercentage = overallPercentage;
        }

        public string PackageId { get; }
        public int ProgressPercentage { get; }
        public int OverallPercentage { get; }
    }

    public class ExecuteMsiMessageEventArgs : ResultEventArgs
    {
        public ExecuteMsiMessageEventArgs(string packageId, InstallMessage messageType, string message)
        {
            PackageId = packageId;
            MessageType = messageType;
            Message = message;
        }

        public string PackageId { get; }
        public InstallMessage MessageType { get; }
        public string Message { get; }
    }

    public class CacheAcquireProgressEventArgs : ResultEventArgs
    {
        public CacheAcquireProgressEventArgs(int overallPercentage)
        {
            OverallPercentage = overallPercentage;
        }

        public int OverallPercentage { get; }
    }

    public class ExecutePackageBeginEventArgs : ResultEventArgs
    {
        public ExecutePackageBeginEventArgs(string packageId)
        {
            PackageId = packageId;
        }

        public string PackageId { get; }
    }

    /// <summary>
    /// Empty in this stub; in WiX v3 it carries the package id and the files in use.
    /// </summary>
    public class ExecuteFilesInUseEventArgs : ResultEventArgs
    {
    }

    /// <summary>
    /// Empty in this stub; in WiX v3 it carries the package id, status and package state.
    /// </summary>
    public class DetectPackageCompleteEventArgs : EventArgs
    {
    }

    public class ErrorEventArgs : ResultEventArgs
    {
        public ErrorEventArgs(int errorCode, string errorMessage)
        {
            ErrorCode = errorCode;
            ErrorMessage = errorMessage;
        }

        public int ErrorCode { get; }
        public string ErrorMessage { get; }
    }

    public class ApplyBeginEventArgs : EventArgs
    {
    }

    public class ApplyCompleteEventArgs : ResultEventArgs
    {
        public ApplyCompleteEventArgs(int status)
        {
            Status = status;
        }

        /// <summary>HRESULT of the apply; 0 is success.</summary>
        public int Status { get; }
    }
}
