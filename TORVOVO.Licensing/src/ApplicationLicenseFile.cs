/*
 * Marks a license file as holding an application license by setting its container type.
 */
using com.softwarekey.Client.Utils.Xml;

namespace TORVOVO.Licensing
{
    public class ApplicationLicenseFile : EntryLicenseFile
    {
        public ApplicationLicenseFile()
        {
            ContainerType = LicenseContainerType.Application;
        }
    }
}
