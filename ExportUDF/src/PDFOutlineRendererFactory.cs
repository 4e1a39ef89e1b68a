/*
 * Finds outline renderers for PDF export from configuration, keyed by tool type id. The id's
 * configuration entry is searched for an info named "PDFOutlineRenderer", whose assembly and class
 * are loaded by reflection and instantiated. Each instance is cached per id in a static dictionary
 * under a lock, so an id with a usable entry is built once and shared. PDFExporter calls this with
 * the shape type id first and then the type id.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using PrintEngine.UDF;

namespace ExportUDF
{
    public static class PDFOutlineRendererFactory
    {
        private static readonly object Locker = new object();
        /// <summary>
        /// Read and written only inside the lock in GetRenderer.
        /// </summary>
        private static Dictionary<Guid, IPDFOutlineRenderer> _renderers = new Dictionary<Guid, IPDFOutlineRenderer>();

        private static IPDFOutlineRenderer GetRendererObject(string assemblyName, string className)
        {
            try
            {
                // Passing true to GetType makes a missing class throw. Every failure here is
                // rethrown as NotSupportedException naming the assembly.
                var type = Assembly.Load(assemblyName).GetType(className, true);
                return (IPDFOutlineRenderer)Activator.CreateInstance(type);
            }
            catch (Exception e)
            {
                var message = String.Format(CultureInfo.InvariantCulture, "Configuration file has invalid format. '{0}'.", assemblyName);
                throw new NotSupportedException(message, e);
            }
        }

        /// <summary>
        /// Returns null when there is no entry, no outline info, or an info without an assembly or
        /// class name. Such ids are not cached, so each call repeats the configuration lookup.
        /// </summary>
        public static IPDFOutlineRenderer GetRenderer(Guid toolTypeId)
        {
            lock (Locker)
            {
                IPDFOutlineRenderer renderer;
                if (_renderers.TryGetValue(toolTypeId, out renderer))
                {
                    return renderer;
                }
                try
                {
                    var configEntry = ConfigUtility.GetConfigEntry(toolTypeId);

                    if (configEntry == null) return null;

                    var entryInfo = configEntry.Infos.FirstOrDefault(lamItem => lamItem.EntryName == "PDFOutlineRenderer");

                    if (entryInfo == null) return null;
                    
                    // The guard checks the outline info the instance comes from; when it fails,
                    // null is returned and nothing is cached.
                    if (!String.IsNullOrEmpty(entryInfo.Assembly) && !String.IsNullOrEmpty(entryInfo.ClassName))
                    {
                        renderer = GetRendererObject(entryInfo.Assembly, entryInfo.ClassName);
                        _renderers.Add(toolTypeId, renderer);
                    }

                    return renderer;
                }
                catch (Exception e)
                {
                    // This also wraps the NotSupportedException from GetRendererObject and any
                    // configuration lookup error, so callers get one exception type.
                    throw new NotSupportedException("Error processing assembly", e);
                }
            }
        }
    }
}
