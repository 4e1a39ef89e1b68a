using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using PrintEngine.UDF;

namespace PrintEngine.LabelEditor
{
    /// <summary>
    /// Returns the tool of a tool type id: the class named by the Tool element of the id's entry in
    /// the editor configuration (Editor.xml). One instance per id is kept, so a tool keeps its
    /// settings (e.g. IsSticky) while the editor switches between tools.
    /// </summary>
    public static class ToolFactory
    {
        private static readonly Dictionary<Guid, ITool> s_tools = new Dictionary<Guid, ITool>();

        /// <summary>
        /// The pointer tool, the tool the editor starts with and returns to.
        /// </summary>
        public static ITool DefaultPointerTool
        {
            get { return GetTool(PointerTool.ToolGuid); }
        }

        /// <summary>
        /// Returns null when no config entry exists for the id or it names no tool class; any
        /// failure while loading is rethrown as NotSupportedException.
        /// </summary>
        public static ITool GetTool(Guid toolTypeId)
        {
            lock (s_tools)
            {
                ITool tool;
                if (s_tools.TryGetValue(toolTypeId, out tool))
                {
                    return tool;
                }

                ConfigEntry config;
                try
                {
                    config = ConfigUtility.GetConfigEntry(toolTypeId);
                }
                catch (Exception ex)
                {
                    throw new NotSupportedException("Error processing assembly", ex);
                }

                if (config == null || config.ToolInfo == null || String.IsNullOrEmpty(config.ToolInfo.ClassName))
                {
                    return null;
                }

                tool = CreateTool(config.ToolInfo);
                s_tools.Add(toolTypeId, tool);
                return tool;
            }
        }

        private static ITool CreateTool(EntryInfo info)
        {
            try
            {
                Assembly assembly = String.IsNullOrEmpty(info.Assembly) ? typeof(ToolFactory).Assembly : Assembly.Load(info.Assembly);
                return (ITool)Activator.CreateInstance(assembly.GetType(info.ClassName, true));
            }
            catch (Exception ex)
            {
                throw new NotSupportedException(String.Format(CultureInfo.InvariantCulture, "Configuration file has invalid format. '{0}'.", info.Assembly), ex);
            }
        }
    }
}
