/*
 * Holds channel configurations in a cache keyed by id and hands out the results of Clone rather
 * than the cached objects. RefreshAsync clears the cache and fills it with a single fixed entry.
 * Until InitializeAsync or RefreshAsync runs, the cache is empty and MaxChannelCount is zero.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using log4net;
using SolriVia;
using SolriVia.Config;
using TORVOVO.DataPipeline.App.DataMapping;
using TORVOVO.DataPipeline.App.Utilities;
using TORVOVO.Common;
using TORVOVO.Core;

namespace TORVOVO.DataPipeline.App.Services
{
    public class ChannelService
    {
        private const string Capacity = "Capacity.txt";
        private const uint FIXED_MAX_CHANNEL_COUNT = 1;
        private readonly Dictionary<uint, ChannelConfig> _configCache = new Dictionary<uint, ChannelConfig>();
        private readonly string _addInsDataPath;

        public uint MaxChannelCount { get; private set; }
        public bool EnableTemplateOverrideByRow { get; private set; }

        public IEnumerable<ChannelConfig> ChannelConfigs
        {
            // Evaluated lazily, so each enumeration calls Clone again on the current cache
            // contents.
            get { return _configCache.Values.Select(cfg => cfg.Clone()); }
        }

        public async Task InitializeAsync()
        {
            await RefreshAsync();
        }

        public async Task RefreshAsync()
        {
            // Contains no await, so the returned task has already completed when the method
            // returns.
            _configCache.Clear();
            MaxChannelCount = FIXED_MAX_CHANNEL_COUNT;
            EnableTemplateOverrideByRow = true;

            _configCache.Add(1000, new ChannelConfig("PrintChannel"));
        }

        public ChannelConfig GetChannelConfig(uint id)
        {
            ChannelConfig cfg;
            if (!_configCache.TryGetValue(id, out cfg))
            {
                // Unknown ids yield null, as does every id before initialization; after a refresh
                // only id 1000 is found.
                return null;
            }
            return cfg.Clone();
        }
    }
}
