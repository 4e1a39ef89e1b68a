using System;
using System.Collections.Generic;
using System.Runtime.Remoting.Messaging;

namespace TORVOVO.Core.Application
{
    /// <summary>
    /// Filters and detail level for IApplicationManagementService.GetApplicationsProperties, which
    /// takes no parameters. The application sets them around its call (StartUsing ... Dispose); they
    /// travel in the logical call context, which remoting carries into the shell's AppDomain, where
    /// the shell reads them with Retrieve. Keys: "DesiredIds", "DesiredApplicationTypes",
    /// "DesiredServices" (string arrays) and "DesiredDetailLevel" ("DefaultDetails" or
    /// "AllDetails").
    /// </summary>
    public class GetApplicationPropertiesOutOfBandArguments : IDisposable
    {
        public const string DesiredIdsKey = "DesiredIds";
        public const string DesiredApplicationTypesKey = "DesiredApplicationTypes";
        public const string DesiredServicesKey = "DesiredServices";
        public const string DesiredDetailLevelKey = "DesiredDetailLevel";

        public const string DefaultDetails = "DefaultDetails";
        public const string AllDetails = "AllDetails";

        private const string ContextPrefix = "TORVOVO.GetApplicationProperties.";

        private static readonly string[] Keys = { DesiredIdsKey, DesiredApplicationTypesKey, DesiredServicesKey, DesiredDetailLevelKey };

        private readonly Dictionary<string, object> _previous = new Dictionary<string, object>();
        private bool _started;

        /// <summary>
        /// Puts the arguments in the call context until Dispose. A host that did not announce the
        /// fast properties protocol (null version) does not read them, so nothing is set then.
        /// </summary>
        public GetApplicationPropertiesOutOfBandArguments StartUsing(Dictionary<string, object> arguments, int? fastApplicationPropertiesVersion)
        {
            if (!fastApplicationPropertiesVersion.HasValue || arguments == null) return this;

            foreach (var key in Keys)
            {
                _previous[key] = CallContext.LogicalGetData(ContextPrefix + key);
                object value;
                CallContext.LogicalSetData(ContextPrefix + key, arguments.TryGetValue(key, out value) ? value : null);
            }

            _started = true;
            return this;
        }

        /// <summary>Restores what the call context held before StartUsing.</summary>
        public void Dispose()
        {
            if (!_started) return;

            foreach (var pair in _previous)
            {
                if (pair.Value == null) CallContext.FreeNamedDataSlot(ContextPrefix + pair.Key);
                else CallContext.LogicalSetData(ContextPrefix + pair.Key, pair.Value);
            }

            _started = false;
        }

        /// <summary>
        /// Reads the arguments of the current call; a filter that was not given is null, meaning
        /// no filtering.
        /// </summary>
        public static void Retrieve(out string[] desiredIds, out string[] desiredApplicationTypes, out string[] desiredServices, out string selector)
        {
            desiredIds = CallContext.LogicalGetData(ContextPrefix + DesiredIdsKey) as string[];
            desiredApplicationTypes = CallContext.LogicalGetData(ContextPrefix + DesiredApplicationTypesKey) as string[];
            desiredServices = CallContext.LogicalGetData(ContextPrefix + DesiredServicesKey) as string[];
            selector = CallContext.LogicalGetData(ContextPrefix + DesiredDetailLevelKey) as string;
        }

        /// <summary>
        /// No selector (a caller that sent no arguments) asks for the default details, icons
        /// included.
        /// </summary>
        public static bool IsDefaultDetailsOrBetter(string selector)
        {
            return selector == null || selector == DefaultDetails || selector == AllDetails;
        }

        public static bool IsAllDetailsOrBetter(string selector)
        {
            return selector == AllDetails;
        }
    }
}
