using System;
using System.Collections.Generic;
using System.Linq;
using Syranex.GS1.Interfaces;

namespace Syranex.GS1.Services
{
    /// <summary>
    /// Evaluates the requires/excludes text that Gs1DataLoader.MandatoryAssociationsToString writes:
    /// terms joined by " OR ", a term being one AI, a range "(3100-3105)" or a set "(01 AND 17)".
    /// </summary>
    public class Gs1AssociationEvaluator : IGs1AssociationEvaluator
    {
        private static readonly string[] OrSeparator = { " OR " };
        private static readonly string[] AndSeparator = { " AND " };

        /// <summary>
        /// A requires rule warns when no term is wholly present; an excludes rule warns when one is.
        /// Terms naming only the AI itself are ignored; an empty rule never warns.
        /// </summary>
        public bool ShouldShowWarning(string aiIndex, List<string> selectedAIs, string logicString, bool isRequires)
        {
            if (string.IsNullOrWhiteSpace(logicString))
            {
                return false;
            }

            var selected = new HashSet<string>(selectedAIs ?? new List<string>(), StringComparer.Ordinal);
            var terms = logicString.Split(OrSeparator, StringSplitOptions.RemoveEmptyEntries)
                .Select(term => term.Trim().TrimStart('(').TrimEnd(')')
                    .Split(AndSeparator, StringSplitOptions.RemoveEmptyEntries)
                    .Select(ai => ai.Trim())
                    .Where(ai => ai.Length > 0 && ai != aiIndex)
                    .ToList())
                .Where(members => members.Count > 0)
                .ToList();

            if (terms.Count == 0)
            {
                return false;
            }

            bool anyTermPresent = terms.Any(members => members.All(ai => IsPresent(ai, selected)));
            return isRequires ? !anyTermPresent : anyTermPresent;
        }

        private static bool IsPresent(string ai, HashSet<string> selected)
        {
            if (selected.Contains(ai))
            {
                return true;
            }

            var dash = ai.IndexOf('-');
            if (dash <= 0
                || !int.TryParse(ai.Substring(0, dash), out int start)
                || !int.TryParse(ai.Substring(dash + 1), out int end))
            {
                return false;
            }

            return selected.Any(s => int.TryParse(s, out int value) && value >= start && value <= end);
        }
    }
}
