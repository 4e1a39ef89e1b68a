using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using System.Windows;

namespace PrintEngine.UDF.Databinding
{
    /// <summary>
    /// A class responsible for producing instances of specific data adapters based on the external configuration file.
    /// </summary>
    public static class DataBindingFactory
    {
        #region constants

        private const string ConfigConstPackUriSyntax = "pack://";
        private const string ConfigAdapterEntry = "Adapter";
        private const string ConfigConstTypeId = "TypeId";
        private const string ConfigConstAssembly = "Assembly";
        private const string ConfigConstClassName = "ClassName";

        #endregion

        #region properties
        
        /// <summary>
        /// Gets or sets the path of the configuration file of supported data adapters.
        /// </summary>
        /// <remarks>Supported path syntax is WPF resource syntax.</remarks>
        public static string DataAdapterConfigPath { get; set; }

        #endregion

        #region public methods

        /// <summary>        
        /// Creates instance of the <see cref="IUdfDataAdapter"/> with the specified ID.
        /// </summary>
        /// <param name="typeId">Type ID of <see cref="IUdfDataAdapter"/> to create.</param>
        /// <returns>An instance of the <see cref="IUdfDataAdapter"/>.</returns>
        public static IUdfDataAdapter GetAdapter(Guid typeId)
        {
            // Stays null when no entry matches the ID or the created type does not implement
            // IUdfDataAdapter; callers get null rather than an exception in those cases.
            IUdfDataAdapter adapter = null;

            // The config is read from disk on every call, so there is no cached state to go stale
            // if the path changes between calls.
            if (DataAdapterConfigPath == null)
                throw new Exception("The property DataAdapterConfigPath must be set to the path of a config file containing information about supported data adapters.");

            XDocument adaptersConfig;
            // Pack URIs cannot be passed to XDocument.Load, so they are opened through the WPF
            // resource or remote stream APIs first.
            if (DataAdapterConfigPath.StartsWith(ConfigConstPackUriSyntax))
            {                
                // "application:" marks a resource compiled into an assembly; any other pack
                // authority is treated as a site-of-origin file.
                var stream = DataAdapterConfigPath.Contains("application:") ?
                                Application.GetResourceStream(new Uri(DataAdapterConfigPath)) :
                                Application.GetRemoteStream(new Uri(DataAdapterConfigPath));
                if (stream == null)
                    throw new FileNotFoundException("The specified adapter configuration file does not exist.", DataAdapterConfigPath);
                
                using (StreamReader sr = new StreamReader(stream.Stream))
                {
                    adaptersConfig = XDocument.Load(sr);
                }
            }
            else 
            {
                // Plain paths and ordinary URLs go straight to XDocument.Load, which throws if the
                // file is missing.
                adaptersConfig = XDocument.Load(DataAdapterConfigPath);
            }

            // Try to find an enty for a specific ID.
            XElement adapterConfigEntry = adaptersConfig.Descendants(ConfigAdapterEntry)
                                                        .FirstOrDefault(entry => entry.Attributes(ConfigConstTypeId)
                                                        .Any(attr => Guid.Parse(attr.Value) == typeId));

            if (adapterConfigEntry != null)
            {
                // Re-reading the first TypeId attribute guards against the match having come from
                // another attribute of the same name on the entry.
                Guid curId = Guid.Parse(adapterConfigEntry.Attributes(ConfigConstTypeId).First().Value);

                // Must check if IDs are the same because LINQ query returns nodes whose child elements match query condition. 
                // It means that parent node will be returned too.
                if (curId == typeId)
                {
                    try
                    {
                        // Any failure here (missing attribute, assembly not found, type not found,
                        // no public parameterless ctor) is reported as a format error with the
                        // cause attached.
                        Assembly asm = Assembly.Load(adapterConfigEntry.Attribute(ConfigConstAssembly).Value);
                        Type type = asm.GetType(adapterConfigEntry.Attribute(ConfigConstClassName).Value);
                        adapter = Activator.CreateInstance(type) as IUdfDataAdapter;
                    }
                    catch (Exception e)
                    {
                        // The inner exception keeps the real cause, such as a load or activation
                        // failure.
                        throw new NotSupportedException("Data adapter configuration file has invalid format.", e);
                    }
                }
            }

            return adapter;
        }

        #endregion
    }
}
