/*
 * Reads an image file into bytes and reports whether it counts as a metafile, choosing the
 * handling by file extension. Raster formats and metafiles are read raw. SVG files are either read
 * raw or rendered through AddBackgroundToSvgAndDrawBitmap. XAML and DXF files yield a one-byte
 * placeholder. Any exception is logged and turns the result into an empty array.
 */
using System;
using System.Linq;
using TORVOVO.Core;
using SvgRuntime;
using System.IO;
using System.Drawing;
using PrintEngine.UDF;
using System.Windows.Media;
using PrintEngine.UDF.Extensions;
using PrintEngine.LabelPartsDB;
using System.Drawing.Imaging;
using TORVOVO.Common.Components.Properties;

namespace TORVOVO.Common.Components
{
    public class ImageGenerationExtension
    {
        /// <summary>
        /// Creates a byte array from given path. An empty array is returned
        /// on failed operation.
        /// </summary>
        /// <param name="path">Path to the file to render into byte array Format</param>
        /// <returns>The file contents, or an empty array if not success</returns>
        public static byte[] CreateByteArrayFromPath(string path, out bool IsMetaFile, bool IsSyranexProvidedGraphic = false)
        {
            IsMetaFile = false;
            // The default result is a one-byte array, not an empty one; a blank path or an
            // unlisted extension returns it unchanged, so a length of 0 does not mark every case
            // where no file was read.
            byte[] byteContents = new byte[1];
            if (!string.IsNullOrWhiteSpace(path))
            {
                string ext = Path.GetExtension(path);
                try
                {
                    // Path.GetExtension keeps the leading dot and the match ignores case, so
                    // "photo.PNG" takes this branch.
                    if (string.Compare(ext, ".bmp", StringComparison.CurrentCultureIgnoreCase) == 0 ||
                        string.Compare(ext, ".jpg", StringComparison.CurrentCultureIgnoreCase) == 0 ||
                        string.Compare(ext, ".png", StringComparison.CurrentCultureIgnoreCase) == 0 ||
                        string.Compare(ext, ".jpeg", StringComparison.CurrentCultureIgnoreCase) == 0 ||
                        string.Compare(ext, ".gif", StringComparison.CurrentCultureIgnoreCase) == 0)
                    {
                        using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read))
                        {
                            byte[] buffer = new byte[fs.Length];
                            fs.Read(buffer, 0, buffer.Length);
                            byteContents = buffer;
                        }
                    }
                    else if (string.Compare(ext, ".wmf", StringComparison.CurrentCultureIgnoreCase) == 0 ||
                             string.Compare(ext, ".emf", StringComparison.CurrentCultureIgnoreCase) == 0)
                    {
                        // Metafiles are returned byte for byte like raster images; only the
                        // IsMetaFile flag differs.
                        IsMetaFile = true;
                        using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read))
                        {
                            byte[] buffer = new byte[fs.Length];
                            fs.Read(buffer, 0, buffer.Length);
                            byteContents = buffer;
                        }
                    }
                    else if (string.Compare(ext, ".xaml", StringComparison.CurrentCultureIgnoreCase) == 0)
                    {
                        // XAML is only flagged as a metafile; its contents are not read, and the
                        // one-byte placeholder is returned.
                        IsMetaFile = true;
                        byteContents = new byte[1];
                    }
                    else if (string.Compare(ext, ".svg", StringComparison.CurrentCultureIgnoreCase) == 0)
                    {
                        // Raw SVG bytes are returned only when IsSyranexProvidedGraphic is true;
                        // otherwise the file is drawn on a transparent background and the result
                        // of that call is returned.
                        if (IsSyranexProvidedGraphic)
                        {
                            using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read))
                            {
                                byte[] buffer = new byte[fs.Length];
                                fs.Read(buffer, 0, buffer.Length);
                                byteContents = buffer;
                            }

                        }
                        else
                        {
                            byteContents = path.AddBackgroundToSvgAndDrawBitmap(System.Drawing.Color.Transparent);
                        }
                    }
                    else if (string.Compare(ext, ".dxf", StringComparison.CurrentCultureIgnoreCase) == 0)
                    {
                        byteContents = new byte[1];
                    }
                    else if (string.Compare(ext, "", StringComparison.CurrentCultureIgnoreCase) == 0)
                    {
                        // A path with no extension is the only case, besides an exception, that
                        // returns an empty array.
                        byteContents = new byte[0];
                    }
                }
                catch
                {
                    // Both outputs are reset because the exception may come after IsMetaFile was
                    // already set, for example for a .wmf file that cannot be opened.
                    IsMetaFile = false;
                    byteContents = new byte[0];
                    // The logger comes from the service locator and may be null, so logging is
                    // skipped instead of throwing inside the handler.
                    var log = ServiceLocatorExtension.GetLogger<log4net.ILog>(BWServiceLocator.Current);
                    log?.Error("Invalid file Path");
                }
            }

            return byteContents;
        }

    }
}
