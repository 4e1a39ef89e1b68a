/*
 * Base service locator that routes every lookup, generic or not, keyed or not, into two abstract
 * hooks that a subclass supplies. GetService and the keyless overloads pass a null key, and the
 * generic forms cast the object result to the requested type.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TORVOVO.Core
{
    [Serializable]
    public abstract class AbstractServiceLocator : IBWServiceLocator, IServiceProvider
    {
        protected abstract Object DoGetInstance(Type serviceType, String key);

        protected abstract IEnumerable<Object> DoGetAllInstances(Type serviceType);

        public virtual Object GetService(Type serviceType)
        {
            return GetInstance(serviceType, null);
        }

        public virtual Object GetInstance(Type serviceType)
        {
            return GetInstance(serviceType, null);
        }

        public virtual Object GetInstance(Type serviceType, String key)
        {
            return DoGetInstance(serviceType, key);
        }

        public virtual IEnumerable<Object> GetAllInstances(Type serviceType)
        {
            return DoGetAllInstances(serviceType);
        }

        public virtual TService GetInstance<TService>()
        {
            return (TService) GetInstance(typeof (TService), null);
        }

        public virtual TService GetInstance<TService>(String key)
        {
            return (TService) GetInstance(typeof (TService), key);
        }

        public virtual IEnumerable<TService> GetAllInstances<TService>()
        {
            // Cast is deferred, so an instance that is not a TService throws InvalidCastException
            // only when the result is enumerated.
            return GetAllInstances(typeof (TService)).Cast<TService>();
        }
    }
}
