using System.Windows.Media;
using PrintEngine.LabelProperties;

namespace TORVOVO.Common.Components
{
    /// <summary>
    /// Persisted information that determines appearance of label editor when the editor is in an empty state.
    /// </summary>
    /// <remarks>The label editor, when empty, instead of being totally blank, shows an icon with color.
    ///  This class encapsulates all the required information.</remarks>
    public class EditorIndicatorInfo
    {
        /// <summary>
        /// gets or sets the particular symbol indicating a certain label type.
        /// </summary>
        public byte[] Icon { get; set; }

        /// <summary>
        /// gets or sets the background color of the empty editor.
        /// </summary>
        public Color ButtonBackground { get; set; }

        /// <summary>
        /// gets or sets the background color of the empty editor when the user hovers over its area.
        /// </summary>
        public Color ButtonOverBackground { get; set; }

        /// <summary>
        /// gets or sets the background color of the empty editor when the user clicks on its area.
        /// </summary>
        public Color ButtonPressedBackground { get; set; }
    }
}
