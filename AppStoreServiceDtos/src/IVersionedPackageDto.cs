namespace AppStoreServiceDtos
{
    /// <summary>
    /// This is a version package dto that holds a version property.
    /// </summary>
    public interface IVersionedPackageDto : IPackageDto
    {
        /// <summary>
        /// Free text, as ProductDto's Version shows.
        /// </summary>
        string Version { get; set; }
    }
}
