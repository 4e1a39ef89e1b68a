/*
 * Groups PackageInfo arrays under string keys; Packages starts empty, not null.
 */
using System.Collections.Generic;

namespace TELRALOR.Common.Objects.ServiceHelpers;

public class ThirdPartyInfo
{
    public Dictionary<string, PackageInfo[]> Packages { get; set; } = new Dictionary<string, PackageInfo[]>();
}
