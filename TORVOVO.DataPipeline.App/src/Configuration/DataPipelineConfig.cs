/*
 * Holds one pipeline configuration: an identifying Guid plus watch-setup and field-mapping
 * sections, both non-null by default.
 */
using System;

namespace TORVOVO.DataPipeline.App.Configuration
{
	public class DataPipelineConfig
	{
		public Guid ConfigGuid { get; set; }
		public WatchSetupConfig WatchSetup { get; set; } = new WatchSetupConfig();
		public MapFieldsConfig MapFields { get; set; } = new MapFieldsConfig();
	}
}
