/*
 * Keeps app-store products on disk as a per-culture XML file and in memory as a list, through one
 * shared instance. SetCache writes the list under a Products root tagged with a version Guid.
 * GetCache reads the file once and then serves the held list until ReloadCache or SetCache clears
 * the loaded flag. GetCacheVersion reads only that Guid, so callers can compare it with the
 * server's. All file access goes through GetCacheFilePath, which prefers the current culture's
 * file and falls back to the en-US one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using AppStoreServiceDtos;
using TORVOVO.Core;
using System.Text;
using System.Globalization;

namespace TORVOVO.Licensing.Presentation
{
    public class AppCacheManager
    {
        /// <summary>
        /// Created by the static initializer, so the service locator must be able to supply a
        /// ProductEnvironment no later than the first use of the class.
        /// </summary>
        private static AppCacheManager _instance = new AppCacheManager();

        /// <summary>
        /// Set only after a successful read in GetCache, so a missing file is looked for again on
        /// the next call.
        /// </summary>
        private bool _isCacheLoaded;
        private const string CacheFileNameTemplate = "Cache\\ProductCache_{0}.xml";
        private ProductEnvironment _productEnvironment;
        private List<ProductDto> _cachedProducts;

        public const string DefaultLanguage = "en-US";

        public static AppCacheManager Instance
        {
            get { return _instance; }
        }

        private AppCacheManager()
        {
            _productEnvironment = BWServiceLocator.Current.GetInstance<ProductEnvironment>();
            _cachedProducts = new List<ProductDto>();
        }

        public void SetCache(List<ProductDto> products, Guid appStoreProductVersion)
        {
            // Clearing the flag first makes the next GetCache read back the file written here
            // instead of returning the old list.
            _isCacheLoaded = false;
            UTF8Encoding encoding = new UTF8Encoding(false);

            XmlWriterSettings settings = new XmlWriterSettings { Encoding = encoding, Indent = true, OmitXmlDeclaration = true };
            XmlSerializer serializer = new XmlSerializer(typeof(List<ProductDto>));
            // Passing false skips the existence check, so the file is always written for the
            // current culture, never for the en-US fallback, and any existing file is replaced.
            using (XmlWriter xmlWriter = XmlWriter.Create(GetCacheFilePath(false), settings))
            {
                xmlWriter.WriteStartDocument();
                xmlWriter.WriteStartElement("Products");
                xmlWriter.WriteAttributeString("AppStoreProductVersion", appStoreProductVersion.ToString());
                serializer.Serialize(xmlWriter, products);
                xmlWriter.WriteEndElement();
                xmlWriter.WriteEndDocument();
            }
        }

        public List<ProductDto> GetCache()
        {
            if (_isCacheLoaded)
            {
                return _cachedProducts;
            }
            XmlSerializer serializer = new XmlSerializer(typeof(List<ProductDto>));

            string cacheFilePath = GetCacheFilePath(true);
            // An empty path means neither the current-culture file nor the en-US file exists; the
            // held list, empty at first, is returned.
            if (string.IsNullOrEmpty(cacheFilePath))
            {
                return _cachedProducts;
            }

            using (XmlReader xmlReader = XmlReader.Create(cacheFilePath))
            {
                // Moves onto the Products root (SetCache writes no XML declaration), reads its
                // version attribute, then steps past the start tag so the serializer meets the
                // nested list; parsing the Guid makes a malformed attribute throw.
                xmlReader.Read();
                xmlReader.MoveToAttribute("AppStoreProductVersion");
                var _ = new Guid(xmlReader.Value);
                xmlReader.Read();
                _cachedProducts = (List<ProductDto>)serializer.Deserialize(xmlReader) ?? new List<ProductDto>();
            }
            _isCacheLoaded = true;

            return _cachedProducts;
        }

        public List<ProductDto> ReloadCache()
        {
            _isCacheLoaded = false;
            return GetCache();
        }

        public Guid GetCacheVersion()
        {
            try
            {
                new XmlSerializer(typeof(List<ProductDto>));

                var cacheFilePath = GetCacheFilePath(true);

                // if the cache file doesn't exist locally, return a new guid, so it triggers a refresh
                if (string.IsNullOrEmpty(cacheFilePath))
                {
                    return Guid.NewGuid();
                }

                using (XmlReader xmlReader = XmlReader.Create(cacheFilePath))
                {
                    xmlReader.Read();
                    if (xmlReader.MoveToAttribute("AppStoreProductVersion"))
                    {
                        var appStoreProductVersion = new Guid(xmlReader.Value);
                        return appStoreProductVersion;
                    }
                    else
                    {
                        return Guid.NewGuid();
                    }
                }
            }
            catch (Exception e)
            {
                // Any read or parse error is logged at debug level and reported as Guid.Empty.
                ServiceLocatorExtension.GetLogger<AppCacheManager>(BWServiceLocator.Current).Debug(e);
                return Guid.Empty;
            }
        }

        private string GetCacheFilePath(bool checkFileExists = true)
        {
            // Creates the Cache folder even on read-only lookups, so SetCache can open its file
            // without checking first.
            if (!Directory.Exists(Path.Combine(_productEnvironment.AppDataPath, "Cache")))
            {
                Directory.CreateDirectory(Path.Combine(_productEnvironment.AppDataPath, "Cache"));
            }
            // Example: with culture de-DE this is AppDataPath\Cache\ProductCache_de-DE.xml; when
            // checking and that is missing, ProductCache_en-US.xml is tried, and if that is
            // missing too an empty string is returned.
            var productCacheFilePath = Path.Combine(_productEnvironment.AppDataPath, string.Format(CacheFileNameTemplate, CultureInfo.CurrentCulture.Name));
            if (checkFileExists && !File.Exists(productCacheFilePath))
            {
                //if the product cache file doesn't exist, try to load it for the defauult culture
                productCacheFilePath = Path.Combine(_productEnvironment.AppDataPath, string.Format(CacheFileNameTemplate, DefaultLanguage));
                if (!File.Exists(productCacheFilePath))
                {
                    return string.Empty;
                }
            }
            return productCacheFilePath;
        }
    }
}
