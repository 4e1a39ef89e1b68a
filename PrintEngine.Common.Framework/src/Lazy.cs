namespace PrintEngine.Common.Framework
{
    using System;

    /// <summary>
    /// Simple wrapper for lazy loading objects. **This class isn't thread safe!**
    /// </summary>
    /// <typeparam name="T">Type of the lazy loaded object</typeparam>
    public class Lazy<T> where T : new()
    {
        /// <summary>
        /// The instance.
        /// </summary>
        private T _instance;

        /// <summary>
        /// Gets the lazy loaded object.
        /// </summary>
        public T Value
        {
            // A null test on an unconstrained T is always false for value types, so those are
            // never created here and default(T) is returned.
            get
            {
                if (this._instance == null)
                {
                    this._instance = new T();
                }

                return this._instance;
            }
        }
    }
}
