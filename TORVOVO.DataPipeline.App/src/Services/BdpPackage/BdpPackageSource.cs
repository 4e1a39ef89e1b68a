/*
 * Input for BdpPackageService.CreatePackage: one channel configuration path plus template paths,
 * which default to an empty list.
 */
using System.Collections.Generic;

namespace TORVOVO.DataPipeline.App.Services.BdpPackage
{
    public class BdpPackageSource
    {
        public string ChannelConfigFilePath { get; set; }
        public IEnumerable<string> TemplateFilePaths { get; set; } = new List<string>();
    }
}
