/*
 * Finds the bitmap renderer for a label entity from configuration, trying the entity's shape type
 * id first and then its type id. For each id, the configuration entry is searched for an info
 * named "BitmapRenderer". That info's assembly and class are loaded by reflection and created with
 * their parameterless constructor. Each created instance is cached per id in a static dictionary
 * guarded by one lock, so later lookups for the same id share the object. Ids with no usable entry
 * are not cached, so they are looked up in configuration again on every call.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using PrintEngine.UDF;

namespace ExportUDF
{
    public static class BitmapRendererFactory
    {
        /// <summary>
        /// Shared by all callers and read or written only inside the lock in GetRenderer(Guid).
        /// </summary>
        private static readonly Dictionary<Guid, IBitmapRenderer> _renderers = new Dictionary<Guid, IBitmapRenderer>();
        private static readonly object _locker = new object();

        public static IBitmapRenderer GetRenderer(EntityBase entity)
        {
            var renderer = GetRenderer(entity.ShapeTypeId);
            if (renderer != null)
            {
                return renderer;
            }
            // When both the shape type lookup and this one find nothing, the caller receives null.
            return GetRenderer(entity.TypeId);
        }

        private static IBitmapRenderer GetRendererObject(string assemblyName, string className)
        {
            try
            {
                // Passing true to GetType makes a missing class throw. Any load, lookup, cast or
                // construction failure is rethrown as NotSupportedException naming the assembly.
                var type = Assembly.Load(assemblyName).GetType(className, true);
                return (IBitmapRenderer)Activator.CreateInstance(type);
            }
            catch (Exception e)
            {
                var message = String.Format(CultureInfo.InvariantCulture, "Configuration file has invalid format. '{0}'.", assemblyName);
                throw new NotSupportedException(message, e);
            }
        }

        private static IBitmapRenderer GetRenderer(Guid toolTypeId)
        {
            lock (_locker)
            {
                IBitmapRenderer renderer;
                if (_renderers.TryGetValue(toolTypeId, out renderer))
                {
                    return renderer;
                }
                try
                {
                    var configEntry = ConfigUtility.GetConfigEntry(toolTypeId);

                    if (configEntry == null) return null;

                    var entryInfo = configEntry.Infos.FirstOrDefault(lamItem => lamItem.EntryName == "BitmapRenderer");

                    if (entryInfo == null) return null;

                    // The guard reads, and the instance is built from, the
                    // "BitmapRenderer" info's Assembly and ClassName; when the guard fails, null
                    // is returned and nothing is cached.
                    if (!String.IsNullOrEmpty(entryInfo.Assembly) && !String.IsNullOrEmpty(entryInfo.ClassName))
                    {
                        renderer = GetRendererObject(entryInfo.Assembly, entryInfo.ClassName);
                        // Add runs only after the cache miss above and under the same lock, so the
                        // key cannot already be present.
                        _renderers.Add(toolTypeId, renderer);
                    }

                    return renderer;
                }
                catch (Exception e)
                {
                    // This also catches the NotSupportedException thrown by GetRendererObject, so
                    // callers get one nested inside another.
                    throw new NotSupportedException("Error processing assembly", e);
                }
            }
        }
    }
}
