namespace TORVOVO.Licensing.Presentation
{
    /// <summary>The screens of the licence transfer dialog (LicenseTransferDialog).</summary>
    public enum ViewType
    {
        /// <summary>The licensed computer: choose the transfer file to move the licence into.</summary>
        SelectLicense,

        /// <summary>The computer without a licence: create the transfer file, later load it back.</summary>
        StartTransfer,

        TransferLicense,
        TransferStarted,
        TransferCompleted,
        Completed,
        ReturnBackToLicense,
        Error
    }

    /// <summary>How far one step of the transfer wizard (moving the licence out, or in) has come.</summary>
    public enum TransferState
    {
        NotInitialized,
        Started,
        Completed,
        Failed
    }
}
