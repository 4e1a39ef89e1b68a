/*
 * Holds two plain flags naming whether image and data binaries are included.
 */
namespace AppStoreServiceDtos
{
    public class ComponentValueProvider
    {
        public bool IncludeImageBinary { get; set; }

        public bool IncludeDataBinary { get; set; }
    }
}
