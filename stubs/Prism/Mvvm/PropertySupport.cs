// Stand-in for Prism's PropertySupport (Prism.Mvvm): the name of the property a () => Property
// expression reads, for the view models that raise PropertyChanged from such an expression.
using System;
using System.Linq.Expressions;
using System.Reflection;

namespace Prism.Mvvm
{
    public static class PropertySupport
    {
        public static string ExtractPropertyName<T>(Expression<Func<T>> propertyExpression)
        {
            if (propertyExpression == null)
                throw new ArgumentNullException(nameof(propertyExpression));

            var memberExpression = propertyExpression.Body as MemberExpression;
            if (memberExpression == null)
                throw new ArgumentException("The expression is not a member access expression.", nameof(propertyExpression));

            var property = memberExpression.Member as PropertyInfo;
            if (property == null)
                throw new ArgumentException("The member access expression does not access a property.", nameof(propertyExpression));

            if (property.GetGetMethod(true).IsStatic)
                throw new ArgumentException("The referenced property is a static property.", nameof(propertyExpression));

            return memberExpression.Member.Name;
        }
    }
}
