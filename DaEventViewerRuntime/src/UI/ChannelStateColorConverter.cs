/*
 * Picks the brush for a channel's status light in a one-way WPF binding: a boxed ChannelState maps
 * to one of three brushes that the user of the converter assigns, and anything else maps to white.
 * ConvertBack returns UnsetValue, so nothing is written back.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace DaEventViewerRuntime.UI
{
    public class ChannelStateColorConverter :
        IValueConverter
    {
        /// <summary>
        /// If a brush property is left unset, Convert returns null for the states that map to it.
        /// </summary>
        public Brush GreenLightBrush { get; set; }

        public Brush YellowLightBrush { get; set; }

        public Brush RedLightBrush { get; set; }

        public object Convert(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            // Gives null both for a null value and for a value that is not a boxed ChannelState.
            var channelStateAsNullable = value as ChannelState?;

            // The zero state is handled like a missing value and is shown white.
            if (!channelStateAsNullable.HasValue || channelStateAsNullable.Value == 0)
            {
                return Brushes.White;
            }

            if (channelStateAsNullable.HasValue)
            {
                switch (channelStateAsNullable.Value)
                {
                    case ChannelState.NotConfigured:
                    case ChannelState.PartiallyConfigured:
                    case ChannelState.Configured:
                        return YellowLightBrush;

                    case ChannelState.Running:
                        return GreenLightBrush;

                    case ChannelState.Stopped:
                    case ChannelState.Error:
                        return RedLightBrush;
                }
            }

            // Any state not listed in the switch also falls through to white.
            return Brushes.White;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            // WPF reads UnsetValue from a converter as no value, so the binding source is never
            // updated.
            return System.Windows.DependencyProperty.UnsetValue;
        }
    }
}
