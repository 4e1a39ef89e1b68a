/*
 * Routed event arguments that carry the label entity as it was before a change and as it is after,
 * for whichever routed event is passed in; both remain settable after construction.
 */
using System.Windows;
using PrintEngine.UDF;

namespace PrintEngine.LabelEditor
{
    public class LabelEntityChangedRoutedEventArgs : RoutedEventArgs
    {

        public LabelEntityChangedRoutedEventArgs(RoutedEvent ev, EntityBase oldLabelEtity, EntityBase newLabelEtity) : base(ev)
        {
            OldLabelEtity = oldLabelEtity;
            NewLabelEtity = newLabelEtity;
        }
        public EntityBase OldLabelEtity { get; set; }
        public EntityBase NewLabelEtity { get; set; }
    }
}
