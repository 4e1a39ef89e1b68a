/*
 * Gives the toolkit date-time picker a default style of its own and closes the drop-down as soon
 * as a value is chosen.
 */
using System;
using System.Windows;
using Xceed.Wpf.Toolkit;

namespace TORVOVO.Presentation
{
    public class DateTimePicker : Xceed.Wpf.Toolkit.DateTimePicker
    {
        static DateTimePicker()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DateTimePicker), new FrameworkPropertyMetadata(typeof(DateTimePicker)));
        }

        protected override void OnValueChanged(DateTime? oldValue, DateTime? newValue)
        {
            // The base handler runs before the popup closes.
            base.OnValueChanged(oldValue, newValue);
            IsOpen = false;
        }

    }
}
