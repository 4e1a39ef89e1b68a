// Written for the build: the strongly typed access to this app's strings (Resources.resx), one
// property per key that the app reads.
using System.Globalization;
using System.Resources;

namespace TORVOVO.BatchPrint.App.Properties
{
    internal class Resources
    {
        private static ResourceManager resourceMan;
        private static CultureInfo resourceCulture;

        internal static ResourceManager ResourceManager =>
            resourceMan ?? (resourceMan = new ResourceManager("TORVOVO.BatchPrint.App.Properties.Resources", typeof(Resources).Assembly));

        internal static CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        internal static string AddFilesDialog_Header => ResourceManager.GetString("AddFilesDialog_Header", resourceCulture);

        internal static string BrowseDialog_Filter => ResourceManager.GetString("BrowseDialog_Filter", resourceCulture);

        internal static string BrowseDialog_LabelsFilter => ResourceManager.GetString("BrowseDialog_LabelsFilter", resourceCulture);

        internal static string CategoryControl_DefaultCategory => ResourceManager.GetString("CategoryControl_DefaultCategory", resourceCulture);

        internal static string DeleteView_DeletePrompt => ResourceManager.GetString("DeleteView_DeletePrompt", resourceCulture);

        internal static string DesignOnlyPrinter_MultiSelectionWarning => ResourceManager.GetString("DesignOnlyPrinter_MultiSelectionWarning", resourceCulture);

        internal static string ErrSavingFile => ResourceManager.GetString("ErrSavingFile", resourceCulture);

        internal static string FileLocation_AddText => ResourceManager.GetString("FileLocation_AddText", resourceCulture);

        internal static string JobPartUserControl_PartMismatch_DoYouWantToProceed => ResourceManager.GetString("JobPartUserControl_PartMismatch_DoYouWantToProceed", resourceCulture);

        internal static string JobPartUserControl_PartMismatch_PrinterSupplyWarning => ResourceManager.GetString("JobPartUserControl_PartMismatch_PrinterSupplyWarning", resourceCulture);

        internal static string JobPartUserControl_PartMismatch_SeveralPrintersSupplyCartridgeWarning => ResourceManager.GetString("JobPartUserControl_PartMismatch_SeveralPrintersSupplyCartridgeWarning", resourceCulture);

        internal static string JobView_CloseGroupText => ResourceManager.GetString("JobView_CloseGroupText", resourceCulture);

        internal static string JobView_CloseJobText => ResourceManager.GetString("JobView_CloseJobText", resourceCulture);

        internal static string JobView_CloseJobText2 => ResourceManager.GetString("JobView_CloseJobText2", resourceCulture);

        internal static string JobView_FileNotFound => ResourceManager.GetString("JobView_FileNotFound", resourceCulture);

        internal static string JobView_PreviewPart => ResourceManager.GetString("JobView_PreviewPart", resourceCulture);

        internal static string JobView_PreviewPrinter => ResourceManager.GetString("JobView_PreviewPrinter", resourceCulture);

        internal static string JobView_PrintJob => ResourceManager.GetString("JobView_PrintJob", resourceCulture);

        internal static string JobView_Unknown => ResourceManager.GetString("JobView_Unknown", resourceCulture);

        internal static string RefreshDataErrorMessage => ResourceManager.GetString("RefreshDataErrorMessage", resourceCulture);

        internal static string RefreshDataErrorQuestion => ResourceManager.GetString("RefreshDataErrorQuestion", resourceCulture);

        internal static string SaveView_AlreadyExistsAndReplace_WarningMessage => ResourceManager.GetString("SaveView_AlreadyExistsAndReplace_WarningMessage", resourceCulture);

        internal static string SaveView_IvalidCharacters => ResourceManager.GetString("SaveView_IvalidCharacters", resourceCulture);

        internal static string SaveView_NameCantBeSpaces => ResourceManager.GetString("SaveView_NameCantBeSpaces", resourceCulture);

        internal static string UncuttablePartInstalledWarning => ResourceManager.GetString("UncuttablePartInstalledWarning", resourceCulture);
    }
}
