using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Collections.Generic;
using PrintEngine.UDF;

namespace ExportUDF
{
    /// <summary>
    /// Class is in charge of instantiate all other classes in the ExportUDF
    /// using reflection and cache them in a table
    /// Rendering classes are returned against their tooltype keys in configuration
    /// PDF renderer is returned against its entry name PDFRenderer in the configuration file
    /// </summary>
    public static class PDFRendererFactory
    {
        /// <summary>
        /// renderers object containes keys and corresponding renderers
        /// during first time instantiation they are created and loaded into this 
        /// objects. If exists reloaded from this class.
        /// </summary>
        private static Dictionary<Guid, IPDFRenderer> _renderers = new Dictionary<Guid, IPDFRenderer>(); //here savef tooltype key and reference to the renderer instance

        private static readonly object Locker = new object(); //use lock for thread safety
        
        /// <summary>
        /// receive the renderer from configuration according to it's tooltype
        /// read the configuration file read returns the renderer assembly and class
        /// creates the instance and caches it 
        /// </summary>
        /// <param name="toolTypeId"></param>
        /// <returns></returns>
        public static IPDFRenderer GetRenderer(Guid toolTypeId)
        {
            // One lock guards both the lookup and the insert, so concurrent first calls for the
            // same tool type cannot both add it and make Dictionary.Add throw on a duplicate key.
            lock (Locker)
            {
                IPDFRenderer renderer;

                // A cached renderer is shared by every later caller, so renderer classes must keep
                // no per-call state between Render calls.
                if (_renderers.TryGetValue(toolTypeId, out renderer)) 
                {
                    return renderer;
                }
                try
                {
                    //read the configuration file read returns the renderer assembly and class and create the instance

                    ConfigEntry item;
                    // A tool type with no configuration entry yields null and is not cached, so
                    // the configuration is read again on every later call for it.
                    if((item = ConfigUtility.GetConfigEntry(toolTypeId)) ==null)
                    {
                        return null;
                    }

                    EntryInfo rendererInfo;
                    // Only the entry named "PDFRenderer" selects the PDF drawing class; an entry
                    // without it also yields null and is not cached.
                    if ((rendererInfo = item.Infos.FirstOrDefault(lamItem => lamItem.EntryName == "PDFRenderer")) == null)
                    {
                        return null;
                    }
                    // The emptiness check reads the same rendererInfo the instance is built from;
                    // when the check fails, renderer is still null from TryGetValue and null is
                    // returned uncached.
                    if (!String.IsNullOrEmpty(rendererInfo.Assembly) && !String.IsNullOrEmpty(rendererInfo.ClassName))
                    {
                        renderer = GetRendererObject(rendererInfo.Assembly, rendererInfo.ClassName);
                        _renderers.Add(toolTypeId, renderer);
                    }
                    return renderer;
                }
                catch (Exception ex)
                {
                    // Any failure here, including a type that does not implement IPDFRenderer,
                    // reaches the caller as NotSupportedException with the original as inner
                    // exception.
                    throw new NotSupportedException("Error processing assembly", ex);
                }
            }
        }
        
        /// <summary>
        /// creates the instance of the the class by reflection 
        /// </summary>
        /// <param name="assemblyName"></param>
        /// <param name="className"></param>
        /// <returns></returns>
        private static IPDFRenderer GetRendererObject(string assemblyName, string className)
        {
            try
            {
                // GetType is called with throwOnError true, so an unknown class name throws
                // instead of passing null to Activator; the class needs a public parameterless
                // constructor.
                return (IPDFRenderer)Activator.CreateInstance(Assembly.Load(assemblyName).GetType(className, true));
            }
            catch (Exception ex)
            {
                throw new NotSupportedException(string.Format(CultureInfo.InvariantCulture, "Configuration file has invalid format. '{0}'.", assemblyName), ex);
            }
        }
    }
}
