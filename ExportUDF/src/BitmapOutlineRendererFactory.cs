using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using PrintEngine.UDF;

namespace ExportUDF
{
    /// <summary>
    /// Provides functionality to get bitmap outline rendering objects
    /// </summary>
    public static class BitmapOutlineRendererFactory
    {
        // This is a dictionary of singleton rendering objects.  Each entry is
        // generated on demand and saved in this dictionary.
        private static Dictionary<Guid, IBitmapOutlineRenderer> _renderers = new Dictionary<Guid, IBitmapOutlineRenderer>();

        /// <summary>
        /// Gets the bitmap outline renderer for the requested object type.
        /// </summary>
        /// <param name="toolTypeId">The type/GUID of the tool to get the renderer for.</param>
        /// <returns>The renderer for the requested renderer, null default</returns>
        public static IBitmapOutlineRenderer GetRenderer(Guid toolTypeId)
        {
            // A cached entry is returned without reading the configuration again, so configuration
            // changes made after the first lookup are not seen for that tool type.
            IBitmapOutlineRenderer returnRenderer;
            if (_renderers.TryGetValue(toolTypeId, out returnRenderer))
            {
                return returnRenderer;
            }
            try
            {
                // A missing configuration entry or a missing "BitmapOutlineRenderer" info returns
                // null and is not cached, so the lookup is repeated on every call.
                ConfigEntry configEntry = ConfigUtility.GetConfigEntry(toolTypeId);

                if (configEntry == null)
                {
                    return null;
                }

                PrintEngine.UDF.EntryInfo rendererConfigEntry = configEntry.Infos.FirstOrDefault(lamItem => lamItem.EntryName == "BitmapOutlineRenderer");

                if (rendererConfigEntry == null)
                {
                    return null;
                }

                // create the renderer if we have some valid config information
                if (!string.IsNullOrEmpty(rendererConfigEntry.Assembly) && !string.IsNullOrEmpty(rendererConfigEntry.ClassName))
                {
                    // When the assembly or class name is empty, nothing is cached and the null
                    // from the failed cache lookup is returned.
                    returnRenderer = GetRendererObject(rendererConfigEntry.Assembly, rendererConfigEntry.ClassName);
                    // Add throws on a duplicate key; that exception is caught below and rethrown
                    // as NotSupportedException, like every other failure in this block.
                    _renderers.Add(toolTypeId, returnRenderer);
                }

                return returnRenderer;
            }
            catch (Exception communicationException)
            {
                throw new NotSupportedException("Error processing assembly", communicationException);
            }
        }

        /// <summary>
        /// Load and create desired renderer.
        /// </summary>
        /// <param name="assemblyName">The name of the assembly containing the class.</param>
        /// <param name="className">The name of the class that we want to create</param>
        /// <returns>The instantiated bitmap outline renderer object.</returns>
        private static IBitmapOutlineRenderer GetRendererObject(string assemblyName, string className)
        {
            // Any failure to load the assembly, find the type (GetType is called with throwOnError
            // true), construct it or cast it becomes a NotSupportedException naming the assembly.
            try
            {
                // Load assembly
                return (IBitmapOutlineRenderer)Activator.CreateInstance(Assembly.Load(assemblyName).GetType(className, true));
            }
            catch (Exception argumentNullException)
            {
                throw new NotSupportedException(string.Format(System.Globalization.CultureInfo.InvariantCulture, "Configuration file has invalid format. '{0}'.", assemblyName), argumentNullException);
            }
        }
    }
}
