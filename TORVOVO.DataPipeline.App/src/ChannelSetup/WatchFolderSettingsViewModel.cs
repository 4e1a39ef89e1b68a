/*
 * Edits a channel's watch folder settings inside a modal dialog. The write-only Config property
 * copies the extension filter, folder paths and reprint flag from a ChannelConfigExDto into
 * bindable properties. The path setters pass input through MappedDriveHelper.MapToUNC, validate it
 * and re-query whether Save is allowed. The watch and success paths are validated against each
 * other, so changing either one can change the errors of the other. Save and Discard only set the
 * dialog's result and close it; neither copies values anywhere.
 */
namespace TORVOVO.DataPipeline.App.ChannelSetup;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

using Channels;
using Mvvm;
using Mvvm.Prism5;
using Presentation;

using Common.Components;
using Microsoft.WindowsAPICodePack.Dialogs;
using Resources = Properties.Resources;

public class WatchFolderSettingsViewModel : ViewModel, INotifyPropertyChanged
{
    private string _fileExtension;
    private string _fileExtensionComboBoxValue;
    private string _watchFolderPath;
    private string _successFolderPath;

    /// <summary>
    /// Lists the offered extension choices. The first entry, "txt", is the fallback when no filter
    /// is known, and the last entry is the localized Other label that lets a custom extension be
    /// typed.
    /// </summary>
    private List<string> _watchFolderFileTypes = new List<string> { "txt", "csv", "tab", "xls", "xlsx", Resources.WatchFolderSettingsFilterOther };
    public List<string> WatchFolderFileTypes
    {
        get { return _watchFolderFileTypes; }
    }
    private bool _useSuccessFolder;
    private bool _shouldGenerateReprints;
    private bool _otherExtensionSelected;

    public WatchFolderSettingsViewModel()
    {
        // CanSaveChanges gates Save, so each setter that can alter errors or UseSuccessFolder
        // calls RaiseCanExecuteChanged to make the button re-query it.
        this.SaveChangesCommand = new DelegateCommand<IModalDialogContent>(SaveChanges, this.CanSaveChanges);
        this.DiscardChangesCommand = new DelegateCommand<IModalDialogContent>(DiscardChanges);

        this.BrowseForWatchFolderCommand = new DelegateCommand(this.BrowseForWatchFolder);
        this.BrowseForSuccessFolderCommand = new DelegateCommand(this.BrowseForSuccessFolder);

        ValidateProperties();
    }

    /// <summary>
    /// Write-only: loads a configuration into the editor, and a null dto throws
    /// ArgumentNullException.
    /// </summary>
    public ChannelConfigExDto Config
    {
        set
        {
            // A null ChannelConfig leaves reprints off and takes the default branch below.
            if (value == null)
            {
                throw new ArgumentNullException(nameof(Config));
            }

            this.ShouldGenerateReprints = value.ChannelConfig?.ShouldGenerateReprints ?? false;

            SolriVia.ChannelConfig config = value.ChannelConfig;

            if (config == null)
            {
                // Only FileExtension is set here, to "txt"; the paths, the combo value and
                // UseSuccessFolder keep their previous values.
                FileExtension = WatchFolderFileTypes.FirstOrDefault();
                return;
            }

            // Strips every "*.", so a stored filter of "*.csv" becomes "csv"; a blank filter falls
            // back to "txt".
            FileExtension = !string.IsNullOrWhiteSpace(config.WatchFileFilter) ? config.WatchFileFilter.Replace("*.", string.Empty) : WatchFolderFileTypes.FirstOrDefault();

            bool isNull = string.IsNullOrWhiteSpace(FileExtension);

            // True for a non-blank extension that is not in the list, or for a stored value equal
            // to the Other label itself.
            OtherExtensionSelected = (!WatchFolderFileTypes.Contains(FileExtension) && !isNull)
                || string.Equals(FileExtension, Resources.WatchFolderSettingsFilterOther);

            // A custom extension such as "dat" shows the Other label in the combo while
            // FileExtension keeps "dat". A listed extension such as "csv" is shown as itself, and
            // the combo setter writes it back to FileExtension unchanged.
            FileExtensionComboBoxValue = OtherExtensionSelected ? Resources.WatchFolderSettingsFilterOther : FileExtension;

            // Assigned through the setters, so both paths are UNC-mapped and validated, and Save
            // is re-queried.
            this.WatchFolderPath = config.WatchFolderPath;
            this.SuccessFolderPath = config.SuccessFolderPath;
            // An empty success path, after UNC mapping, turns the success folder off; any
            // non-empty path turns it on.
            this.UseSuccessFolder = !string.IsNullOrEmpty(this.SuccessFolderPath);
        }
    }

