// Written for the build: the common components (054) update a design's combined fields with the
// same routine as the print steps (Extensions/LabelDesignExtensions.UpdateCombinedFields).
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("TORVOVO.Common.Components")]
