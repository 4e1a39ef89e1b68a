using System.Collections.Generic;

namespace TORVOVO.Common.Components.Controls.ChicletsControls
{
    /// <summary>
    /// Reads and writes the separator lists offered when fields are combined.
    /// </summary>
    public interface ICombineSeparatorDataAccess
    {
        bool IsCombineSeparatorFilesReady { get; }
        IList<CombineSeparator> GetCombineStandardSeparators();
        IList<CombineSeparator> GetCombineCustomSeparators();
        IList<CombineSeparator> GetCombineAllSeparators();
        bool SaveCombineSeparator(CombineSeparator combineSeparator);
        bool ExistCombineSeparator(CombineSeparator combineSeparator);
        bool RemoveCombineSeparator(CombineSeparator combineSeparator);
        IList<CombineSeparator> GetCombineSpecialChars();
    }
}
