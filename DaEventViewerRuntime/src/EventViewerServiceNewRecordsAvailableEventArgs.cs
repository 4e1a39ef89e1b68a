/*
 * Event payload that hands new and existing records to a subscriber, together with any session
 * error. Both record lists are copied and null lists become empty, so the handler always gets
 * non-null lists of its own. Canceled and Handled can be set by the handler, and LockObject gives
 * one lock per instance for coordinating access.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace DaEventViewerRuntime
{
    public class EventViewerServiceNewRecordsAvailableEventArgs<T>
    {
        private object _lockObject = new object();

        public EventViewerServiceNewRecordsAvailableEventArgs(List<T> newDaServiceEventViewerRecords,
            List<T> existingDaServiceEventViewerRecords, EventViewerSessionedException sessionedException)
        {
            if (newDaServiceEventViewerRecords == null)
            {
                newDaServiceEventViewerRecords = new List<T>();
            }

            // A shallow copy: later changes to the caller's list do not show here, but the items
            // themselves are shared.
            NewDaServiceEventViewerRecords = new List<T>(newDaServiceEventViewerRecords);

            if (existingDaServiceEventViewerRecords == null)
            {
                existingDaServiceEventViewerRecords = new List<T>();
            }

            ExistingDaServiceEventViewerRecords = new List<T>(existingDaServiceEventViewerRecords);
            SessionedException = sessionedException;
        }

        public System.Object LockObject
        {
            get { return _lockObject; }
        }


        public List<T> NewDaServiceEventViewerRecords { get; private set; }

        public List<T> ExistingDaServiceEventViewerRecords { get; private set; }

        public EventViewerSessionedException SessionedException { get; private set; }


        /// <summary>
        /// Only stored here; whatever reads Canceled and Handled is outside this class.
        /// </summary>
        public bool Canceled { get; set; }

        public bool Handled { get; set; }
    }
}
