using System.Collections.Generic;

namespace PackageInformationTool
{
    /// <summary>One author in Data\OpenSourcePartners.xml and the packages of theirs the product uses.</summary>
    public class OpenSourceAuthorList
    {
        public OpenSourceAuthorList(string authorName)
        {
            AuthorName = authorName;
            PackageList = new List<PackageInfo>();
        }

        public string AuthorName { get; }

        public List<PackageInfo> PackageList { get; }
    }

    /// <summary>One open-source package: name, version and project URL.</summary>
    public class PackageInfo
    {
        public PackageInfo(string packageName, string version, string url)
        {
            PackageName = packageName;
            Version = version;
            Url = url;
        }

        public string PackageName { get; }

        public string Version { get; }

        public string Url { get; }
    }
}
