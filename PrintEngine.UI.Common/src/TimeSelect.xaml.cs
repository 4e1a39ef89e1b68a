/*
 * Lets the user pick a time of day as separate hour, minute and second text boxes plus an AM/PM
 * box, edited by typing, by arrow keys or by up and down buttons. The culture's long time pattern
 * sets the starting hour mode, and the HourMode setter converts the shown hour between 12- and
 * 24-hour forms. The selectedLabel field records which part is active: the click methods set it
 * and bold that part, and the arrow and key handlers read it to choose what to change or where to
 * move. TextChanged handlers strip non-digits and clear out-of-range values, while ToString and
 * SetTime read and write the boxes as text.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace PrintEngine.UI.Common
{ 
    /// <summary>
    /// Interaction logic for TimeSelect.xaml
    /// </summary>
    public partial class TimeSelect : UserControl
    {
        #region Enums

        /// <summary>
        /// Twelve shows an AM/PM part and limits hours to 1–12, while TwentyFour hides it and
        /// allows 0–23.
        /// </summary>
        public enum HourModeSelect { Twelve, TwentyFour }
        /// <summary>
        /// Names the part that the arrow keys and the up/down buttons act on; the current one is
        /// kept in selectedLabel.
        /// </summary>
        private enum SelectedLabel { Hour, Minute, Second, AMPM }

        #endregion Enums

        #region Variables
        /// <summary>
        /// Regional long time pattern, read once per control; it decides the hour mode.
        /// </summary>
        private string timePattern = Thread.CurrentThread.CurrentCulture.DateTimeFormat.LongTimePattern;
        /// <summary>
        /// Starts on Hour to match the bold HourBox set in the constructor, and only the four click
        /// methods change it.
        /// </summary>
        private SelectedLabel selectedLabel = SelectedLabel.Hour;
        /// <summary>
        /// Starts as TwentyFour because the HourMode setter converts from the old mode: the
        /// constructor first fills the boxes in 24-hour form, so only a switch to Twelve does any
        /// conversion.
        /// </summary>
        private HourModeSelect m_hourModeSelect = HourModeSelect.TwentyFour;
        /// <summary>
        /// These backing fields are read by ToString and KeyPress, but only the property setters
        /// also change the matching elements' visibility.
        /// </summary>
        private bool m_ShowButtons = true;
        private bool m_ShowSeconds = true;
        private bool m_ShowAMPM = true;
        #endregion

        #region Constructor
        /// <summary>
        /// TimeSelect Constructor
        /// </summary>
        public TimeSelect()
        {
            // InitializeComponent must come first, because every later line reads or writes named
            // elements from the XAML.
            this.InitializeComponent();
            DateTime now = DateTime.Now;

            // The hour is always written in 24-hour form here; if the culture uses twelve-hour
            // time, the HourMode assignment below converts it, e.g. 15 becomes 03 with PM.
            HourBox.Text = now.ToString("HH");
            MinuteBox.Text = now.ToString("mm");
            SecondBox.Text = now.ToString("ss");

            // A culture whose long time pattern contains the 'tt' designator gets twelve-hour
            // mode; otherwise the mode stays twenty-four and the AM/PM part is hidden.
            if (!timePattern.Contains("tt"))
            {
                // The mode is already TwentyFour at this point, so this assignment converts
                // nothing.
                HourMode = HourModeSelect.TwentyFour;
                this.ShowAMPM = false;
            }
            else
            {
                HourMode = HourModeSelect.Twelve;
                // Runs after the HourMode conversion, so the AM or PM set there is replaced by the
                // culture's own designator for the current time.
                AMPMLabel.Text = now.ToString("tt");
                this.ShowAMPM = true;
            }

            // Two characters per box; the hour handler range-checks the hour only once it has two
            // digits.
            HourBox.MaxLength = 2;
            MinuteBox.MaxLength = 2;
            SecondBox.MaxLength = 2;

            HourBox.FontWeight = FontWeights.Bold;
            // Focusing a box by Tab or by mouse goes through the same click methods as the arrow
            // keys, so selectedLabel and the bold highlight follow keyboard focus; those methods
            // ignore their arguments, so null is passed.
            HourBox.GotKeyboardFocus += new KeyboardFocusChangedEventHandler((o, e) => HourBoxClick(null, null));
            MinuteBox.GotKeyboardFocus += new KeyboardFocusChangedEventHandler((o, e) => MinuteBoxClick(null, null));
            SecondBox.GotKeyboardFocus += new KeyboardFocusChangedEventHandler((o, e) => SecondBoxClick(null, null));
            AMPMLabel.GotKeyboardFocus += new KeyboardFocusChangedEventHandler((o, e) => AMPMClick(null, null));
        }
        #endregion Constructor

        #region Properties
        /// <summary>
        /// 12-hour or 24-hour time
        /// </summary>
        public HourModeSelect HourMode
        {
            get { return m_hourModeSelect; }
            set
            {
                // Conversion happens only on a real change of mode and reads m_hourModeSelect as
                // the old mode, which is why the field is assigned last.
                if (m_hourModeSelect == HourModeSelect.TwentyFour && value == HourModeSelect.Twelve)
                {
                    // Old mode was twenty-four hour time and new mode is twelve hour time
                    ShowAMPM = true;
                    // For 24 to 12, 0 becomes 12 AM, 1–11 keep their number with AM, 12 stays 12
                    // with PM, and 13–23 drop 12 with PM, e.g. 18 becomes 06 PM.
                    int hour = Convert.ToInt32(HourBox.Text);
                    if (hour == 0)
                    {
                        // Handle midnight (12:mm AM) as special case
                        HourBox.Text = "12";
                        AMPMLabel.Text = "AM";
                    }
                    else
                    if (hour < 12)
                    {
                        AMPMLabel.Text = "AM";
                    }
                    else if (hour == 12)
                    {
                        AMPMLabel.Text = "PM";
                    }
                    else
                    {
                        HourBox.Text = (hour - 12).ToString("D2");
                        AMPMLabel.Text = "PM";
                    }
                }
                else if (m_hourModeSelect == HourModeSelect.Twelve && value == HourModeSelect.TwentyFour)
                {
                    // Old mode was twelve hour time and new mode is twenty-four hour time
                    ShowAMPM = false;
                    // For 12 to 24, 12 AM becomes 00, other AM hours keep their number, 12 PM
                    // stays 12, and other PM hours add 12, e.g. 07 PM becomes 19; the AM/PM text
                    // is then cleared.
                    int hour = Convert.ToInt32(HourBox.Text);
                    if (AMPMLabel.Text == "AM")
                    {
                        // Handle midnight (12:mm AM) as special case
                        if (hour == 12)
                        {
                            HourBox.Text = "00";
                        }
                        AMPMLabel.Text = "";
                    }
                    else
                    {
                        if (hour != 12)
                        {
                            HourBox.Text = (hour+12).ToString("D2");
                        }
                        AMPMLabel.Text = "";
                    }
                }

                m_hourModeSelect = value;
            }
        }

        /// <summary>
        /// Show up and down buttons to change the time
        /// </summary>
        public bool ShowButtons
        {
            get { return m_ShowButtons; }
            set
            {
                m_ShowButtons = value;
                // Collapsed rather than Hidden, so the button area gives up its layout space.
                if (m_ShowButtons) { ButtonGrid.Visibility = Visibility.Visible; }
                if (!m_ShowButtons) { ButtonGrid.Visibility = Visibility.Collapsed; }
            }
        }

        /// <summary>
        /// Show Seconds TextBox to change seconds
        /// </summary>
        public bool ShowSeconds
        {
            get { return m_ShowSeconds; }
            set
            {
                m_ShowSeconds = value;
                // The colon before the seconds is hidden together with the box, so the display
                // reads hh:mm.
                if (m_ShowSeconds)
                {
                    SecondsColon.Visibility = Visibility.Visible;
                    SecondBox.Visibility = Visibility.Visible;
                }
                if (!m_ShowSeconds)
                {
                    SecondsColon.Visibility = Visibility.Collapsed;
                    SecondBox.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Show AM/PM TextBox to change AM/PM
        /// </summary>
        public bool ShowAMPM
        {
            get { return m_ShowAMPM; }
            set
            {
                // Only visibility follows this flag. KeyPress uses it, not HourMode, to decide
                // whether Left and Right visit the AM/PM part and whether A and P are handled.
                m_ShowAMPM = value;
                m_ShowAMPM = value;
                if (m_ShowAMPM) { AMPMLabel.Visibility = Visibility.Visible; }
                if (!m_ShowAMPM) { AMPMLabel.Visibility = Visibility.Collapsed; }
            }
        }
        #endregion Properties

        #region Events

        #region "HourBox"
        /// <summary>
        /// ValidateInput strips non-digits first and returns false for an empty box, so an empty
        /// hour is left alone. A two-digit value outside 1–12 in twelve-hour mode, or outside 0–23,
        /// clears the box; typing 13 in twelve-hour mode empties it, while a single digit is not
        /// checked yet.
        /// </summary>
        private void HourBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (ValidateInput(sender))
            {
                if (HourBox.Text.Length == 2 && HourMode == HourModeSelect.Twelve)
                {
                    // Test for allowed values in Twelve-hour mode
                    int hour = Convert.ToInt32(HourBox.Text);
                    if (hour > 12 || hour < 1)
                    {
                        HourBox.Text = string.Empty;
                    }
                }
                else if (HourBox.Text.Length == 2 && HourMode == HourModeSelect.TwentyFour)
                {
                    // Test for allowed values in TwentyFour-hour mode
                    int hour = Convert.ToInt32(HourBox.Text);
                    if (hour > 23 || hour < 0)
                    {
                        HourBox.Text = string.Empty;
                    }
                }
            }
        }

        #endregion HourBox

        #region "MinuteBox"
        /// <summary>
        /// Unlike the hour, the minute is checked at any length once digits are stripped, so a
        /// value above 59, such as 75, clears the box.
        /// </summary>
        private void MinuteBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (ValidateInput(sender))
            {
                // Test for allowed values
                int minute = Convert.ToInt32(MinuteBox.Text);
                if (minute > 59 || minute < 0)
                {
                    MinuteBox.Text = string.Empty;
                }
            }
        }

        #endregion MinuteBox

        #region "SecondBox"
        /// <summary>
        /// Seconds follow the same rule as minutes: digits only, and anything above 59 empties the
        /// box.
        /// </summary>
        private void SecondBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (ValidateInput(sender))
            {
                // Test for allowed values
                int second = Convert.ToInt32(SecondBox.Text);
                if (second > 59 || second < 0)
                {
                    SecondBox.Text = string.Empty;
                }
            }
        }
        #endregion SecondBox

        #region "AMPMLabel"
        /// <summary>
        /// Keeps the AM/PM part at two characters: if an edit leaves fewer, it falls back to AM.
        /// </summary>
        private void AMPMLabel_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (AMPMLabel.Text.Length < 2)
            {
                AMPMLabel.Text = "AM";
            }
        }

        /// <summary>
        /// The key-up and key-down previews both go through the same filter, so A and P set the
        /// text and other keys cannot edit it.
        /// </summary>
        private void AMPMLabel_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            FilterAMPMKeyPress(e);
        }

        private void AMPMLabel_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            FilterAMPMKeyPress(e);
        }

        #endregion AMPMLabel
        #endregion Events

        #region Methods
        /// <summary>
        /// Format the time to a String
        /// </summary>
        /// <returns>String with the user's selected time</returns>
        public override string ToString()
        {
            // Builds hh:mm or hh:mm:ss from the boxes and writes 00 for any empty box. In
            // twelve-hour mode the AM/PM text is appended with no space, e.g. 03:07:09PM, or
            // 03:07PM when seconds are hidden.
            string time = string.Empty;
            if (string.IsNullOrEmpty(HourBox.Text))
            {
                time += "00";
            }
            else
            {
                time += HourBox.Text;
            }
            time += ":";
            if (string.IsNullOrEmpty(MinuteBox.Text))
            {
                time += "00";
            }
            else
            {
                time += MinuteBox.Text;
            }
            if (ShowSeconds)
            {
                time += ":";
                if (string.IsNullOrEmpty(SecondBox.Text))
                {
                    time += "00";
                }
                else
                {
                    time += SecondBox.Text;
                }
            }
            // This tests HourMode rather than ShowAMPM, so hiding the AM/PM part alone does not
            // drop the designator from the string.
            if (HourMode == HourModeSelect.Twelve)
            {
                time += AMPMLabel.Text;
            }
            return time;
        }

        /// <summary>
        /// Applies a changed foreground brush to all parts of the time display
        /// </summary>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            // The base call runs first so normal property handling is kept. A new Foreground brush
            // is then copied onto each child part, so the colons and boxes follow the control's
            // foreground; a value that is not a Brush becomes null on each part.
            base.OnPropertyChanged(e);
            if (e.Property == TimeSelect.ForegroundProperty)
            {
                this.HourBox.Foreground = e.NewValue as System.Windows.Media.Brush;
                this.MinutesColon.Foreground = e.NewValue as System.Windows.Media.Brush;
                this.MinuteBox.Foreground = e.NewValue as System.Windows.Media.Brush;
                this.SecondsColon.Foreground = e.NewValue as System.Windows.Media.Brush;
                this.SecondBox.Foreground = e.NewValue as System.Windows.Media.Brush;
                this.AMPMLabel.Foreground = e.NewValue as System.Windows.Media.Brush;
            }
        }

        #region User Interactions
        /// <summary>
        /// Event handler for arrow key pressed to change boxes and arrow buttons pressed to change time
        /// </summary>
        private void KeyPress(object sender, KeyEventArgs e)
        {
            // Up and Down change the active part through the same methods as the buttons. Left and
            // Right move the active part around a ring made of the parts that are shown.
            if (e.Key == Key.Up) { UpArrowClick(sender, e); }
            else if (e.Key == Key.Down) { DownArrowClick(sender, e); }
            else if (e.Key == Key.Left)
            {
                switch (selectedLabel)
                {
                    // Left from Hour wraps to the last shown part: AM/PM, else seconds, else
                    // minutes.
                    case SelectedLabel.Hour:
                        if (ShowAMPM) { AMPMClick(sender, e); }
                        else if (ShowSeconds) { SecondBoxClick(sender, e); }
                        else { MinuteBoxClick(sender, e); }
                        break;
                    case SelectedLabel.Minute:
                        HourBoxClick(sender, e);
                        break;
                    case SelectedLabel.Second:
                        MinuteBoxClick(sender, e);
                        break;
                    case SelectedLabel.AMPM:
                        if (ShowSeconds) { SecondBoxClick(sender, e); }
                        else { MinuteBoxClick(sender, e); }
                        break;
                }
            }
            else if (e.Key == Key.Right)
            {
                switch (selectedLabel)
                {
                    // Right moves toward the end, and from the last shown part it wraps back to
                    // Hour, skipping hidden seconds and AM/PM.
                    case SelectedLabel.Hour:
                        MinuteBoxClick(sender, e);
                        break;
                    case SelectedLabel.Minute:
                        if (ShowSeconds) { SecondBoxClick(sender, e); }
                        else if (ShowAMPM) { AMPMClick(sender, e); }
                        else { HourBoxClick(sender, e); }
                        break;
                    case SelectedLabel.Second:
                        if (ShowAMPM) { AMPMClick(sender, e); }
                        else { HourBoxClick(sender, e); }
                        break;
                    case SelectedLabel.AMPM:
                        HourBoxClick(sender, e);
                        break;
                }
            }
            // Runs after any Left or Right move above, so selectedLabel may already be the new
            // part. With the AM/PM part active, A and P set its text, and Delete and Backspace are
            // swallowed so the text is not erased.
            if (ShowAMPM)
            {
                // Twelve-hour mode
                if (selectedLabel == SelectedLabel.AMPM)
                {
                    if (e.Key == Key.A)
                    {
                        AMPMLabel.Text = "AM";
                    }
                    else if (e.Key == Key.P)
                    {
                        AMPMLabel.Text = "PM";
                    }
                    else if (e.Key == Key.Delete || e.Key == Key.Back)
                    {
                        e.Handled = true;
                    }
                }
            }
        }

        /// <summary>
        /// Moves highlight to Hours
        /// </summary>
        private void HourBoxClick(object sender, RoutedEventArgs e)
        {
            // Each click method sets selectedLabel, bolds only its own part and moves focus there.
            // When focus actually moves, the GotKeyboardFocus handler calls the same method again,
            // which repeats the same settings.
            selectedLabel = SelectedLabel.Hour;
            HourBox.FontWeight = FontWeights.Bold;
            MinuteBox.FontWeight = FontWeights.Normal;
            SecondBox.FontWeight = FontWeights.Normal;
            AMPMLabel.FontWeight = FontWeights.Normal;
            HourBox.Focus();
        }

        /// <summary>
        /// Moves highlight to Minutes
        /// </summary>
        private void MinuteBoxClick(object sender, RoutedEventArgs e)
        {
            selectedLabel = SelectedLabel.Minute;
            HourBox.FontWeight = FontWeights.Normal;
            MinuteBox.FontWeight = FontWeights.Bold;
            SecondBox.FontWeight = FontWeights.Normal;
            AMPMLabel.FontWeight = FontWeights.Normal;
            MinuteBox.Focus();
        }

        /// <summary>
        /// Moves highlight to Seconds
        /// </summary>
        private void SecondBoxClick(object sender, RoutedEventArgs e)
        {
            selectedLabel = SelectedLabel.Second;
            HourBox.FontWeight = FontWeights.Normal;
            MinuteBox.FontWeight = FontWeights.Normal;
            SecondBox.FontWeight = FontWeights.Bold;
            AMPMLabel.FontWeight = FontWeights.Normal;
            SecondBox.Focus();
        }

        /// <summary>
        /// Moves the highlight to AM/PM
        /// </summary>
        private void AMPMClick(object sender, RoutedEventArgs e)
        {
            selectedLabel = SelectedLabel.AMPM;
            HourBox.FontWeight = FontWeights.Normal;
            MinuteBox.FontWeight = FontWeights.Normal;
            SecondBox.FontWeight = FontWeights.Normal;
            AMPMLabel.FontWeight = FontWeights.Bold;
            AMPMLabel.Focus();
        }

        /// <summary>
        /// Add one to the textbox
        /// </summary>
        /// <param name="textBox">Textbox to add one to</param>
        /// <param name="minVal">int: Minimum value</param>
        /// <param name="maxVal">int: Maximum Value</param>
        private void increment(TextBox textBox, int minVal, int maxVal)
        {
            // An empty box is left unchanged. The value wraps at the top by comparing the
            // two-digit text, e.g. 59 becomes 00 for minutes and 12 becomes 01 in twelve-hour
            // mode; otherwise the number rises by one and is padded, so 5 becomes 06.
            if (textBox.Text != string.Empty)
            {
                if (textBox.Text.ToString() == maxVal.ToString("D2"))
                {
                    textBox.Text = minVal.ToString("D2");
                }
                else
                {
                    textBox.Text = ((Convert.ToInt32(textBox.Text) + 1)).ToString("D2");
                }
            }
        }

        /// <summary>
        /// Remove one to the textbox
        /// </summary>
        /// <param name="textBox">Textbox to remove one from</param>
        /// <param name="minVal">int: Minimum value</param>
        /// <param name="maxVal">int: Maximum Value</param>
        private void decrement(TextBox textBox, int minVal, int maxVal)
        {
            // Mirrors increment: the two-digit minimum wraps to the maximum, e.g. 00 becomes 23
            // for a 24-hour hour and 01 becomes 12 in twelve-hour mode, and an empty box is left
            // as it is.
            if (textBox.Text != string.Empty)
            {
                if (textBox.Text.ToString() == minVal.ToString("D2"))
                {
                    textBox.Text = maxVal.ToString("D2");
                }
                else
                {
                    textBox.Text = ((Convert.ToInt32(textBox.Text) - 1)).ToString("D2");
                }
            }
        }

        /// <summary>
        /// Toggles the AM or PM label
        /// </summary>
        private void toggleAMPM()
        {
            // Any text other than AM, such as a culture-specific designator, becomes AM.
            if (AMPMLabel.Text == "AM")
            {
                AMPMLabel.Text = "PM";
            }
            else
            {
                AMPMLabel.Text = "AM";
            }
        }

        /// <summary>
        /// Increment up one
        /// </summary>
        private void UpArrowClick(object sender, RoutedEventArgs e)
        {
            // Hour limits follow the current mode, 1–12 or 0–23, and minutes and seconds wrap
            // within 0–59. Wrapping the hour from 12 to 01 does not change AM/PM.
            switch (selectedLabel)
            {
                case SelectedLabel.Hour:
                    if (HourMode == HourModeSelect.Twelve)
                    {
                        increment(HourBox, 1, 12);
                    }
                    else
                    {
                        increment(HourBox, 0, 23);
                    }
                    break;
                case SelectedLabel.Minute:
                    increment(MinuteBox, 0, 59);
                    break;
                case SelectedLabel.Second:
                    increment(SecondBox, 0, 59);
                    break;
                case SelectedLabel.AMPM:
                    // Either arrow flips the AM/PM part, since it has only two states.
                    toggleAMPM();
                    break;
            }
        }

        /// <summary>
        /// Deincrement down one
        /// </summary>
        private void DownArrowClick(object sender, RoutedEventArgs e)
        {
            // Uses the same limits as UpArrowClick, but moves down.
            switch (selectedLabel)
            {
                case SelectedLabel.Hour:
                    if (HourMode == HourModeSelect.Twelve)
                    {
                        decrement(HourBox, 1, 12);
                    }
                    else
                    {
                        decrement(HourBox, 0, 23);
                    }
                    break;
                case SelectedLabel.Minute:
                    decrement(MinuteBox, 0, 59);
                    break;
                case SelectedLabel.Second:
                    decrement(SecondBox, 0, 59);
                    break;
                case SelectedLabel.AMPM:
                    toggleAMPM();
                    break;
            }
        }
        #endregion User Interactions

        #region Input Correction
        /// <summary>
        /// Removes non-numbers and checks for empty strings
        /// </summary>
        /// <param name="sender">TextBox to validate</param>
        /// <returns>TRUE - Non-empty TextBox, FALSE - Empty TextBox</returns>
        private static bool ValidateInput(object sender)
        {
            // The cast expects a TextBox; the hour, minute and second TextChanged handlers each
            // pass their own box as sender.
            TextBox tb = sender as TextBox;

            if (!string.IsNullOrEmpty(tb.Text))
            {
                string validNumber = string.Empty;

                // Keeps only the characters 0–9, so pasted text such as 1a2 becomes 12. Writing
                // the filtered text back can raise TextChanged again on the same box.
                foreach (char letter in tb.Text.ToCharArray())
                {
                    if ((letter >= '0') && (letter <= '9'))
                    {
                        validNumber += letter.ToString();
                    }
                }

                tb.Text = validNumber;
            }

            // True only when digits remain, so callers parse the text only when it holds digits.
            return (!string.IsNullOrEmpty(tb.Text));
        }

        /// <summary>
        /// Filter keypresses for correct AM/PM format
        /// </summary>
        /// <param name="e">Key pressed</param>
        private void FilterAMPMKeyPress(KeyEventArgs e)
        {
            // Every key except Escape, Enter and Tab is marked handled, so typing never edits the
            // AM/PM text and dialog and focus keys still bubble up.
            bool handled = true;
            if (e.Key == Key.A)
            {
                AMPMLabel.Text = "AM";
            }
            else if (e.Key == Key.P)
            {
                AMPMLabel.Text = "PM";
            }
            else if (e.Key == Key.Escape || e.Key == Key.Enter || e.Key == Key.Tab)
            {
                handled = false;
            }

            e.Handled = handled;
        }
        #endregion Input Correction

        /// <summary>
        /// Public function to set the time
        /// </summary>
        /// <param name="dateTime">DateTime object</param>
        public void SetTime(DateTime dateTime)
        {
            // The time is written in a fixed pattern for the hour mode, with the designator after
            // a space, e.g. "03:07:09 PM" gives 03, 07, 09 and PM.
            string timeStamp = dateTime.ToString(HourMode == HourModeSelect.Twelve ? "hh:mm:ss tt" : "HH:mm:ss", CultureInfo.InvariantCulture);
            char[] delims = { ':' };

            // The split yields hour, minute and seconds. In twelve-hour mode the third piece still
            // holds the designator, e.g. "09 PM", and the space split below separates it.
            string[] split = timeStamp.Split(delims);
            HourBox.Text = split[0];
            MinuteBox.Text = split[1];
            string[] padAMPM = split[2].Split(' ');
            SecondBox.Text = padAMPM[0];
            // A second piece exists only in twelve-hour mode, because the 24-hour pattern has no
            // designator.
            if (HourMode == HourModeSelect.Twelve)
            {
                AMPMLabel.Text = padAMPM[1];
            }
        }
        #endregion Methods
    }
}
