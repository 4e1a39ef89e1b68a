/*
 * Resolves a preview builder for a tool type id by reading the "PreviewBuilder" entry of that id's
 * configuration, loading the named assembly and type by reflection and creating an instance.
 * Successful results are cached in a static dictionary keyed by the id, so each id is loaded once.
 * Lookups that end in null are not cached and repeat the configuration lookup on every call. Any
 * exception raised while looking up or loading reaches the caller as a NotSupportedException.
 */
namespace PrintEngine.LabelEditor
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using PrintEngine.LabelEditor;
    using PrintEngine.UDF;

    /// <summary>
    /// Defines the static class to create IBuildToPreview instances
    /// </summary>
    public static class PreviewBuilderFactory
    {
        /// <summary>
        /// Base IBuildToPreview instances
        /// </summary>
        private static readonly Dictionary<Guid, IPreviewBuilder> _builders = new Dictionary<Guid, IPreviewBuilder>();

        /// <summary>
        /// Get BuildToPreview object by Guid of tool builder
        /// </summary>
        /// <param name="toolTypeId">toolType Id</param>
        /// <returns>IBuildToPreview</returns>
        public static IPreviewBuilder GetPreviewBuilder(Guid toolTypeId)
        {
            IPreviewBuilder buildToPreview;

            // A cache hit returns without reading configuration again.
            if (_builders.TryGetValue(toolTypeId, out buildToPreview))
            {
                return buildToPreview;
            }

            try
            {
                var config = ConfigUtility.GetConfigEntry(toolTypeId);
                // A missing configuration, a missing "PreviewBuilder" entry or an empty assembly
                // or class name all give null, which PreviewGenerator treats as "no builder for
                // this id".
                if (config == null)
                {
                    return null;
                }

                var info = config.Infos.FirstOrDefault(lamItem => lamItem.EntryName == "PreviewBuilder");
                if (info == null)
                {
                    return null;
                }

                if (string.IsNullOrEmpty(info.Assembly) || string.IsNullOrEmpty(info.ClassName))
                {
                    return null;
                }

                buildToPreview = GetPreviewBuilderObject(info.Assembly, info.ClassName);
                // Only non-null builders reach this point, so only successful lookups are cached.
                _builders.Add(toolTypeId, buildToPreview);
                return buildToPreview;
            }
            catch (Exception e)
            {
                // Failures from GetPreviewBuilderObject are already NotSupportedException and are
                // wrapped a second time here, so the original cause sits two levels down the
                // InnerException chain.
                throw new NotSupportedException("Error processing assembly", e);
            }
        }

        /// <summary>
        /// Get IBuildToPreview object from assemble
        /// </summary>
        /// <param name="assemblyName"> Assembly Name</param>
        /// <param name="className"> Class Name</param>
        /// <returns>Instance of IBuildToPreview</returns>
        private static IPreviewBuilder GetPreviewBuilderObject(string assemblyName, string className)
        {
            try
            {
                // GetType with throwOnError true throws for an unknown class instead of returning
                // null. CreateInstance needs a public parameterless constructor, and the cast
                // throws if the type does not implement IPreviewBuilder. All of these become a
                // NotSupportedException naming the assembly.
                return (IPreviewBuilder)Activator.CreateInstance((Assembly.Load(assemblyName).GetType(className, true)));
            }
            catch (Exception e)
            {
                throw new NotSupportedException(string.Format("Configuration file has invalid format. '{0}'.", assemblyName), e);
            }
        }
    }
}
