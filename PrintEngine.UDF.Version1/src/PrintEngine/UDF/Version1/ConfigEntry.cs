/*
 * Holds one parsed Entry element of the editor configuration: its description, type id, default
 * assembly and child rows. Every row is kept in Infos, and rows named after the five known kinds
 * are also stored in their own property.
 */
using System;
using System.Collections.Generic;

namespace PrintEngine.UDF.Version1
{
	public class ConfigEntry
	{
        public string Description { get; internal set; }
        public Guid TypeId { get; internal set; }
        public string Assembly { get; internal set; }
        public EntryInfo ToolInfo { get; internal set; }
        public EntryInfo EntityInfo { get; internal set; }
        public EntryInfo RendererInfo { get; internal set; }
        public EntryInfo ShapeInfo { get; internal set; }
        public EntryInfo ShapePreviewInfo { get; internal set; }

        readonly List<EntryInfo> m_infos = new List<EntryInfo>();
        public List<EntryInfo> Infos { get { return m_infos; } }
	}
}
