using PrintEngine.UDF;
using System.Collections.Generic;

namespace TORVOVO.MEF.Contracts
{
    /// <summary>
    /// A contract used to Open and Save designs within TORVOVO
    /// </summary>
    public interface IExtensionFileOperations
    {
        /// <summary>
        /// The MainWindow pre-processes the file and provides the data in the dictionary. The extension which registered to listen to the contract should process the dictionary items and updates the design appropriately.
        /// </summary>
        /// <param name="design"></param>
        /// <param name="headerData"></param>
        void OnFileOpen(Design design, Dictionary<string, string> headerData);

        /// <summary>
        /// Defined in the client, so we could influence the design with additional information.
        /// </summary>
        /// <param name="design"></param>
        /// <param name="headerData"></param>
        void OnFileSave(Design design, Dictionary<string, string> headerData);
    }
}
