/*
 * A TextBox that shows a placeholder string (Watermark) in its own brush while it is empty and
 * unfocused, and keeps the user's real content in UserText. IsWatermarked tells which of the two
 * Text holds: gaining focus swaps in UserText and its brush, and losing focus swaps the watermark
 * back only when Text is empty. Each text change outside watermark mode is copied into UserText,
 * optionally after an Integer or UnsignedInteger filter that reverts rejected text to the last
 * UserText. Setting UserText, Watermark or either brush from outside changes the display only in
 * the matching mode.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace PrintEngine.UI.Common.ExtendedControls
{
    public class WatermarkedTextBox : TextBox
    {
        /// <summary>
        /// None accepts any text; Integer accepts what int.TryParse accepts plus a lone negative
        /// sign; UnsignedInteger accepts what uint.TryParse accepts. Empty text passes in every
        /// mode.
        /// </summary>
        public enum FilterModeType { None, Integer, UnsignedInteger }

        public FilterModeType FilterMode { get; set; }

        public static readonly DependencyProperty UserTextProperty =
            DependencyProperty.Register("UserText", typeof(string), typeof(WatermarkedTextBox),
            new PropertyMetadata(null, (o, e) => UpdateUserText(o)));

        public string UserText
        {
            get { return (string)GetValue(UserTextProperty); }
            set { SetValue(UserTextProperty, value); }
        }

        private static void UpdateUserText(object obj)
        {
            WatermarkedTextBox box = (WatermarkedTextBox)obj;
            // While watermarked, an outside change waits in UserText until HideWatermark shows it.
            if (!box.IsWatermarked) box.Text = box.UserText;
        }

        public static readonly DependencyProperty WatermarkProperty =
            DependencyProperty.Register("Watermark", typeof(string), typeof(WatermarkedTextBox),
            new PropertyMetadata(null, (o, e) => UpdateWatermark(o)));

        public string Watermark
        {
            get { return (string)GetValue(WatermarkProperty); }
            set { SetValue(WatermarkProperty, value); }
        }

        private static void UpdateWatermark(object obj)
        {
            WatermarkedTextBox box = (WatermarkedTextBox)obj;
            // A new watermark replaces Text only while the watermark is showing.
            if (box.IsWatermarked) box.Text = box.Watermark;
        }

        public static readonly DependencyProperty IsWatermarkedProperty =
            DependencyProperty.Register("IsWatermarked", typeof(bool), typeof(WatermarkedTextBox));

        public bool IsWatermarked
        {
            get { return (bool)GetValue(IsWatermarkedProperty); }
            private set { SetValue(IsWatermarkedProperty, value); }
        }

        public static readonly DependencyProperty ForegroundProperty =
            DependencyProperty.Register("UserTextForeground", typeof(Brush), typeof(WatermarkedTextBox),
            new PropertyMetadata(null, (o, e) => UpdateUserTextForeground(o)));

        /// <summary>
        /// Brush applied to Foreground whenever user text is shown.
        /// </summary>
        public Brush UserTextForeground
        {
            get { return (Brush)GetValue(ForegroundProperty); }
            set { SetValue(ForegroundProperty, value); }
        }

        private static void UpdateUserTextForeground(object obj)
        {
            WatermarkedTextBox box = (WatermarkedTextBox)obj;
            if (!box.IsWatermarked) box.Foreground = box.UserTextForeground;
        }

        public static readonly DependencyProperty WatermarkForegroundProperty =
            DependencyProperty.Register("WatermarkForeground", typeof(Brush), typeof(WatermarkedTextBox),
            new PropertyMetadata(null, (o, e) => UpdateWatermarkForeground(o)));

        public Brush WatermarkForeground
        {
            get { return (Brush)GetValue(WatermarkForegroundProperty); }
            set { SetValue(WatermarkForegroundProperty, value); }
        }

        private static void UpdateWatermarkForeground(object obj)
        {
            WatermarkedTextBox box = (WatermarkedTextBox)obj;
            if (box.IsWatermarked) box.Foreground = box.WatermarkForeground;
        }

        public WatermarkedTextBox()
        {
            GotFocus += (o, e) => HideWatermark();
            LostFocus += (o, e) => ShowWatermark();
            TextChanged += (o, e) => OnTextBoxTextChanged(e);

            FilterMode = FilterModeType.None;
            // Text is empty at construction, so the control starts watermarked; Watermark is still
            // null then, and UpdateWatermark fills Text in once it is set.
            ShowWatermark();
        }

        private void ShowWatermark()
        {
            if (!string.IsNullOrEmpty(Text)) return;

            // Set before Text changes, so SetUserText ignores the watermark text and UserText
            // keeps its value.
            IsWatermarked = true;
            Text = Watermark;
            Foreground = WatermarkForeground;
        }

        private void HideWatermark()
        {
            if (!IsWatermarked) return;

            // Cleared before Text is set, so the text-changed handler keeps UserText, which may
            // have been set while the watermark was shown.
            IsWatermarked = false;
            Text = UserText;
            Foreground = UserTextForeground;
        }

        private void OnTextBoxTextChanged(RoutedEventArgs e)
        {
            // Marks the routed event handled when the filter rejected the text, so handlers that
            // skip handled events do not see it.
            e.Handled = !SetUserText(Text);
        }

        private bool SetUserText(string newText)
        {
            if (IsWatermarked) return true;

            // Called from TextChanged, newText equals Text, so clearing the box stores an empty
            // UserText without filtering.
            if (FilterMode == FilterModeType.None || string.IsNullOrEmpty(Text))
            {
                UserText = newText;
                return true;
            }

            bool passesFilter = true;

            switch (FilterMode)
            {
                case FilterModeType.Integer:
                    int tmpInt;
                    // A lone minus sign passes, so a negative number can be typed.
                    if (newText != NumberFormatInfo.CurrentInfo.NegativeSign && !int.TryParse(newText, out tmpInt)) passesFilter = false;
                    break;
                case FilterModeType.UnsignedInteger:
                    uint tmpUint;
                    if (!uint.TryParse(newText, out tmpUint)) passesFilter = false;
                    break;
            }

            // Example in Integer mode: UserText "12" and typing "12a" fails int.TryParse, so Text
            // goes back to "12"; that assignment raises TextChanged again, which passes and stores
            // "12" unchanged.
            if (!passesFilter)
            {
                Text = UserText;
                return false;
            }

            UserText = newText;
            return true;
        }

        public void ShowAsUserText(string newText)
        {
            // Leaves watermark mode first, because SetUserText ignores calls while watermarked.
            // The new value reaches Text through UserText's change callback, and in a filter mode
            // a rejected newText is dropped and the current text stays.
            HideWatermark();
            // Fires TextChanged only when newText differs from the text shown now; the filter is
            // checked against Text, not against newText.
            SetUserText(newText);
        }
    }
}
