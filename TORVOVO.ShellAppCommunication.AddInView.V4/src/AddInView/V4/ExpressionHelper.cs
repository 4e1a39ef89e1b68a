using System;
using System.Linq.Expressions;

namespace TORVOVO.ShellAppCommunication.AddInView.V4.Notification
{
    /// <summary>Property names for change notification, taken from a lambda such as () => Name.</summary>
    public static class ExpressionHelper
    {
        public static string Name<T>(Expression<Func<T>> expression)
        {
            var body = expression.Body;
            // A member of value type read as object arrives inside a Convert node, for example ()
            // => Count; unwrap it first.
            if (body is UnaryExpression unary) body = unary.Operand;

            var member = body as MemberExpression;
            // Anything other than a plain member access, such as a method call, throws.
            if (member == null) throw new ArgumentException("The expression must name a property or field.", nameof(expression));

            return member.Member.Name;
        }
    }
}
