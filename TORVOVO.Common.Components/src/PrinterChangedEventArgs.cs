using System;
using System.Collections.Generic;
using PrintEngine.Common.Framework.DiscoveryAndCommunication;

namespace TORVOVO.Common.Components
{
    /// <summary>
    /// Describes one change to the printer list as three lists: printers added, printers still
    /// present, and printers removed.
    /// </summary>
    public class PrinterChangedEventArgs : EventArgs
    {
        public List<PrinterNameWithContext> AddedPrinters;
        public List<PrinterNameWithContext> ExistingPrinters;
        public List<PrinterNameWithContext> RemovedPrinters;

        /// <summary>
        /// A list passed as null is replaced by a new empty list, so all three fields are non-null
        /// after construction and handlers can enumerate them directly. Lists that are passed in
        /// are stored as given.
        /// </summary>
        public PrinterChangedEventArgs(List<PrinterNameWithContext> addedPrinters = null,
                                        List<PrinterNameWithContext> existingPrinters = null,
                                        List<PrinterNameWithContext> removedPrinters = null)
        {
            // List of printer that were added to the printer list
            // initialise with a parameter if provided
            if (addedPrinters != null)
            {
                AddedPrinters = addedPrinters;
            }
            else
            {
                AddedPrinters = new List<PrinterNameWithContext>();
            }

            // List of printer that were in the printer collection and not removed
            // initialise with a parameter if provided
            if (existingPrinters != null)
            {
                ExistingPrinters = existingPrinters;
            }
            else
            {
                ExistingPrinters = new List<PrinterNameWithContext>();
            }

            // List of printers that were removed from the printer collection
            // initialise with a parameter if provided
            if (removedPrinters != null)
            {
                RemovedPrinters = removedPrinters;
            }
            else
            {
                RemovedPrinters = new List<PrinterNameWithContext>();
            }
        }
    }
}
