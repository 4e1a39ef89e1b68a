/*
 * Plain data holder for one print job in the printer's job list; its properties raise no change
 * notifications, so edits made after binding do not reach the view.
 */
using System;

namespace TORVOVO.Common.Components
{
    public class PrinterInfoJobsModel
    {
        private string _name;
        private string _status;
        private int _numberOfLabels;
        private string _owner;
        private DateTime _submitted;

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public string Status
        {
            get { return _status; }
            set { _status = value; }
        }
        public int NumberOfLabels
        {
            get { return _numberOfLabels; }
            set { _numberOfLabels = value; }
        }
        public string Owner
        {
            get { return _owner; }
            set { _owner = value; }
        }
        public DateTime Submitted
        {
            get { return _submitted; }
            set { _submitted = value; }
        }

        public string SubmittedTime
        {
            get
            {
                // Formats only the time of day of Submitted with the current culture's long time
                // pattern; the date part is dropped.
                return _submitted.ToLongTimeString();
            }
        }
    }
}
