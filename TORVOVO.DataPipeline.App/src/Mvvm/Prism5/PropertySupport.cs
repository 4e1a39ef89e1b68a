using System;
using System.Linq.Expressions;
using System.Reflection;

namespace TORVOVO.DataPipeline.App.Mvvm.Prism5
{
    /// <summary>
    ///     Information about strongly-typed properties.
    /// </summary>
    internal static class PropertySupport
    {
        #region Public Methods

        /// <summary>
        ///     Extracts the property name from a property expression.
        /// </summary>
        /// <typeparam name="T">
        ///     The object type containing the property specified in the expression.
        /// </typeparam>
        /// <param name="propertyExpression">
        ///     The property expression (e.g. p =&gt; p.PropertyName)
        /// </param>
        /// <returns>The name of the property.</returns>
        /// <exception cref="ArgumentNullException">If propertyExpression
        /// is null.</exception>
        /// <exception cref="ArgumentException">If propertyExpression is not
        /// a MemberExpression or the property is static.</exception>
        public static string ExtractPropertyName<T>(Expression<Func<T>> propertyExpression)
        {
            if (propertyExpression == null)
            {
                throw new ArgumentNullException("propertyExpression");
            }

            // Only a direct member access such as () => Name passes; a call like () => GetName()
            // is rejected here.
            var memberExpression = propertyExpression.Body as MemberExpression;

            if (memberExpression == null)
            {
                throw new ArgumentException("The expression is not a member access expression.", "propertyExpression");
            }

            // A field access is also a MemberExpression, so fields are rejected at this point.
            var property = memberExpression.Member as PropertyInfo;
            if (property == null)
            {
                throw new ArgumentException("The referenced property is a static property.", "propertyExpression");
            }

            // PropertyInfo has no IsStatic flag, so static-ness is read from the getter.
            var getMethod = property.GetMethod;
            if (getMethod.IsStatic)
            {
                throw new ArgumentException("The referenced property is a static property.", "propertyExpression");
            }

            // Only the member name is returned; the owning object is not checked, so () =>
            // other.Name also yields "Name".
            return memberExpression.Member.Name;
        }

        #endregion Public Methods
    }
}
