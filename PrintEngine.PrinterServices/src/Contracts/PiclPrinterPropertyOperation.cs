// Written for the build: the operations PiclPrinterDataObject asks of a PICL printer
// (piclBidirectionalInfo.ExecutePiclPrinterPropertyOperation), named as its callers name them.
namespace PrintEngine.PrinterServices
{
    public enum PiclPrinterPropertyOperation
    {
        UnsubscribePrinterProperty,
        PiclGetRequest,
        PiclGetMultipleRequest,
        PiclSetRequest,
        DirectoryContents,
        CopyFileFromPrinter,
        UploadLocalFile,
        DownloadLocalFile,
        PiclPrinterDownLoadFile,
        DownloadFirmwareUpgradeFile,
        DeleteFile,
        GetFreeMemory,
        PiclPrinterGetMemory,
        CleanPrinthead,
        AutoAlignPrintheads,
        PausePrinting,
        ResumePrinting,
        CancelPrinting,
        Disconnect,
        PiclPrinterSendDisconnect,
        InitializeLastPowerUp,
        CreateCustomPartFromPrinter,
        SelectSubstrate,
        SelectCompatSubstrate,
        GetSubstrateEndCutDistancePiclProperty,
        SetSubstrateInitialFeedPiclProperty,
        SetChangePrinterLanguage,
        SetM811JPrinterLanguage,
        GetPrintJobComplete,
        GetPrintJobCompleteStatus,
        GetPiclLiteAnalyticsEnabled,
        GetPiclLiteLifetimeAnalytics,
        BootmodeEnable,
        GetBootmodeEnableStatus,
        PlfPackage,
        PlfBinPackage,
        PllJsonPackage,
        YlCsvPackage,

        // The names PiclPrinterUpgradeHelper and the wrappers give to the property get and set and the
        // directory listing that piclBidirectionalInfo carries out.
        GetPrinterProperty = PiclGetRequest,
        SetGetPrinterProperty = PiclSetRequest,
        GetDirectoryContents = DirectoryContents
    }
}
