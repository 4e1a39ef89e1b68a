using System;

namespace PrintEngine.LabelEditor
{
    /// <summary>
    /// EventArgs for when an object changes
    /// </summary>
    public class ObjectChangedEventArgs : EventArgs
    {
        /// <summary>
        /// new object with the changes
        /// </summary>
        public object NewObject { get; set; }
        /// <summary>
        /// old object set for changes
        /// </summary>
        public object OldObject { get; set; }

        /// <summary>
        /// returns class invocation
        /// </summary>
        public ObjectChangedEventArgs(object newObject, object oldObject)
        {
            // Both references are kept as given, and either may be null. The setters stay public,
            // so a handler can replace them.
            this.NewObject = newObject;
            this.OldObject = oldObject;
        }
    }
}
