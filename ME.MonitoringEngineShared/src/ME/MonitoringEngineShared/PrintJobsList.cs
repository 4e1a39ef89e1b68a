/*
 * Keeps the current set of print jobs keyed by job name and updates it from device records.
 */
using System.Collections.Generic;
using System.Linq;

using ME.MonitoringEngineShared.Commands;

namespace ME.MonitoringEngineShared
{
    public class PrintJobsList
    {
        public Dictionary<string, PrintJobItem> PrintJobs { get { return _printJobs; } }

        /// <summary>
        /// Only records matching the print spooler job key are used, keyed by the record's Value; a
        /// null array changes nothing.
        /// </summary>
        public void Update(DeviceRecord[] records)
        {
            if (records == null)
            {
                return;
            }
            foreach (var record in records)
            {
                if (PropertyKeys.PrintSpoolerJobPropertyKey.Matches(record.Component, record.GUID))
                {
                    // print job
                    string name = record.Value;
                    PrintJobItem printJobItem;
                    if (_printJobs.ContainsKey(name))
                    {
                        printJobItem = _printJobs[name];
                    }
                    else
                    {
                        printJobItem = _printJobs[name] = new PrintJobItem(name);
                    }
                    // A failed record marks the job inactive, and the removal pass below deletes
                    // it in the same call, so a first-seen name with a failed record is added and
                    // removed again. Jobs absent from records are left unchanged.
                    if (!record.IsSuccess())
                    {
                        printJobItem.IsActive = false;
                    }
                }
            }
            // The inactive items are copied with ToArray first because removing from the
            // dictionary while enumerating it would throw; InternalName equals the key used when
            // each item was added.
            foreach (var itemToRemove in _printJobs.Where(item => !item.Value.IsActive).Select(item => item.Value).ToArray())
            {
                _printJobs.Remove(itemToRemove.InternalName);
            }
        }

        public PrintJobItem Find(string name)
        {
            if (_printJobs.ContainsKey(name))
            {
                return _printJobs[name];
            }
            return null;
        }
        private readonly Dictionary<string, PrintJobItem> _printJobs = new Dictionary<string, PrintJobItem>();
    }
}
