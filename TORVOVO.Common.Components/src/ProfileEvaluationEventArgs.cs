// Written for the build: the result of checking a part profile against the open label design
// (ApplyProfileHandler), handed to the profiles toolbar when the check is done.
using System;
using System.Collections.Generic;

namespace TORVOVO.Common.Components
{
    public class ProfileEvaluationEventArgs : EventArgs
    {
        private readonly List<string> _errorMessageContents = new List<string>();

        public bool IssuesFound { get; set; }

        public bool IsHardStop { get; set; }

        public List<string> ErrorMessageContents
        {
            get { return _errorMessageContents; }
        }

        public ProfilesToolbarDropdownViewModel PreviousProfileSelection { get; set; }
    }
}
