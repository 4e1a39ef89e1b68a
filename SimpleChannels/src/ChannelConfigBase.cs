using System;
using System.Collections.Generic;

namespace SimpleChannels
{
    /// <summary>
    ///     Channel Configuration Base class
    /// </summary>
    /// <remarks>
    ///     <para>
    ///         Provides infrastructure needed to configure a Channel.
    ///     </para>
    /// </remarks>
    public abstract class ChannelConfigBase
    {
        #region Constructors
        /// <summary>
        ///     Initialize a Channel Config instance with defaults.
        /// </summary>
        /// <remarks>
        ///     <para>
        ///         Set all the properties to their defaults.
        ///     </para>
        /// </remarks>
        protected ChannelConfigBase()
        {
            // These are the defaults of a new config. A channel built from it stays disabled until
            // IsEnabled is set, because StartChannel skips disabled channels.
            IsPartiallyConfigured = false;

            HasEverStarted = false;
            IsActive = false;
            IsEnabled = false;

            ChannelName = string.Empty;

            ChannelGuid = Guid.Empty;

            // A ChannelId of 0 is a valid dictionary key for the Registrar. Two configs left at 0
            // collide when registered, and the second registration throws.
            ChannelId = 0;

            ConfigMessages = new ConfigMessagesList();
        }

        #region Properties

        /// <summary>
        ///     Get or set the Channel Name property.
        /// </summary>
        /// <remarks>
        ///     <para>
        ///         The Channel Name property is used as one of the primary Channel Locator keys.
        ///     </para>
        /// </remarks>
        public string ChannelName { get; set; }

        /// <summary>
        ///     Get or set the Channel Id property.
        /// </summary>
        /// <remarks>
        ///     <para>
        ///         The Channel Id property locates the corresponding Channel instance.
        ///     </para>
        /// </remarks>
        public uint ChannelId { get; set; }

        /// <summary>
        ///     Get or set the Channel Guid property.
        /// </summary>
        /// <remarks>
        ///     <para>
        ///         The Channel Guid property locates the corresponding Channel instance.
        ///     </para>
        /// </remarks>
        public Guid ChannelGuid { get; set; }

        /// <summary>
        ///     Get or set the IsEnable property.
        /// </summary>
        /// <remarks>
        ///     <para>
        ///         The IsEnabled flag is used to Activate a Channel.
        ///     </para>
        /// </remarks>
        public bool IsEnabled { get; set; }

        /// <summary>
        ///     Get or set the Active Flag.
        /// </summary>
        /// <value>
        ///     <c>IsActive</c> is <c>true</c> if the Channel is configured and Active; otherwise, <c>false</c>.
        ///     Initial <c>IsActive</c> is <c>false</c>
        /// </value>
        /// <remarks>
        ///     <para>
        ///         The IsActive flag indicates whether the Channel is up and running.
        ///     </para>
        /// </remarks>
        public bool IsActive { get; set; }

        /// <summary>
        ///     Get or set the Partially Configured flag.
        /// </summary>
        /// <value>
        ///     <c>IsPartiallyConfigured</c> is <c>true</c> if the Channel is partially configured; otherwise, <c>false</c>.
        ///     Initial <c>IsPartiallyConfigured</c> is <c>false</c>
        /// </value>
        /// <remarks>
        ///     <para>
        ///         The Partially Configured flag is set if at least one config value is missing.
        ///         The Channel can't run without a complete configuration setup, though.
        ///     </para>
        /// </remarks>
        public bool IsPartiallyConfigured { get; set; }

        /// <summary>
        ///     Get or set the Has Ever Started flag.
        /// </summary>
        /// <value>
        ///     <c>HasEverStarted</c> is <c>true</c> if the Channel has ever started; otherwise, <c>false</c>.
        ///     Initial <c>HasEverStarted</c> is <c>false</c>
        /// </value>
        /// <remarks>
        ///     <para>
        ///     Generally, set the flag to <c>true</c> if has been started in its lifetime.
        ///     </para>
        /// </remarks>
        public bool HasEverStarted { get; set; }

        /// <summary>
        ///     Get or set any config messages in the Channel Config.
        /// </summary>
        /// <remarks>
        ///     <para>
        ///         This property gives details about the configured Channel values.
        ///     </para>
        /// </remarks>
        public ConfigMessagesList ConfigMessages { get; set; }

        #endregion Properties

        #endregion Constructors
    }

    /// <summary>
    /// A named list type, so config messages can be passed around and extended without exposing a
    /// bare List&lt;string&gt; in signatures.
    /// </summary>
    public class ConfigMessagesList : List<string>
    {
    }
}
