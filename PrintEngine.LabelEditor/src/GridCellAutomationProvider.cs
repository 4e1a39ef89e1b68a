/*
 * Exposes a grid cell to UI Automation as a read-only value element. The value pattern is the only
 * pattern it serves, and it reports itself as an enabled data item. Its value text comes from the
 * cell's background color, so clients can read a cell but not change it.
 */
using System.Windows.Automation;
using System.Windows.Automation.Provider;

namespace PrintEngine.LabelEditor
{
    public class GridCellAutomationProvider : IRawElementProviderSimple, IValueProvider
    {
        private UDF.GridCell _gridCell;
        public GridCellAutomationProvider(UDF.GridCell gridCell)
        {
            _gridCell = gridCell;
        }

        public object GetPatternProvider(int patternId)
        {
            if (patternId == ValuePatternIdentifiers.Pattern.Id)
                return this;

            return null;
        }

        public object GetPropertyValue(int propertyId)
        {
            if (propertyId == AutomationElementIdentifiers.IsEnabledProperty.Id)
                return true;
            else if (propertyId == AutomationElementIdentifiers.ControlTypeProperty.Id)
                return ControlType.DataItem;
            else if (propertyId == AutomationElementIdentifiers.LocalizedControlTypeProperty.Id)
                return "grid cell";

            return null;
        }

        public IRawElementProviderSimple HostRawElementProvider
        {
            get { return null; }
        }

        public ProviderOptions ProviderOptions
        {
            get { return ProviderOptions.ClientSideProvider; }
        }

        public bool IsReadOnly
        {
            get { return true; }
        }

        public void SetValue(string value)
        {
            // IsReadOnly is always true, so this returns at once and the cell is never changed.
            if (IsReadOnly)
                return;
        }

        public string Value
        {
            // Reports the cell's BackColor as text; through the value pattern, nothing else about
            // the cell reaches automation clients.
            get { return _gridCell.BackColor.ToString(); }
        }
    }
}
