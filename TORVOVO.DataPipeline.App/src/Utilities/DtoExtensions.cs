/*
 * Extension helpers that read paths, column sources and delimited-text settings from channel
 * configuration DTOs. The delimiter and header helpers only look at watch-folder file inlets and
 * fall back to defaults for any other inlet or for missing adapter settings.
 */
using System.IO;
using SolriVia;
using SolriVia.Config;
using TORVOVO.DataPipeline.App.DataMapping;

namespace TORVOVO.DataPipeline.App.Utilities
{
    public static class DtoExtensions
    {
        public static string GetDefaultTemplateFilePath(this ChannelConfigDto config)
        {
            // Path.Combine throws ArgumentNullException if either part is null, and returns the
            // file part alone if that part is rooted.
            return Path.Combine(config.DefaultTemplatePath, config.DefaultTemplateFile);
        }

        public static string GetDefaultSampleFilePath(this ChannelConfigDto config)
        {
            return Path.Combine(config.DefaultInputSamplePath, config.DefaultInputSampleFile);
        }

        public static ColumnSource GetColumnSource(this BindingDto binding)
        {
            return new ColumnSource()
            {
                Name = binding.Source,
                Index = binding.Index
            };
        }

        public static char GetTextDelimiter(this ChannelConfigDto config)
        {
            const char DefaultTextDelimiter = ',';
            var inletConfig = config.InletConfig as WatchFolderFileInletConfigDto;

            // Also covers inlets of another type, where the as-cast gives null.
            if (inletConfig?.AdapterSettings == null)
            {
                return DefaultTextDelimiter;
            }

            return inletConfig.AdapterSettings.Delimiter;
        }

        public static bool DoesDataHaveHeaders(this ChannelConfigDto config)
        {
            var inletConfig = config.InletConfig as WatchFolderFileInletConfigDto;
            // False for any other inlet type or when adapter settings are missing.
            return inletConfig != null && inletConfig.AdapterSettings != null && inletConfig.AdapterSettings.HasHeaderRow;
        }
    }
}
