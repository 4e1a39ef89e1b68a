namespace PrintEngine.Common
{
    /// <summary>Type of search used when filling a page with labels.</summary>
    public enum SupplySaverPageFillSearchType
    {
        /// <summary>Assign sequencial values of a template to a page.</summary>
        UseInOrder,
        /// <summary>Search for the best instance of the reference template that could fit in a page</summary>
        UseLargestOne,
        /// <summary>Other name the batch print job (TORVOVO.BatchPrint.App) uses: the rest of a partly filled page takes the best fitting label</summary>
        Partial = UseLargestOne,
    }
}
