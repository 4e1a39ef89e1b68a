// Written for the build: the labels picked for reprint from the counters' print history, by their
// place in the history list; each holds the label's index in its design and that design
// (CounterPrintingHelper.GenerateDesignForReprintLabels builds one design from them).
using System.Collections.Generic;
using PrintEngine.UDF;

namespace TORVOVO.Common.Components
{
    public class SelectedLabelsViewModel
    {
        public Dictionary<int, KeyValuePair<int, Design>> LabelsSelected { get; } = new Dictionary<int, KeyValuePair<int, Design>>();

        public void ClearSelectedLabels()
        {
            LabelsSelected.Clear();
        }
    }
}
