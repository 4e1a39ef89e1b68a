using System.Collections.Generic;
using System.Linq;
using System.Text;
using SimpleChannels.Utilities;

namespace SimpleChannels
{
    /// <summary>
    ///     Channel Work Item class
    /// </summary>
    /// <remarks>
    ///     <para>
    ///         Provides the object that moves down the processing pipeline
    ///     </para>
    ///     <para>
    ///         Work Items are only short-term memory pointers. They are created and freed aggressively.
    ///     </para>
    /// </remarks>
    public sealed class WorkItem
    {
        private readonly Dictionary<string, object> _fields;

        #region Properties

        /// <summary>
        /// Provides the count of fields currently held in this WorkItem.
        /// </summary>
        public int FieldCount => _fields.Keys.Count;

        /// <summary>
        /// Provides the list of field names held in this WorkItem.
        /// </summary>
        public IEnumerable<string> FieldNames => _fields.Keys;

        #endregion Properties

        #region Constructors

        /// <summary>
        ///     Construct a usable Channel Work Item.
        /// </summary>
        /// <remarks>
        ///     <para>
        ///         This should create a Work Item that is empty.
        ///     </para>
        /// </remarks>
        public WorkItem()
        {
            _fields = new Dictionary<string, object>();
        }

        /// <summary>
        /// Provide a summary of the contents of the WorkItem.
        /// </summary>
        public override string ToString()
        {
            var result = new StringBuilder();

            // The hash code only tells instances apart within a log. It is not guaranteed to be
            // unique.
            result.AppendFormat("WorkItem {0} ", GetHashCode());

            result.Append(string.Join(",", _fields.Select(pair => $"[{pair.Key}:{pair.Value}]")));

            return result.ToString();
        }

        #endregion Constructors

        #region Methods

        public bool TryGetField(string key, out object field)
        {
            // This overload rejects empty or whitespace keys. The generic overload below does not
            // check its key.
            ThrowIf.Argument.IsNullOrWhitespace(key, nameof(key));

            return _fields.TryGetValue(key, out field);
        }

        /// <summary>
        ///     Get the specified Field held in the Work Item.
        /// </summary>
        /// <param name="name">The Name of the <see cref="WorkItem" /> Field.</param>
        /// <param name="field">The <see cref="WorkItem" /> Field.</param>
        /// <remarks>
        ///     <para>
        ///         This should return the Work Item Field.
        ///     </para>
        /// </remarks>
        public bool TryGetField<T>(string name, out T field)
        {
            // Every failure is reported as false and default(T): a missing key, a null name, or a
            // value of the wrong type.
            try
            {
                field = (T)_fields[name];

                return true;
            }
            catch
            {
                field = default(T);

                return false;
            }
        }

        /// <summary>
        ///     Get the specified Field held in the Work Item.
        /// </summary>
        /// <param name="name">The Name of the <see cref="WorkItem" /> Field.</param>
        /// <returns>
        ///     <para>
        ///         The Return Value provides the Work Item Field or null
        ///     </para>
        /// </returns>
        /// <remarks>
        ///     <para>
        ///         This should return the Work Item Field or null if the Name is not found.
        ///     </para>
        /// </remarks>
        public object GetField(string name)
        {
            if (!_fields.ContainsKey(name))
            {
                return null;
            }

            return _fields[name];
        }

        /// <summary>
        ///     Get the specified Field held in the Work Item.
        /// </summary>
        /// <param name="name">The Name of the <see cref="WorkItem" /> Field.</param>
        /// <returns>
        ///     <para>
        ///         The Generic Return Value provides the Work Item Field or null
        ///     </para>
        /// </returns>
        /// <remarks>
        ///     <para>
        ///         This should return the Work Item Field or null if the Name is not found.
        ///     </para>
        /// </remarks>
        public T GetField<T>(string name)
        {
            if (!_fields.ContainsKey(name))
            {
                return default(T);
            }

            // Throws InvalidCastException if the stored value is not a T. It also throws
            // NullReferenceException for a null value when T is a value type.
            return (T)_fields[name];
        }

        /// <summary>
        ///     Set the specified Field value held in the Work Item.
        /// </summary>
        /// <param name="name">The Name of the <see cref="WorkItem" /> Field.</param>
        /// <param name="field">An boxed value</param>
        /// <param name="checkForNull">Perform a check for null on the field value</param>
        /// <remarks>
        ///     <para>
        ///         This should set the Work Item Field by overwriting any existing field references.
        ///     </para>
        /// </remarks>
        public void SetField(string name, object field, bool checkForNull = true)
        {
            // With checkForNull false, both checks are skipped. A null value can then be stored,
            // but a null name still throws from the dictionary.
            if (checkForNull)
            {
                ThrowIf.Argument.IsNullOrWhitespace(name, nameof(name));

                ThrowIf.Argument.IsNull(field, nameof(field));
            }

            // The indexer overwrites any earlier value held under the same name.
            _fields[name] = field;
        }


        /// <summary>
        ///     If the given field is held in the Work Item.
        /// </summary>
        /// <param name="name">The Name of the <see cref="WorkItem" /> Field.</param>
        /// <remarks>
        ///     <para>
        ///         This should return TRUE if the given field is held and FALSE otherwise.
        ///     </para>
        /// </remarks>
        public bool HasField(string name)
        {
            return _fields.ContainsKey(name);
        }

        #endregion Methods
    }
}
