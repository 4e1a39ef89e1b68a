using System.Windows;

namespace PrintEngine.LabelEditor
{
    /// <summary>
    /// Routed event used by objects in the editor canvas to query the inherited value of a property if it does not
    /// have a locally set value.
    /// </summary>
    public class QueryValueInLabelStyleEventArgs : RoutedEventArgs
    {
        #region Properties

        /// <summary>
        /// The value found in parent Label object.
        /// </summary>
        public object Value { get; set; }

        /// <summary>
        /// The dependency property for which inherited value is queried.
        /// </summary>
        public DependencyProperty Property { get; private set; }
        #endregion

        #region Constructor

        /// <summary>
        /// Initialize the instance with an event and a source.
        /// </summary>
        /// <param name="routedEvent">The routed event to be associated with this new instance.</param>
        /// <param name="source">
        /// An alternative source that will be reported when the event is handled. This pre-populates the
        /// Source property.
        /// </param>
        /// <param name="property">The dependency property for which inherited value is queried.</param>
        public QueryValueInLabelStyleEventArgs(RoutedEvent routedEvent, object source, DependencyProperty property)
            : base(routedEvent, source)
        {
            // Value is left null. The handler that finds the property on the parent label writes
            // it back through the public setter, so the raiser reads Value after raising. A null
            // Value afterwards can mean no handler answered.
            this.Property = property;
        }
        #endregion
    }
}
