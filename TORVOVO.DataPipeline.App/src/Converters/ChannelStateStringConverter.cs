/*
 * Turns a channel state into its display text from the localized Resources, with one string per
 * state. Null, a value that is not a ChannelState, or an unlisted state yields an empty string,
 * and converting back yields UnsetValue.
 */
using System;
using System.Windows.Data;
using TORVOVO.DataPipeline.App.Channels;
using TORVOVO.DataPipeline.App.Properties;

namespace TORVOVO.DataPipeline.App.Converters
{
    public class ChannelStateStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var channelState = value as ChannelState?;

            if (!channelState.HasValue)
            {
                return string.Empty;
            }

            switch (channelState.Value)
            {
                case ChannelState.NotConfigured:
                    return Resources.ChannelStateNotConfiguredText;

                case ChannelState.PartiallyConfigured:
                    return Resources.ChannelStatePartiallyConfiguredText;

                case ChannelState.Configured:
                    return Resources.ChannelStateConfiguredText;

                case ChannelState.Running:
                    return Resources.ChannelStateRunningText;

                case ChannelState.Stopped:
                    return Resources.ChannelStateStoppedText;

                case ChannelState.Error:
                    return Resources.ChannelStateErrorText;

                // Reached by a ChannelState value outside the six named ones, such as a cast
                // integer.
                default:
                    return string.Empty;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return System.Windows.DependencyProperty.UnsetValue;
        }
    }
}
