/*
 * Picks a status-light brush for a channel state: the three configuration states give the yellow
 * brush, Running gives the green one, and Stopped or Error give the red one. A null or unlisted
 * value falls back to white.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using TORVOVO.DataPipeline.App.Channels;

namespace TORVOVO.DataPipeline.App.Converters
{
    /// <summary>
    /// The three brushes are settable properties; if one is left unset, its states return null.
    /// </summary>
    public class ChannelStateColorConverter : IValueConverter
    {
        public Brush GreenLightBrush { get; set; }
        public Brush YellowLightBrush { get; set; }
        public Brush RedLightBrush { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            ChannelState? channelState = value as ChannelState?;

            if (!channelState.HasValue)
            {
                return Brushes.White;
            }

            switch (channelState.Value)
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

                default:
                    return Brushes.White;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Conversion is one-way: UnsetValue tells the binding that no value goes back to the
            // source.
            return DependencyProperty.UnsetValue;
        }
    }
}
