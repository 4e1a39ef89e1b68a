using System.Collections.Generic;

namespace Syranex.GS1.Interfaces
{
    /// <summary>
    /// Evaluates AI dependency/exclusion rules for UI or validation decisions.
    /// </summary>
    public interface IGs1AssociationEvaluator
    {
        /// <summary>
        /// Returns whether an association warning should be displayed for the selected AI set.
        /// </summary>
        /// <param name="aiIndex">AI to evaluate.</param>
        /// <param name="selectedAIs">Currently selected AI identifiers.</param>
        /// <param name="logicString">Serialized requires/excludes rule payload.</param>
        /// <param name="isRequires">
        /// True to evaluate a requires rule; false to evaluate an excludes rule.
        /// </param>
        /// <returns>True when a warning should be shown; otherwise false.</returns>
        bool ShouldShowWarning(string aiIndex, List<string> selectedAIs, string logicString, bool isRequires);
    }
}
