using System;
using PrintEngine.UDF;
using System.Windows.Controls;
using System.Windows;

namespace TORVOVO.MEF.Contracts
{
    /// <summary>
    /// A contract used to Drag and Drop designs within TORVOVO
    /// </summary>
    public interface IExtensionControl
    {
        /// <summary>
        /// A UserControl to be displayed in the Description tab
        /// </summary>
        UserControl TabContent { get; }

        /// <summary>
        /// Return true if extension is still visible, false if extension is no longer needed
        /// </summary>
        bool IsKeepExtensionVisible { get; }

        /// <summary>
        /// Event to fire BeginManipulateDesign
        /// </summary>
        event EventHandler BeginManipulateDesign;

        /// <summary>
        /// Event to fire EndManipulateDesign
        /// </summary>
        event EventHandler EndManipulateDesign;

        /// <summary>
        /// Defined in the client, so we could influence the design with additional information.
        /// </summary>
        /// <param name="design"></param>
        /// <param name="currentEditorState">Contains the current state of the mainwindow (the surface the design was dropped on, for instance)</param>
        /// <param name="dropDataObject">Contains the data dropped on the main window. This is typically the domain associated with an extension.</param>
        /// <param name="historyInformation">Any Entities or DataScheme changes that may occur in this extension</param>
        /// <returns></returns>
        Design ManipulateDesignInExtension(Design design, EditorStateDto currentEditorState, IDataObject dropDataObject, out UndoHistoryDto historyInformation);

        /// <summary>
        /// Update any extension UI data with the design
        /// </summary>
        /// <param name="design">the design loaded</param>
        /// <param name="dto">the state of the mainwindow and such</param>
        void UpdateExtensionUI(Design design, EditorStateDto dto);
    }
}
