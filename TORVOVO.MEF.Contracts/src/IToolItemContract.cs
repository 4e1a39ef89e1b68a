using System;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using TORVOVO.Presentation;

namespace TORVOVO.MEF.Contracts
{
    /// <summary>
    /// A contract to be used by MEF for importing tool items into the TORVOVO application
    /// </summary>
    public interface IToolItemContract
    {
        /// <summary>
        /// True is extension is intended for Templates (meaning line mode)
        /// </summary>
        bool IsTemplate { get;  }

        /// <summary>
        /// A collection of Tool Items tied to Graphic mode.
        /// </summary>
        ObservableCollection<ToolItem> GraphicModeToolItems
        {
            // Exposed as an ObservableCollection so the host toolbar can follow items that are
            // added or removed after import.
            get;
        }

        /// <summary>
        /// A collection of Tool Items tied to Line mode
        /// </summary>
        ObservableCollection<ToolItem> LineModeToolItems
        {
            // Kept separate from GraphicModeToolItems so each editor mode shows its own set of
            // tool items.
            get;
        }

        /// <summary>
        /// Event to be fired by extension that will show/hide the toolbar
        /// </summary>
        event EventHandler ToggleLabelEditorOverlayControlVisibility;

        /// <summary>
        /// The extension's UserControl that shows up in the position left of the palette bar
        /// </summary>
        UserControl LabelEditorOverlayControl { get; }

        /// <summary>
        /// The extension's user control that shows up in tab control above the palette bar
        /// </summary>
        UserControl LabelEditorSidebarControl { get; }

        /// <summary>
        /// Event to be fired up when any of ToolItems are selected
        /// </summary>
        event EventHandler ChangeSelectedTool;
    }
}
