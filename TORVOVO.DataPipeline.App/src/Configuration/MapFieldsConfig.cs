/*
 * Holds settings for a field-mapping step. Clone copies the template list, so edits to the copy's
 * list leave the original unchanged, and a null list becomes empty.
 */
using System.Collections.Generic;

namespace TORVOVO.DataPipeline.App.Configuration
{
    public class MapFieldsConfig : StepConfigBase
    {
        public string ChannelConfigFilePath { get; set; }

        public List<string> TemplateFilePaths { get; set; } = new List<string>();

        public override StepConfigBase Clone()
        {
            return new MapFieldsConfig
            {
                ChannelConfigFilePath = ChannelConfigFilePath,
                TemplateFilePaths = TemplateFilePaths != null
                    ? new List<string>(TemplateFilePaths)
                    : new List<string>()
            };
        }
    }
}
