// Written for the build: the print options that one job file is printed or previewed with: a copy
// of its own options (ranges included) bound to the printer it goes to, so that printing never
// changes what the job saves.
using PrintEngine.PrinterServices;
using PrintEngine.Printing;
using TORVOVO.Common.Components;

namespace TORVOVO.BatchPrint.App
{
    public static class JobFileItemExtensions
    {
        public static PrintOptions PreparePrintOptions(this JobFileItem jobFileItem, IPrinter printer = null)
        {
            PrintOptions printOptions = jobFileItem.PrintOptions.Clone();
            if (printer != null)
            {
                printOptions.SelectedPrinter = printer;
            }

            return printOptions;
        }
    }
}
