using System;
using System.Windows;
using System.Windows.Input;
using PrintEngine.Common;
using PrintEngine.LabelEditor.Shapes;

namespace PrintEngine.LabelEditor
{
    /// <summary>
    /// Text editing tool; it shows an I-beam cursor and finishes a pending rich text close on mouse
    /// up.
    /// </summary>
    public class TextEditTool : ToolBase
    {
        public static readonly Guid ToolGuid = new Guid("812AD72A-2B97-4B24-A93D-B21133EC17EF");
        
        public override Cursor GetToolCursor()
        {
            return Cursors.IBeam;
        }
       
        
        /// <summary>
        /// Handles a mouse being released -- Determines behavior if needed, including -- Creating a new Shape, opening a shape
        /// for editing, cancelling creation of a shape, and changing the mouse cursor based on context.
        /// </summary>
        /// <param name="e">The mouse event args containing the mouse's position at the time of the event.</param>
        public override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);

            // The end-of-editing event is raised only after the mouse is released, and the flag is
            // cleared so it fires once per close.
            if (RichTextEditClosing)
            {
                CurrentLabel.RaiseEndCloseEditingEvent();
                RichTextEditClosing = false;
            }
        }



    }
}
