namespace TORVOVO.MEF.Contracts
{
    /// <summary>
    /// A contract defining an extension's MetaData, mostly this is used to uniquely identify an instance of an extension
    /// </summary>
    public interface IMefExtensionMetadata
    {
        /// <summary>
        /// The extenionId prpoerty metadata ascribes an id to an extension
        /// </summary>
        string ExtensionId { get; }
    }
}
