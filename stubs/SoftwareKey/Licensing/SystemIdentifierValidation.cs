// Stand-in for com.softwarekey.Client.Licensing.SystemIdentifierValidation: does this computer
// still carry the identifiers a licence was bound to?
using System.Collections.Generic;
using System.Linq;

namespace com.softwarekey.Client.Licensing
{
    public class SystemIdentifierValidation
    {
        private readonly List<SystemIdentifier> _authorized;
        private readonly List<SystemIdentifier> _current;
        private readonly int _minimumMatches;

        /// <param name="minimumMatches">How many authorized identifiers must be found on this
        /// computer; a negative number means all of them.</param>
        public SystemIdentifierValidation(List<SystemIdentifier> authorizedIdentifiers, List<SystemIdentifier> currentIdentifiers, int minimumMatches)
        {
            _authorized = authorizedIdentifiers ?? new List<SystemIdentifier>();
            _current = currentIdentifiers ?? new List<SystemIdentifier>();
            _minimumMatches = minimumMatches;
        }

        public LicenseError LastError { get; private set; } = LicenseError.None;

        public bool Validate()
        {
            var required = _minimumMatches < 0 ? _authorized.Count : _minimumMatches;
            var matched = _authorized.Count(a => _current.Contains(a));
            if (matched >= required)
            {
                LastError = LicenseError.None;
                return true;
            }

            var missing = _authorized.Where(a => !_current.Contains(a)).Select(a => a.IdentifierType + " " + a.Name);
            LastError = new LicenseError(LicenseErrorNumbers.SystemIdentifiersMismatch,
                $"{matched} of {required} required system identifiers match; not found: {string.Join(", ", missing)}");
            return false;
        }
    }

    internal static class LicenseErrorNumbers
    {
        public const int FileNotFound = 1001;
        public const int FileInvalid = 1002;
        public const int AliasReadFailed = 1101;
        public const int AliasWriteFailed = 1102;
        public const int SystemIdentifiersMismatch = 1201;
    }
}
