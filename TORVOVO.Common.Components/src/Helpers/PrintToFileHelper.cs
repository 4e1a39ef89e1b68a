/*
 * Lets the user choose where print-to-file output goes, then checks that path. The two public
 * methods share one private step. That step shows a save dialog, writes the chosen file name and
 * document name into the print options, and remembers the folder. The public methods then check
 * that the path is absolute. On success they either save the design as a file or mark the options
 * for printing to a PRN file. The error event argument is set on every return path. It is null
 * both on success and when the user cancels.
 */
using TORVOVO.Core;
using TORVOVO.Presentation;
using TORVOVO.ShellAppCommunication;
using TORVOVO.ShellAppCommunication.AddInView;
using Prism.Commands;
using PrintEngine.Printing;
using System;
using System.Globalization;
using System.IO;
using System.Windows.Controls;

namespace TORVOVO.Common.Components.Helpers
{
    public class PrintToFileHelper
    {
        /// <summary>
        /// Returns false both when the dialog is cancelled and when the path is not valid. Callers
        /// tell the two apart by whether errorEvent is null.
        /// </summary>
        public static Boolean SaveVELMENIXFileToDisk(PrintOptions clonedPrintOptions, LabelDesignFile labelDesignFile, CommonUserSettingsManager commonUserSettings, out PrintToFileErrorEventArgs errorEvent)
        {
            Boolean okToPrint = PromptForSaveFileLocation(ref clonedPrintOptions, Properties.Resources.FileDialogFilter_SyranexWorkstationFiles, Properties.Resources.FileExtension_VELMENIX, commonUserSettings);
            if (okToPrint)
            {
                // The file is written only if the dialog result passes the absolute-path rule.
                ValidationResult result = new AbsolutePathValidationRule().Validate(clonedPrintOptions.PrintFileName, CultureInfo.InstalledUICulture);
                if (result.IsValid)
                {
                    // SaveToStorage also persists the folder that the prompt stored in
                    // OfflinePrintToFileDirectory. So that folder is only persisted when the path
                    // is valid.
                    if (commonUserSettings != null)
                    {
                        commonUserSettings.HasUsedOfflinePrintToFile = true;
                        commonUserSettings.SaveToStorage();
                    }

                    // The design's name is changed only for the save. Both the name and FilePath
                    // are captured here and put back afterwards, so the in-memory design keeps its
                    // previous identity.
                    String prevName = labelDesignFile.Name;
                    String prevPath = labelDesignFile.FilePath;
                    //refresh the name of the file
                    labelDesignFile.Name = Path.GetFileNameWithoutExtension(clonedPrintOptions.PrintFileName);
                    //save to print-to-file name
                    using (labelDesignFile.Serialize())
                    {
                        labelDesignFile.Save(clonedPrintOptions.PrintFileName);
                    }
                    //restore the previous name and file path
                    labelDesignFile.Name = prevName;
                    labelDesignFile.FilePath = prevPath;
                }
                else
                {
                    // The validation message becomes the exception text, so callers can report it
                    // together with the rejected file name.
                    errorEvent = new PrintToFileErrorEventArgs(PrintControl.PrintToFileErrorEvent)
                    {
                        Exception = new Exception(result.ErrorContent.ToString()),
                        FileName = clonedPrintOptions.PrintFileName
                    };
                    return false;
                }
            }
            errorEvent = null;
            return okToPrint;
        }
        public static Boolean GetPrintToFilePrinterPRNFilename(ref PrintOptions clonedPrintOptions, CommonUserSettingsManager commonSettings, out PrintToFileErrorEventArgs errorEvent)
        {
            // Same flow as the design save, but nothing is written here. A valid path only
            // switches the options to PrintToFile.
            Boolean okToPrint = PromptForSaveFileLocation(ref clonedPrintOptions, Properties.Resources.WhereToPrintSettingControl_BrowseForFile_PrinterFilesFilter, Properties.Resources.FileExtension_PRN, commonSettings);
            if (okToPrint)
            {
                ValidationResult result = new AbsolutePathValidationRule().Validate(clonedPrintOptions.PrintFileName, CultureInfo.InstalledUICulture);
                if (result.IsValid)
                {
                    clonedPrintOptions.PrintToFile = true;

                    if (commonSettings != null)
                    {
                        commonSettings.HasUsedOfflinePrintToFile = true;
                        commonSettings.SaveToStorage();
                    }
                }
                else
                {
                    errorEvent = new PrintToFileErrorEventArgs(PrintControl.PrintToFileErrorEvent)
                    {
                        Exception = new Exception(result.ErrorContent.ToString()),
                        FileName = clonedPrintOptions.PrintFileName
                    };
                    return false;
                }
            }
            errorEvent = null;
            return okToPrint;
        }

        private static Boolean PromptForSaveFileLocation(ref PrintOptions currentPrintOptions, String filter, String extension, CommonUserSettingsManager commonUserSettings)
        {
            SaveFileDialogViewModel saveFileDialog = new SaveFileDialogViewModel(filter, extension);

            //Get the last used initial directory for Print to file
            String initialDirectoryFromUserSettings = commonUserSettings != null ? commonUserSettings.OfflinePrintToFileDirectory : String.Empty;

            //IHost may not exist when designers hosted in another editor use this feature
            IHost host = BWServiceLocator.Current.GetInstance<IHost>();
            IProductEnvironmentService productEnvironmentService = host?.GetProductEnvironmentService();

            //use documents folder path as intial directory if no initial directory use and service is available
            saveFileDialog.InitialDirectory = String.IsNullOrWhiteSpace(initialDirectoryFromUserSettings)
                                                && productEnvironmentService != null
                                                ? productEnvironmentService.DocumentsPath
                                                : initialDirectoryFromUserSettings;

            if (BWServiceLocator.Current.GetUserInteractionService().Show(saveFileDialog))
            {
                // For a chosen file such as C:\Out\tags.prn, PrintFileName is the full path, the
                // remembered folder is C:\Out and DocumentName is tags.
                currentPrintOptions.PrintFileName = saveFileDialog.FileName;
                if (commonUserSettings != null)
                {
                    commonUserSettings.OfflinePrintToFileDirectory = Path.GetDirectoryName(saveFileDialog.FileName);
                }
                string fileNameCheck = System.IO.Path.GetFileNameWithoutExtension(saveFileDialog.FileName);
                currentPrintOptions.DocumentName = fileNameCheck;
                return true;
            }
            return false;
        }
    }
}
