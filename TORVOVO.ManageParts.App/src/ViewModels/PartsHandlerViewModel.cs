/*
 * Abstract base for view models that move parts into the custom parts database. Its shared helper
 * merges a source PartsDatabase's printer types and then its families into a CustomPartsDatabase.
 * An item is added only when the target holds no item with the same Id.
 */
using System.Linq;
using TORVOVO.ManageParts.App.Common;
using TORVOVO.ManageParts.App.Dialogs;
using TORVOVO.ManageParts.App.EventAggregatorMessages;
using TORVOVO.ManageParts.App.Resources;
using Microsoft.Win32;
using Ninject;
using PrintEngine.LabelEditor;
using PrintEngine.LabelPartsDB;
using PrintEngine.LabelPartsDB.InformationServices;

namespace TORVOVO.ManageParts.App.ViewModels
{
    /// <summary>
    /// View model for the parts handler.
    /// </summary>
    public abstract class PartsHandlerViewModel : SelectableCommandViewModel
    {
        protected PartsHandlerViewModel(
            string title,
            string automationId) : base(title, automationId)
        {
        }

        /// <summary>
        /// Printer types are merged before families. Both steps only add items: existing target
        /// items with a matching Id are kept as they are, and nothing is removed.
        /// </summary>
        protected static void CheckRelatedDataIsPresent(PartsDatabase sourceDb, CustomPartsDatabase targetDb)
        {
            CheckPrinterTypes(sourceDb, targetDb);
            CheckFamilies(sourceDb, targetDb);
        }

        private static void CheckPrinterTypes(PartsDatabase sourceDb, CustomPartsDatabase targetDb)
        {
            // A null source list means there is nothing to merge; the target list is read without
            // a null check.
            if (sourceDb.PrinterTypes == null)
            {
                return;
            }

            // ToArray collects the missing items first, so the Where query is not still
            // enumerating while targetDb.PrinterTypes is being added to.
            foreach (var existing in sourceDb.PrinterTypes.Where(existing => !targetDb.PrinterTypes.Any(item => item.Id == existing.Id)).ToArray())
            {
                targetDb.PrinterTypes.Add(existing);
            }
        }

        private static void CheckFamilies(PartsDatabase sourceDb, CustomPartsDatabase targetDb)
        {
            if (sourceDb.Families == null)
            {
                return;
            }

            // Same Id-only match and snapshot before adding as for printer types, applied to
            // families.
            foreach (var existing in sourceDb.Families.Where(existing => !targetDb.Families.Any(item => item.Id == existing.Id)).ToArray())
            {
                targetDb.Families.Add(existing);
            }
        }
    }
}
