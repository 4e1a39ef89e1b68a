/*
 * Fixed message texts for DelegateCommand argument checks and PropertySupport expression checks.
 * As const fields they are compiled into each use, so they read the same in every culture rather
 * than coming from a resource lookup.
 */
namespace TORVOVO.DataPipeline.App.Mvvm.Prism5
{
    using System.Resources;

    /// <summary>
    ///    A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    internal static class Resources
    {
        internal const string DelegateCommandDelegatesCannotBeNull = "Neither the executeMethod nor the canExecuteMethod delegates can be null.";
        internal const string DelegateCommandInvalidGenericPayloadType = "T for DelegateCommand<T>; is not an object nor Nullable.";
        internal const string PropertySupport_NotMemberAccessExpression_Exception = "The expression is not a member access expression.";
        internal const string PropertySupport_ExpressionNotProperty_Exception = "The referenced property is a static property.";
        internal const string PropertySupport_StaticExpression_Exception = "The referenced property is a static property.";
    }
}