    /// <summary>
    /// Raises a change notification only when the value actually differs.
    /// </summary>
    public bool OtherExtensionSelected
    {
        get => _otherExtensionSelected;

        set
        {
            if (value != _otherExtensionSelected)
            {
                _otherExtensionSelected = value;
                OnPropertyChanged(nameof(OtherExtensionSelected));
            }
        }
    }

    public DelegateCommand<IModalDialogContent> SaveChangesCommand
    {
        get; private set;
    }

    public DelegateCommand<IModalDialogContent> DiscardChangesCommand
    {
        get; private set;
    }

    public DelegateCommand BrowseForWatchFolderCommand
    {
        get;
        private set;
    }

    public DelegateCommand BrowseForSuccessFolderCommand
    {
        get;
        private set;
    }

    /// <summary>
    /// Stores what MappedDriveHelper.MapToUNC returns rather than the raw input; the follow-up work
    /// runs only when SetProperty reports a change.
    /// </summary>
    [CustomValidation(typeof(WatchFolderSettingsViewModel), nameof(ValidateWatchFolder))]
    public string WatchFolderPath
    {
        get
        {
            return this._watchFolderPath;
        }

        set
        {
            value = MappedDriveHelper.MapToUNC(value);
            if (SetProperty(ref _watchFolderPath, value))
            {
                // A watch folder equal to the success folder flags the success folder, not this
                // one. The success folder is checked afresh, as its own setter does, so that error
                // clears once the two differ.
                SetErrors(() => SuccessFolderPath, new List<string>());
                // Passes the stored success path; ValidateSuccessFolder compares it with the new
                // WatchFolderPath through the properties.
                ValidationResult validationResult = this.ValidateSuccessFolder(this._successFolderPath);
                if (validationResult != ValidationResult.Success)
                {
                    SetErrors(() => SuccessFolderPath, new List<string> { validationResult.ErrorMessage });
                }
                SaveChangesCommand.RaiseCanExecuteChanged();
            }
        }
    }

    /// <summary>
    /// CanSaveChanges counts success-folder errors only while this is true, so turning it off can
    /// enable Save even when the success path is invalid.
    /// </summary>
    public bool UseSuccessFolder
    {
        get
        {
            return this._useSuccessFolder;
        }

        set
        {
            SetProperty(ref _useSuccessFolder, value);

            SaveChangesCommand.RaiseCanExecuteChanged();
        }
    }

    public bool ShouldGenerateReprints
    {
        get
        {
            return this._shouldGenerateReprints;
        }

        set
        {
            SetProperty(ref _shouldGenerateReprints, value);

            SaveChangesCommand.RaiseCanExecuteChanged();
        }
    }
    /// <summary>
    /// Unlike WatchFolderPath, validation and the Save re-query run on every set, even when the
    /// mapped value is unchanged.
    /// </summary>
    public string SuccessFolderPath
    {
        get
        {
            return this._successFolderPath;
        }

        set
        {
            value = MappedDriveHelper.MapToUNC(value);
            SetProperty(ref _successFolderPath, value);

            // An empty or whitespace path passes because the success folder is optional; errors
            // are added here only when validation fails.
            ValidationResult validationResult = this.ValidateSuccessFolder(this._successFolderPath);
            if (validationResult != ValidationResult.Success)
            {
                SetErrors(() => SuccessFolderPath, new List<string> { validationResult.ErrorMessage });
            }
            SaveChangesCommand.RaiseCanExecuteChanged();
        }
    }

