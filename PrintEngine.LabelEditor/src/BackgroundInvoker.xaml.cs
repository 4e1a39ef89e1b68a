/*
 * Runs a job delegate on a BackgroundWorker while this window is shown, then closes the window
 * through DialogResult. Loading the window starts the worker, and completion reports whether the
 * job threw.
 */
using System.ComponentModel;
using System.Windows;

namespace PrintEngine.LabelEditor
{
    /// <summary>
    /// Interaction logic for BackgroundInvoker.xaml
    /// </summary>
    public partial class BackgroundInvoker : Window
    {
        public delegate void Job();
        private Job _job;

        public BackgroundInvoker()
        {
            this.InitializeComponent();
        }

        public BackgroundInvoker(Job job)
        {
            _job = job;
            this.InitializeComponent();
        }

        void Window_Loaded(object sender, RoutedEventArgs e)
        {
            var bw = new BackgroundWorker();
            bw.DoWork += BackgroundWorker_DoWork;
            bw.RunWorkerCompleted += BackgroundWorker_RunWorkerCompleted;
            bw.RunWorkerAsync();
        }

        private void BackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // With the parameterless constructor _job stays null, so the worker finishes at once
            // and the dialog returns true.
            if(_job != null) {
                _job();
            }
        }

        private void BackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // An exception from the job arrives as e.Error, giving false.
            this.DialogResult = e.Error == null;
        }
    }
}
