using System;

namespace PrintEngine.LabelEditor
{
    /// <summary>
    /// Error record for one entity on one label; LabelNumber is zero-based.
    /// </summary>
    public class EntityErrorState
    {

        public Guid EntityId { get; set; }

        // Label number for this error which starts at 0.
        public int LabelNumber { get; set; }

        // LabelDisplayNumber is the 1-based label number for this 
        // error.
        public int LabelDisplayNumber { get { return this.LabelNumber + 1;} }

        public ErrorState ErrorState { get; set; }

        public Guid EntityTypeId { get; set; }

        public string UserFriendlyPolyPolyLineName { get; set; }

        public AutoFit AutoFitType { get; set; }

        /// <summary>
        /// True for any AutoFit value other than None.
        /// </summary>
        public bool SupportsAutoFit { get { return AutoFitType != PrintEngine.LabelEditor.AutoFit.None; } }
    }
}