    [CustomValidation(typeof(WatchFolderSettingsViewModel), nameof(ValidateFileExtension))]
    public string FileExtension
    {
        get
        {
            return this._fileExtension;
        }

        set
        {
            if (SetProperty(ref _fileExtension, value))
            {
                SaveChangesCommand.RaiseCanExecuteChanged();
            }
        }
    }

    /// <summary>
    /// Picking Other marks a custom extension and keeps the current FileExtension, or seeds "txt"
    /// when it is blank. Picking a listed entry such as "xls" copies it straight into
    /// FileExtension. This branch runs even when SetProperty reports no change.
    /// </summary>
    public string FileExtensionComboBoxValue
    {
        get => _fileExtensionComboBoxValue;

        set
        {
            if (SetProperty(ref _fileExtensionComboBoxValue, value))
            {
                SaveChangesCommand.RaiseCanExecuteChanged();
            }

            if (string.Equals(value, Resources.WatchFolderSettingsFilterOther))
            {
                OtherExtensionSelected = true;
                if (string.IsNullOrWhiteSpace(FileExtension))
                {
                    FileExtension = WatchFolderFileTypes.FirstOrDefault();
                }
            }
            else
            {
                OtherExtensionSelected = false;
                FileExtension = value;
            }
        }
    }

    /// <summary>
    /// A cancelled picker leaves WatchFolderPath as it was; a chosen folder goes through the
    /// setter, so it is UNC-mapped and validated.
    /// </summary>
    private void BrowseForWatchFolder()
    {
        using (var folderBrowser = CreateFolderBrowser(WatchFolderPath))
        {
            if (folderBrowser.ShowDialog() != CommonFileDialogResult.Ok)
            {
                return;
            }

            WatchFolderPath = folderBrowser.FileName;
        }
    }

    private void BrowseForSuccessFolder()
    {
        using (var folderBrowser = CreateFolderBrowser(SuccessFolderPath))
        {
            if (folderBrowser.ShowDialog() != CommonFileDialogResult.Ok)
            {
                return;
            }

            SuccessFolderPath = folderBrowser.FileName;
            // Choosing a success folder also turns the success folder on, so its errors start
            // counting toward Save.
            this.UseSuccessFolder = true;
        }
    }

    /// <summary>
    /// Builds a single-folder picker that requires the chosen path to exist. It opens at startPath
    /// only when that folder exists, so a null, empty or missing path leaves the starting folder to
    /// the dialog.
    /// </summary>
    private static CommonOpenFileDialog CreateFolderBrowser(string startPath)
    {
        CommonOpenFileDialog folderBrowser = new CommonOpenFileDialog
        {
            EnsureReadOnly = true,
            EnsurePathExists = true,
            IsFolderPicker = true,
            AllowNonFileSystemItems = false,
            Multiselect = false,
        };

        if (Directory.Exists(startPath))
        {
            folderBrowser.InitialDirectory = startPath;
        }

        return folderBrowser;
    }

    /// <summary>
    /// Does nothing when there is no content or no dialog; otherwise it marks the dialog cancelled
    /// before closing it.
    /// </summary>
    private static void DiscardChanges(IModalDialogContent dlgContent)
    {
        if (dlgContent == null || dlgContent.Dialog == null)
        {
            return;
        }

        IModalDialog dialog = dlgContent.Dialog;
        dialog.DialogResult = false;
        dialog.Close();
    }

    /// <summary>
    /// Save is allowed when the watch path and the extension have no errors, and also the success
    /// path when UseSuccessFolder is on; Union drops duplicate messages, but only whether any error
    /// remains matters.
    /// </summary>
    private bool CanSaveChanges(IModalDialogContent dlgContent)
    {
        IEnumerable<string> errors = GetErrors(() => WatchFolderPath)
            .Union(GetErrors(() => FileExtension));

        if (UseSuccessFolder)
        {
            errors = errors.Union(GetErrors(() => SuccessFolderPath));
        }

        return !errors.Any();
    }

