/*
 * Resolves services from a MEF composition container, matching exports by the service type and an
 * optional contract name passed as the key.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;

namespace TORVOVO.Core
{
    [Serializable]
    public class VELMENIXMefServiceLocator : AbstractServiceLocator
    {
        private readonly CompositionContainer compositionContainer;

        public VELMENIXMefServiceLocator(CompositionContainer compositionContainer)
        {
            this.compositionContainer = compositionContainer;
        }

        protected override IEnumerable<Object> DoGetAllInstances(Type serviceType)
        {
            var all = new List<object>();
            var exports = compositionContainer.GetExports(serviceType, null, null);
            if (exports != null)
            {
                // Export values are read eagerly here, so every matching part is created now
                // rather than when the caller enumerates the result.
                all.AddRange(exports.Select(export => export.Value));
            }

            return all;
        }

        protected override Object DoGetInstance(Type serviceType, String key)
        {
            var exports = compositionContainer.GetExports(serviceType, null, key);
            if (exports != null && exports.Any())
                return exports.Single().Value;

            throw new CompositionException(String.Format("Export not found: {0}", serviceType));
        }
    }
}
