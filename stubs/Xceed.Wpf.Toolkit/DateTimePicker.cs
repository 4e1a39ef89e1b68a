// Stand-in for Xceed.Wpf.Toolkit.DateTimePicker (Extended WPF Toolkit, not served by NuGet here):
// a control holding a nullable date value and a drop-down open flag.
using System;
using System.Windows;
using System.Windows.Controls;

namespace Xceed.Wpf.Toolkit
{
    public class DateTimePicker : Control
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            nameof(Value), typeof(DateTime?), typeof(DateTimePicker),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((DateTimePicker)d).OnValueChanged((DateTime?)e.OldValue, (DateTime?)e.NewValue)));

        public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register(
            nameof(IsOpen), typeof(bool), typeof(DateTimePicker), new PropertyMetadata(false));

        public DateTime? Value
        {
            get => (DateTime?)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        public bool IsOpen
        {
            get => (bool)GetValue(IsOpenProperty);
            set => SetValue(IsOpenProperty, value);
        }

        protected virtual void OnValueChanged(DateTime? oldValue, DateTime? newValue)
        {
        }
    }
}
