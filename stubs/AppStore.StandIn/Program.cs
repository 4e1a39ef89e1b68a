// Stand-in for the App Store service that the shell's AppStoreManager asks (AppSettings'
// AppStoreServerUrl, e.g. http://127.0.0.1:8737/). It lists every zip pack of a folder as an
// unpaid, visible product (its pack.xml's first Application item gives id and version), offers no
// layout packs, bundles, components or firmware, and serves the packs' files for download.
// Usage: AppStore.StandIn.exe <packs folder> [port]
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using AppStoreServiceDtos;

namespace AppStore.StandIn
{
    internal static class Program
    {
        private static string _packsFolder;
        private static string _baseUrl;

        private static int Main(string[] args)
        {
            if (args.Length < 1 || !Directory.Exists(args[0]))
            {
                Console.Error.WriteLine("Usage: AppStore.StandIn.exe <packs folder> [port]");
                return 1;
            }

            _packsFolder = Path.GetFullPath(args[0]);
            _baseUrl = "http://127.0.0.1:" + (args.Length > 1 ? args[1] : "8737") + "/";
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add(_baseUrl);
                listener.Start();
                Console.WriteLine("App Store stand-in at " + _baseUrl + " serving " + _packsFolder);
                while (true)
                {
                    var context = listener.GetContext();
                    try
                    {
                        Answer(context);
                    }
                    catch (Exception ex)
                    {
                        Console.Error.WriteLine(ex.Message);
                        context.Response.StatusCode = 500;
                    }
                    context.Response.Close();
                }
            }
        }

        private static void Answer(HttpListenerContext context)
        {
            string path = context.Request.Url.AbsolutePath.Trim('/').ToLowerInvariant();
            bool hidden = string.Equals(context.Request.QueryString["IsHidden"], "true", StringComparison.OrdinalIgnoreCase);

            if (path == "products")
            {
                Write(context, hidden ? new List<ProductDto>() : ListProducts());
            }
            else if (path == "products/productsversion")
            {
                Write(context, CatalogVersion());
            }
            else if (path == "version/getversion")
            {
                Write(context, "1.0");
            }
            else if (path == "layoutpacks")
            {
                Write(context, new List<LayoutPackDto>());
            }
            else if (path == "bundles")
            {
                Write(context, new List<BundleDto>());
            }
            else if (path == "components")
            {
                Write(context, new List<ComponentDto>());
            }
            else if (path == "printerinfo/latestfirmware" || path == "printerinfo")
            {
                // The shell's latest-firmware list and the apps' upgrade list (printerinfo?useDev=true or ?id=<type>).
                Write(context, new List<PrinterUpgradeInfoDto>());
            }
            else if (path.EndsWith("/images"))
            {
                Write(context, new List<ImageDto>());
            }
            else if (path.StartsWith("packages/"))
            {
                var file = Path.Combine(_packsFolder, Path.GetFileName(context.Request.Url.AbsolutePath));
                if (!File.Exists(file))
                {
                    context.Response.StatusCode = 404;
                    return;
                }
                var bytes = File.ReadAllBytes(file);
                context.Response.ContentType = "application/zip";
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            }
            else
            {
                context.Response.StatusCode = 404;
            }
        }

        private static List<ProductDto> ListProducts()
        {
            var products = new List<ProductDto>();
            int id = 1;
            foreach (var file in Directory.GetFiles(_packsFolder, "*.zip").OrderBy(f => f))
            {
                var item = ReadFirstApplicationItem(file);
                if (item == null)
                {
                    continue;
                }
                string name = (string)item.Attribute("Name");
                products.Add(new ProductDto
                {
                    Id = id++,
                    ProductId = name,
                    Name = name,
                    TitleString = name,
                    Version = (string)item.Attribute("Version"),
                    IsHidden = false,
                    PackageDataSize = new FileInfo(file).Length,
                    PackageDataUrl = _baseUrl + "packages/" + Path.GetFileName(file)
                });
            }
            return products;
        }

        private static XElement ReadFirstApplicationItem(string zipFile)
        {
            using (var archive = ZipFile.OpenRead(zipFile))
            {
                var entry = archive.Entries.FirstOrDefault(e => string.Equals(e.FullName, "pack.xml", StringComparison.OrdinalIgnoreCase));
                if (entry == null)
                {
                    return null;
                }
                using (var stream = entry.Open())
                {
                    return XDocument.Load(stream).Root.Elements("Item")
                        .FirstOrDefault(e => (string)e.Attribute("Type") == "Application");
                }
            }
        }

        /// <summary>Changes whenever a pack of the folder is added, removed or rewritten.</summary>
        private static Guid CatalogVersion()
        {
            var listing = string.Join("|", Directory.GetFiles(_packsFolder, "*.zip").OrderBy(f => f)
                .Select(f => Path.GetFileName(f) + ":" + File.GetLastWriteTimeUtc(f).Ticks));
            using (var md5 = MD5.Create())
            {
                return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(listing)));
            }
        }

        private static void Write<T>(HttpListenerContext context, T value)
        {
            context.Response.ContentType = "application/xml";
            new DataContractSerializer(typeof(T)).WriteObject(context.Response.OutputStream, value);
        }
    }
}
