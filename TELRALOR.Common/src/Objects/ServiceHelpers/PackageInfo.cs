/*
 * Plain data holder for a package's name, version and license URL.
 */
using System;

namespace TELRALOR.Common.Objects.ServiceHelpers;

public class PackageInfo
{
    public string PackageName { get; set; }
    public string Version { get; set; }
    public string LicenseUrl { get; set; }
};
