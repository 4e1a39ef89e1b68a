namespace AppStoreServiceDtos
{
    /// <summary>
    /// Interface of a packagedto of a apps store product
    /// </summary>
    public interface IPackageDto
    {
        int Id { get; set; }
        /// <summary>
        /// Implementers may map this onto their own identifier, as ProductDto does with ProductId.
        /// </summary>
        string PackageId { get; set; }
        long PackageDataSize { get; set; }
        string PackageDataUrl { get; set; }
    }
}
