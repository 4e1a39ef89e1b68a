// Stand-in for the App Store service that the shell's AppStoreManager asks (AppSettings'
// AppStoreServerUrl, e.g. http://127.0.0.1:8737/). It lists every zip pack of a folder, unpaid and
// visible, under the kind its pack.xml gives: a pack with a Bundle item is a bundle, else one with an
// Application item a product, else one with a Layout item a layout pack, else one with a Component
// item a component; that item's Name and Version give id and version. It offers no firmware, and
// serves the packs' files for download.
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
                Write(context, ListPacks("Layout").Select((p, i) => new LayoutPackDto
                {
                    Id = i + 1, PackageId = p.Name, DisplayName = p.Name, Version = p.Version, PackageDataSize = p.Size, PackageDataUrl = p.Url
                }).ToList());
            }
            else if (path == "bundles")
            {
                Write(context, ListPacks("Bundle").Select((p, i) => new BundleDto
                {
                    Id = i + 1, PackageId = p.Name, TitleString = p.Name, Version = p.Version, ApplicationIds = p.ApplicationIds,
                    PackageDataSize = p.Size, PackageDataUrl = p.Url
                }).ToList());
            }
            else if (path == "components")
            {
                Write(context, ListPacks("Component").Select((p, i) => new ComponentDto
                {
                    Id = i + 1, ComponentId = p.Name, Name = p.Name, Version = p.Version, PackageDataSize = p.Size, PackageDataUrl = p.Url
                }).ToList());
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
            return ListPacks("Application").Select((p, i) => new ProductDto
            {
                Id = i + 1,
                ProductId = p.Name,
                Name = p.Name,
                TitleString = p.Name,
                Version = p.Version,
                IsHidden = false,
                PackageDataSize = p.Size,
                PackageDataUrl = p.Url
            }).ToList();
        }

        private sealed class Pack
        {
            public string Name;
            public string Version;
            public string[] ApplicationIds;
            public long Size;
            public string Url;
        }

        /// <summary>The packs of the folder of the given kind (see the top of this file), in file name order.</summary>
        private static IEnumerable<Pack> ListPacks(string kind)
        {
            foreach (var file in Directory.GetFiles(_packsFolder, "*.zip").OrderBy(f => f))
            {
                var items = ReadItems(file);
                var item = new[] { "Bundle", "Application", "Layout", "Component" }
                    .Select(type => items.FirstOrDefault(e => (string)e.Attribute("Type") == type)).FirstOrDefault(e => e != null);
                if (item == null || (string)item.Attribute("Type") != kind)
                {
                    continue;
                }
                yield return new Pack
                {
                    Name = (string)item.Attribute("Name"),
                    Version = (string)item.Attribute("Version"),
                    ApplicationIds = items.Where(e => (string)e.Attribute("Type") == "Application").Select(e => (string)e.Attribute("Name")).ToArray(),
                    Size = new FileInfo(file).Length,
                    Url = _baseUrl + "packages/" + Path.GetFileName(file)
                };
            }
        }

        private static List<XElement> ReadItems(string zipFile)
        {
            using (var archive = ZipFile.OpenRead(zipFile))
            {
                var entry = archive.Entries.FirstOrDefault(e => string.Equals(e.FullName, "pack.xml", StringComparison.OrdinalIgnoreCase));
                if (entry == null)
                {
                    return new List<XElement>();
                }
                using (var stream = entry.Open())
                {
                    return XDocument.Load(stream).Root.Elements("Item").ToList();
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
