/*
 * Steps a year up or down within 1980–2099, wraps at both ends, and shows the year in YearBox.
 * When built with a DatePicker, the year starts from the picker's selected date, and each step
 * writes a new date back with the same month and the day clamped to that month's length. The
 * parameterless form starts at the minimum year and updates no picker.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace PrintEngine.UI.Common
{
    /// <summary>
    /// Interaction logic for YearUpDown.xaml
    /// </summary>
    public partial class
        YearUpDown : UserControl
    {
        /// <summary>
        /// These are the wrap bounds; the arrow handlers compare YearBox text with them as strings.
        /// </summary>
        private int minYear = 1980;
        private int maxYear = 2099;
        private int currentYear;
        private DatePicker mc = null;


        /// <summary>
        /// YearUpDown Constructor
        /// </summary>
        public YearUpDown()
        {
            InitializeComponent();
            // The box text is not set here, so the first arrow click steps from the minimum year.
            currentYear = minYear;
        }

        /// <summary>
        /// YearUpDown Constructor
        /// </summary>
        /// <param name="moCal"></param>
        public YearUpDown(DatePicker moCal)
        {
            InitializeComponent();
            this.mc = moCal;
            DateTime sDate = mc.SelectedDate;
            currentYear = sDate.Year;
            YearBox.Text = currentYear.ToString();
        }

        private void YearUpArrowClick(object sender, RoutedEventArgs e)
        {
            // Wraps by comparing the shown text, not currentYear, so 2099 goes to 1980.
            if (YearBox.Text == maxYear.ToString())
            {
                currentYear = minYear;
            }
            else
            {
                currentYear++;
            }
            YearBox.Text = currentYear.ToString();
            if (this.mc != null)
            {
                // The day is clamped so the date stays valid, e.g. 29 February 2024 stepped up to
                // 2025 becomes 28 February.
                int day = Math.Min(mc.SelectedDate.Day, DateTime.DaysInMonth(currentYear, mc.SelectedDate.Month));
                DateTime newDate = new DateTime(currentYear, mc.SelectedDate.Month, day);
                mc.SelectedDate = newDate;
            }
        }

        private void YearDownArrowClick(object sender, RoutedEventArgs e)
        {
            if ((YearBox.Text == minYear.ToString()))
            {
                currentYear = maxYear;
            }
            else
            {
                currentYear--;
            }
            YearBox.Text = currentYear.ToString();
            if (this.mc != null)
            {
                // Uses the same clamp as the up step, e.g. 29 February 2024 stepped down to 2023
                // becomes 28 February.
                int day = Math.Min(mc.SelectedDate.Day, DateTime.DaysInMonth(currentYear, mc.SelectedDate.Month));
                DateTime newDate = new DateTime(currentYear, mc.SelectedDate.Month, day);
                mc.SelectedDate = newDate;
            }

        }
    }
}
