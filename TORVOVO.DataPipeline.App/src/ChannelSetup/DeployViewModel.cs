namespace TORVOVO.DataPipeline.App.ChannelSetup;

using System;
using System.Collections.Generic;
using System.IO;

using Configuration;
using Mvvm;
using Mvvm.Prism5;
using Presentation;
using Services;
using Services.BdpPackage;
using Resources = Properties.Resources;

/// <summary>
/// The last setup step: the configuration is kept under its (possibly new) name and either saved on
/// this computer or packed into a .bdp file and sent to the channel's printer.
/// </summary>
public class DeployViewModel : ViewModel
{
    private string _pipelineName;
    private bool _sendToPrinter;
    private string _statusMessage;

    public DeployViewModel()
    {
        DeployCommand = new DelegateCommand<IModalDialogContent>(Deploy, CanDeploy);
        CancelCommand = new DelegateCommand<IModalDialogContent>(Cancel);
    }

    public DataPipelineConfig PipelineConfig { get; set; }

    /// <summary>
    /// The display names of the other saved configurations; the name entered here must differ from them.
    /// </summary>
    public HashSet<string> ExistingConfigNames { get; set; } = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

    public string PipelineName
    {
        get => _pipelineName;
        set
        {
            SetProperty(ref _pipelineName, value);
            DeployCommand.RaiseCanExecuteChanged();
        }
    }

    public bool SendToPrinter
    {
        get => _sendToPrinter;
        set => SetProperty(ref _sendToPrinter, value);
    }

    public string StatusMessage
    {
        get => _statusMessage;
        private set => SetProperty(ref _statusMessage, value);
    }

    public DelegateCommand<IModalDialogContent> DeployCommand { get; }

    public DelegateCommand<IModalDialogContent> CancelCommand { get; }

    private bool CanDeploy(IModalDialogContent content)
    {
        return !string.IsNullOrWhiteSpace(PipelineName) && !ExistingConfigNames.Contains(PipelineName.Trim());
    }

    private void Deploy(IModalDialogContent content)
    {
        if (!CanDeploy(content))
        {
            StatusMessage = string.Format(Resources.SavedConfig_DuplicateName_Message, PipelineName);
            return;
        }

        PipelineName = PipelineName.Trim();
        if (SendToPrinter)
        {
            var (status, message) = SendPackageToPrinter();
            if (status != PrinterOperationStatus.Success)
            {
                // The dialog stays open, so the user can retry or save locally instead.
                StatusMessage = message + " " + Resources.Deploy_SendToPrinter_Retry;
                return;
            }
        }

        CloseDialog(content, true);
    }

    /// <summary>
    /// Packs the saved channel configuration and its templates into the staging folder and sends the
    /// package to the printer of the watch setup.
    /// </summary>
    private (PrinterOperationStatus Status, string Message) SendPackageToPrinter()
    {
        try
        {
            var stagingDirectory = DataPipelinePathHelper.GetBdpStagingDirectory();
            Directory.CreateDirectory(stagingDirectory);
            var packagePath = Path.Combine(stagingDirectory, DataPipelinePathHelper.SanitizeDisplayName(PipelineName) + ".bdp");

            new BdpPackageService().CreatePackage(
                new BdpPackageSource
                {
                    ChannelConfigFilePath = PipelineConfig.MapFields.ChannelConfigFilePath,
                    TemplateFilePaths = PipelineConfig.MapFields.TemplateFilePaths,
                },
                packagePath);

            var result = new PrinterCommService().SendFileToPrinter(PipelineConfig.WatchSetup.PrinterName, packagePath);
            switch (result.Status)
            {
                case PrinterOperationStatus.Success:
                    return (result.Status, Resources.Deploy_SendToPrinter_Success);
                case PrinterOperationStatus.PrinterNotFound:
                    return (result.Status, Resources.Deploy_SendToPrinter_PrinterNotFound);
                case PrinterOperationStatus.ConnectionError:
                    return (result.Status, Resources.Deploy_SendToPrinter_ConnectionError);
                case PrinterOperationStatus.InsufficientStorage:
                    return result;
                default:
                    return (result.Status, Resources.Deploy_SendToPrinter_TransferFailed);
            }
        }
        catch (Exception exception)
        {
            return (PrinterOperationStatus.OperationFailed, Resources.Deploy_UnexpectedError + " " + exception.Message);
        }
    }

    private void Cancel(IModalDialogContent content)
    {
        CloseDialog(content, false);
    }

    private static void CloseDialog(IModalDialogContent content, bool result)
    {
        if (content?.Dialog == null)
        {
            return;
        }

        content.Dialog.DialogResult = result;
        content.Dialog.Close();
    }
}
