using System.Collections.Generic;

namespace TORVOVO.ShellAppCommunication
{
    /// <summary>
    /// The shell's folders and options: all of them as string properties, and the common ones
    /// typed.
    /// </summary>
    public interface IProductEnvironmentService
    {
        Dictionary<string, string> GetProductEnvironmentProperies();

        string AddinsDataPath { get; }

        string DocumentsPath { get; }

        string LogsPath { get; }

        string SharedComponentsPath { get; }

        string AddinsCommonDataPath { get; }

        /// <summary>"Inch" or "Millimeter".</summary>
        string UnitOfMeasure { get; }

        bool ShowAllPrinters { get; }
    }
}
