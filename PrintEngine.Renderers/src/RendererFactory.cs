using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using PrintEngine.UDF;

namespace PrintEngine.Renderers
{
    /// <summary>
    /// Returns the renderer of an entity type: the class named by the Renderer element of the
    /// type's entry in the editor configuration (Editor.xml). One instance per type is cached.
    /// </summary>
    public static class RendererFactory
    {
        private static readonly Dictionary<Guid, IRenderer> Renderers = new Dictionary<Guid, IRenderer>();
        private static readonly object Locker = new object();

        /// <summary>
        /// The renderer for the type, or null when the configuration names none.
        /// </summary>
        public static IRenderer GetRenderer(Guid typeId)
        {
            lock (Locker)
            {
                IRenderer renderer;
                if (Renderers.TryGetValue(typeId, out renderer))
                    return renderer;

                var entry = ConfigUtility.GetConfigEntry(typeId);
                var info = entry?.RendererInfo;
                if (info == null || string.IsNullOrEmpty(info.ClassName))
                    return null;

                renderer = CreateRenderer(info.Assembly, info.ClassName);
                Renderers.Add(typeId, renderer);
                return renderer;
            }
        }

        /// <summary>
        /// Forgets the cached renderers (after the configuration was changed).
        /// </summary>
        public static void Reset()
        {
            lock (Locker)
                Renderers.Clear();
        }

        private static IRenderer CreateRenderer(string assemblyName, string className)
        {
            try
            {
                var assembly = string.IsNullOrEmpty(assemblyName) ? typeof(RendererFactory).Assembly : Assembly.Load(assemblyName);
                return (IRenderer)Activator.CreateInstance(assembly.GetType(className, true));
            }
            catch (Exception ex)
            {
                throw new NotSupportedException(string.Format(CultureInfo.InvariantCulture, "Configuration file has invalid renderer '{0}, {1}'.", className, assemblyName), ex);
            }
        }
    }

    public static class RendererFactoryExtensions
    {
        /// <summary>
        /// The renderer of the entity type with this id.
        /// </summary>
        public static IRenderer GetRenderer(this Guid typeId)
        {
            return RendererFactory.GetRenderer(typeId);
        }
    }
}
