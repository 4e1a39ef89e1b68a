using System;
using System.ComponentModel;
using System.Threading;
using System.Windows;

namespace PrintEngine.LabelEditor.Utility_Classes
{
    /// <summary>
    /// This class will take in a delegate and 
    /// automatically execute and cleanup the work.
    /// It also optionally allows a 'wait' dialog window to
    /// be supplied.  The wait dialog will be shown modally
    /// once the job is executed.
    /// </summary>
    public class JobRunner : IDisposable
    {
        #region Member Variables
        /// <summary>
        /// Jobs that finish within this delay never show the wait dialog, which avoids a brief
        /// flash.
        /// </summary>
        const int _delayBeforeWaitDialogWindowShownInMilliseconds = 500;
        private DoWorkEventHandler _job;
        private bool _disposed;
        private BackgroundWorker _worker;
        private Window _waitDialogWindow;
        private AutoResetEvent _jobDoneEvent = new AutoResetEvent(false);
        private Exception _jobError;
        #endregion

        #region Constructors
        /// <summary>
        /// Takes the delegate to run.
        /// </summary>
        /// <param name="job">The delegate to run with this JobRunner.</param>
        public JobRunner(DoWorkEventHandler job)
        {
            _job = job;

            _worker = new BackgroundWorker();
            _worker.WorkerReportsProgress = false;
            _worker.WorkerSupportsCancellation = false;
            _worker.DoWork += (e, sender) =>
            {
                // The job gets a new DoWorkEventArgs with no argument, so any result it sets there
                // is not passed on.
                try
                {
                    _job(this, new DoWorkEventArgs(null));
                }
                catch (Exception ex)
                {
                    _jobError = ex;
                }
                // The event is set on the worker thread to release Execute's wait early.
                _jobDoneEvent.Set();
            };
            // RunWorkerCompleted runs on the thread that called RunWorkerAsync, so the dialog is
            // closed on the UI thread.
            _worker.RunWorkerCompleted += (e, sender) =>
            {
                if (_waitDialogWindow != null
                    && _waitDialogWindow.IsVisible)
                {
                    _waitDialogWindow.Close();
                }
            };
        }

        /// <summary>
        /// Takes the delegate to run, and a wait dialog.
        /// </summary>
        /// <param name="job">The delegate to run.</param>
        /// <param name="waitDialog">The wait dialog to display until complete.</param>
        public JobRunner(DoWorkEventHandler job, Window waitDialog)
            : this(job)
        {
            _waitDialogWindow = waitDialog;
        }

        /// <summary>
        /// Starts the delegate to execution.
        /// </summary>
        public void Execute()
        {
            // Execute blocks its caller for up to the delay, then inside ShowDialog until the
            // worker's completion closes the dialog.
            _jobError = null;
            _worker.RunWorkerAsync();
            if (_jobDoneEvent.WaitOne(_delayBeforeWaitDialogWindowShownInMilliseconds) == false //worker is not done in 'x' milliseconds.
                && _worker.IsBusy                                                               //worker is still busy. (safety check)
                && _waitDialogWindow != null)                                                   //a wait dialog was supplied.
            {
                // ShowDialog keeps the UI message loop running, so RunWorkerCompleted can still be
                // raised to close it.
                _waitDialogWindow.ShowDialog();
            }
            if (_jobError != null)
            {
                throw new System.Reflection.TargetInvocationException(_jobError);
            }

        }
        #endregion

        #region IDisposable Members
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (!this._disposed)
            {
                if (disposing)
                {
                    // The dialog belongs to the caller, so the reference is only dropped and the
                    // window is not disposed.
                    _waitDialogWindow = null; //don't dispose dialog window!
                    if (_worker != null) { _worker.Dispose(); _worker = null; }
                    if (_jobDoneEvent != null) { _jobDoneEvent.Close(); _jobDoneEvent = null; }

                    //we don't own this, so we don't dispose. We just null here.
                    if (_waitDialogWindow != null) { _waitDialogWindow = null; }
                }
            }

            _disposed = true;
        }
        #endregion
    }
}
