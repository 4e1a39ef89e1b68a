using System;
using System.Windows;

namespace PrintEngine.LabelEditor
{
    /// <summary>
    /// Implements the <see cref="EventArgs" /> for an incoming property values
    /// </summary>
    public class EditorPropertyChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the old property value.
        /// </summary>
        public object OldValue { get; private set; }
        /// <summary>
        /// Gets the new property value.
        /// </summary>
        public object NewValue { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="EditorPropertyChangedEventArgs" /> class.
        /// </summary>
        /// <param name="e">The <see cref="DependencyPropertyChangedEventArgs" /> instance containing the event data.</param>
        public EditorPropertyChangedEventArgs(DependencyPropertyChangedEventArgs e)
        {
            // The old and new values are taken out of the dependency property change, so handlers
            // of this plain EventArgs never need the DependencyPropertyChangedEventArgs struct.
            this.OldValue = e.OldValue;
            this.NewValue = e.NewValue;
        }
    }
}
