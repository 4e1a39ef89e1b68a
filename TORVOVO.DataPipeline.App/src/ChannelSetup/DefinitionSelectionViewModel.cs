namespace TORVOVO.DataPipeline.App.ChannelSetup;

using Mvvm;
using Mvvm.Prism5;
using Presentation;
using SolriVia;

/// <summary>
/// The choice of how a channel gets its data: a local watch folder (the recommended option) or an
/// IP address that the EPLAN software sends to.
/// </summary>
public class DefinitionSelectionViewModel : ViewModel
{
    /// <summary>
    /// The watch folder is the default, so IsWatchFolderSelected starts out true.
    /// </summary>
    private DefinitionOption _selectedDefinitionOption = DefinitionOption.LocalWatchFolder;

    public DefinitionSelectionViewModel()
    {
        OkCommand = new DelegateCommand<IModalDialogContent>(content => CloseDialog(content, true));
        CancelCommand = new DelegateCommand<IModalDialogContent>(content => CloseDialog(content, false));
    }

    public DefinitionOption SelectedDefinitionOption
    {
        get => _selectedDefinitionOption;
        set
        {
            // The two derived flags are raised only on a real change, so radio buttons bound to
            // both stay in step.
            if (SetProperty(ref _selectedDefinitionOption, value))
            {
                OnPropertyChanged(nameof(IsWatchFolderSelected));
                OnPropertyChanged(nameof(IsIPAddressSelected));
            }
        }
    }

    public bool IsWatchFolderSelected
    {
        get => SelectedDefinitionOption == DefinitionOption.LocalWatchFolder;
        // Setting false is ignored. A radio button unchecks itself when its sibling is picked, and
        // that must not change the option.
        set { if (value) SelectedDefinitionOption = DefinitionOption.LocalWatchFolder; }
    }

    public bool IsIPAddressSelected
    {
        get => SelectedDefinitionOption == DefinitionOption.IPAddress;
        set { if (value) SelectedDefinitionOption = DefinitionOption.IPAddress; }
    }

    public DelegateCommand<IModalDialogContent> OkCommand { get; }

    public DelegateCommand<IModalDialogContent> CancelCommand { get; }

    private static void CloseDialog(IModalDialogContent content, bool result)
    {
        // With no content or no dialog attached, the command does nothing.
        if (content?.Dialog == null)
        {
            return;
        }

        content.Dialog.DialogResult = result;
        content.Dialog.Close();
    }
}
