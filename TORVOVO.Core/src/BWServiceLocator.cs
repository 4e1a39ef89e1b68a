/*
 * Static holder that builds the process-wide locator lazily from a registered provider delegate
 * and then caches it.
 */
using TORVOVO.Core.Services;

namespace TORVOVO.Core
{
    public class BWServiceLocator
    {
        public delegate IBWServiceLocator ServiceLocatorProvider();

        private static ServiceLocatorProvider _currentProvider;

        private static IBWServiceLocator _current;

        public static IBWServiceLocator Current
        {
            get
            {
                if (_currentProvider == null) return null;

                // The provider runs only on the first access that finds no cached locator, so
                // calling SetLocatorProvider afterwards does not replace one already built.
                if (_current == null) _current = _currentProvider();

                return _current;
            }
        }

        public static void SetLocatorProvider(ServiceLocatorProvider newProvider)
        {
            _currentProvider = newProvider;
        }
    }
}
