using System;
using JetBrains.Annotations;

namespace TORVOVO.Enterprise.Contracts
{
    /// <summary>
    /// Defines the operator type to use in a complex filter query.
    /// </summary>
    [PublicAPI, Serializable]
    public enum BooleanOperatorType
    {
        /// <summary>
        /// Operator used to join parts of a complex filter.
        /// </summary>
        And,
        Or
    }
}