    /// <summary>
    /// Uses the same null guard as DiscardChanges but sets DialogResult to true; no settings are
    /// copied here.
    /// </summary>
    private static void SaveChanges(IModalDialogContent dlgContent)
    {
        if (dlgContent == null || dlgContent.Dialog == null)
        {
            return;
        }

        IModalDialog dialog = dlgContent.Dialog;
        dialog.DialogResult = true;
        dialog.Close();
    }

    /// <summary>
    /// Called through the CustomValidation attribute on WatchFolderPath. A blank path fails first,
    /// then a path with no existing directory.
    /// </summary>
    public static ValidationResult ValidateWatchFolder(string path)
    {
        if (string.IsNullOrWhiteSpace(path))
        {
            return new ValidationResult(Resources.InputSettings_WatchFolder_EmptyPath);
        }

        if (!Directory.Exists(path))
        {
            return new ValidationResult(Resources.InputSettings_SuccessFolder_FolderDoesntExist);
        }

        return ValidationResult.Success;
    }

    /// <summary>
    /// The success folder is optional, so a blank path passes. The same-path check runs before the
    /// existence check, so a success path equal to the watch path reports that error even when the
    /// folder is missing.
    /// </summary>
    public ValidationResult ValidateSuccessFolder(string path)
    {
        if (string.IsNullOrWhiteSpace(path))
        {
            return ValidationResult.Success;
        }

        // Compares the WatchFolderPath and SuccessFolderPath properties, not the path argument.
        ValidationResult validationResult = this.ValidateWatchAndSuccessFolderPaths();
        if (validationResult != ValidationResult.Success)
        {
            return validationResult;
        }

        if (!Directory.Exists(path))
        {
            return new ValidationResult(Resources.InputSettings_SuccessFolder_FolderDoesntExist);
        }

        return ValidationResult.Success;
    }

    /// <summary>
    /// Fails only when both paths are non-blank and normalize to the same text; for example,
    /// "C:\Data\" and "c:\data" both become "C:\DATA".
    /// </summary>
    public ValidationResult ValidateWatchAndSuccessFolderPaths()
    {
        if (!string.IsNullOrWhiteSpace(WatchFolderPath) &&
            !string.IsNullOrWhiteSpace(SuccessFolderPath) &&
            string.Equals(NormalizePath(SuccessFolderPath), NormalizePath(WatchFolderPath), StringComparison.CurrentCultureIgnoreCase))
        {
            return new ValidationResult(Resources.InputSettings_SuccessFolder_SameAsWatchPath);
        }
        return ValidationResult.Success;
    }

    /// <summary>
    /// Returns the full path with trailing separators trimmed and upper-cased; for example,
    /// "\\server\share\" becomes "\\SERVER\SHARE".
    /// </summary>
    private static string NormalizePath(string path)
    {
        // A relative or partial path, as typed so far, resolves against the working folder.
        return Path.GetFullPath(path)
            .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)
            .ToUpperInvariant();
    }

    /// <summary>
    /// Accepts one to four ASCII letters or digits: "csv" and "xlsx" pass, "jpeg2" is too long and
    /// "tar.gz" fails on the dot. A blank value fails with its own message.
    /// </summary>
    public static ValidationResult ValidateFileExtension(string extension)
    {
        if (string.IsNullOrWhiteSpace(extension))
        {
            return new ValidationResult(Resources.InputSettings_FileExtension_EmptyExtension);
        }

        Regex r = new Regex("^[a-zA-Z0-9]+$");

        if (r.IsMatch(extension) && extension.Length <= 4)
        {
            return ValidationResult.Success;
        }

        return new ValidationResult(Resources.InputSettings_FileExtension_InvalidExtension);
    }
}
