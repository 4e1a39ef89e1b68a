using System.Linq;
using System.Diagnostics.CodeAnalysis;

namespace PrintEngine.UDF.Version1
{
    [SuppressMessage("Microsoft.Naming", "CA1717:OnlyFlagsEnumsShouldHavePluralNames")]    
    public enum CountMode
    {
        AtStart = 0,		// data items with the ‘once per label’ process frequency are incremented whenever a new label is about to process that item.
        UniqueLabel,		// data items with the ‘once per label’ process frequency are incremented on a label that uses the new data value of the counter. Label contents can intentionally be duplicated on subsequent labels so long as the data items that use the counter use the new data value on each requested label.
        AnyLabel,			// data items with the ‘once per label’ process frequency are incremented on any label that uses the new data value of the counter.
        MonitoredMaxMin,	// data items with the ‘once per label’ process frequency are incremented whenever a monitored max or min value is reached or exceeded. Only when a the preceeding data item that is a label header is defined, quantity per monitored labelled is used to determine when the labels are broken between monitored values.
        MonitoredChanged,	// data items with the ‘once per label’ process frequency are incremented whenever a monitored label changes from its current value. Only when a the preceeding data item that is a label header is defined, quantity per monitored labelled is used to determine when the labels are broken between monitored values.
    }
}
