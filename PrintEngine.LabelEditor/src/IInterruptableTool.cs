namespace PrintEngine.LabelEditor
{
    /// <summary>
    ///   This interface is implemented by the EditingTool who receives MouseDown notification.  In this case
    ///   the current XAML handling mechanism prevents us from receiving MouseUp once the user drags the shape off
    ///   of the XAML window.
    /// </summary>
    public interface IInterruptableTool
    {
        /// <summary>
        ///   Inform the Tool that it should stop whatever it is doing.
        /// </summary>
        void Interrupt();
    }
}
