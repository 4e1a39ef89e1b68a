/*
 * Watcher that registers itself with a SelectionManager when constructed and unregisters on
 * Dispose, so its lifetime brackets the period being watched. SetChangedFlag latches
 * SelectionChanged to true; nothing here resets it.
 */
using System;

namespace PrintEngine.LabelEditor
{
    /// <summary>
    /// Records whether the selection changed while the watcher is alive.
    /// </summary>
    internal class SelectionChangedWatcher : IDisposable
    {
        #region properties

        internal bool SelectionChanged { get; private set; }

        private SelectionManager Manager { get; set; }

        #endregion

        #region constructors

        internal SelectionChangedWatcher(SelectionManager manager)
        {
            Manager = manager;
            Manager.BeginWatchingChanges(this);
        }

        #endregion

        #region public methods

        public void Dispose()
        {
            Manager.EndWatchingChanges();
        }

        internal void SetChangedFlag()
        {
            SelectionChanged = true;
        }

        #endregion
    }
}
