using System.Collections.Generic;

namespace TORVOVO.ShellAppCommunication
{
    /// <summary>
    /// The shell's folders and options, as string properties (AddinsDataPath, DocumentsPath,
    /// LogsPath, SharedComponentsPath, AddinsCommonDataPath, UnitOfMeasure, ShowAllPrinters, ...).
    /// </summary>
    public interface IProductEnvironmentService
    {
        Dictionary<string, string> GetProductEnvironmentProperies();
    }
}
