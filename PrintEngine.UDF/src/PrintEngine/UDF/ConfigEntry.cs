/*
 * Holds one Entry element of the editor configuration as ConfigUtility parsed it: its type id,
 * description and optional assembly, one EntryInfo slot per known child element name, and the list
 * of every child's EntryInfo.
 */
using System;
using System.Collections.Generic;

namespace PrintEngine.UDF
{
    public class ConfigEntry
    {
        private List<EntryInfo> m_infos = new List<EntryInfo>();
        public string Description { get; internal set; }

        public Guid TypeId { get; internal set; }

        public string Assembly { get; internal set; }

        public EntryInfo ToolInfo { get; internal set; }

        public EntryInfo EntityInfo { get; internal set; }

        public EntryInfo RendererInfo { get; internal set; }

        public EntryInfo ShapeInfo { get; internal set; }

        public EntryInfo ShapePreviewInfo { get; internal set; }

        public EntryInfo PrintRendererInfo { get; internal set; }

        /// <summary>
        /// Returns the live list, to which ConfigUtility adds every child, whatever its name.
        /// </summary>
        public List<EntryInfo> Infos
        {
            get { return m_infos; }
        }
    }
}
