using System;
using System.IO;
using PrintEngine.UDF;

namespace PrintEngine.LabelEditor.Utility_Classes
{
    /// <summary>
    /// Class to support dynamic loading of images. (e.g. from picklist)
    /// </summary>
    public static class DynamicGraphicsEntitiesHelper
    {
        /// <summary>
        /// Helper method to load an image dynamically based off the text passed in.
        /// </summary>
        /// <param name="imageEnt">The image entity to load.</param>
        /// <param name="data">The text which should contain the path to the image.</param>
        public static void LoadImageEntityFromData(IDataBoundEntity imageEnt, RichTextDocument data)
        {
            var entToLoad = imageEnt as ImageEntity;
            if (entToLoad == null)
            {
                return;
            }

            // Earlier error flags are cleared first, so a reload that succeeds leaves no stale
            // error behind.
            entToLoad.RemoveIsDynamicallyGeneratedImageInErrorState();
            entToLoad.RemoveDynamicallyGeneratedGraphicErrorStateEnum();

            // An empty or blank path is flagged as an invalid path, not as a missing graphic.
            if (string.IsNullOrWhiteSpace(data.Text))
            {
                entToLoad.SetProperty("DynamicallyGeneratedImageHasError", true);
                entToLoad.SetProperty("DynamicallyGeneratedImageErrorStateEnum", ErrorState.InvalidPath.ToString());
                return;
            }

            string ext = Path.GetExtension(data.Text);
            string folder = Path.GetDirectoryName(data.Text);
            string filenameNoExt = Path.GetFileNameWithoutExtension(data.Text);
            string filename = Path.GetFileName(data.Text);
            // An empty folder, as for a bare file name, makes Directory.Exists false, so such
            // input reports PathNotFound.
            if (false == Directory.Exists(folder))
            {
                entToLoad.SetProperty("DynamicallyGeneratedImageHasError", true);
                entToLoad.SetProperty("DynamicallyGeneratedImageErrorStateEnum", ErrorState.PathNotFound.ToString());
                return;
            }
            //if it contains an extension, use that.
            foreach (var fsEntry in Directory.GetFiles(folder))
            {
                //no extension supplied
                if (string.IsNullOrWhiteSpace(ext))
                {
                    //see if file matches without using the extension.
                    if (!string.Equals(Path.GetFileNameWithoutExtension(fsEntry), filenameNoExt, StringComparison.InvariantCultureIgnoreCase))
                    {
                        continue;
                    }

                    //if filename without extension matches
                    try
                    {
                        LoadImageEntity(fsEntry, (ImageEntity)imageEnt);
                    }
                    catch (Exception)
                    {
                        // A load failure sets GraphicNotValid and returns, so the not-found check
                        // below is never reached.
                        entToLoad.SetProperty("DynamicallyGeneratedImageHasError", true);
                        entToLoad.SetProperty("DynamicallyGeneratedImageErrorStateEnum", ErrorState.GraphicNotValid.ToString());
                        return;
                    }
                    break;
                }
                else
                {
                    //if extension is supplied, match the entire filename with the extension.
                    //example: 123 exists as a .png and a .jpg, we want the .jpg.  Without
                    //this it could flag whichever one it finds first as the one to use.
                    if (!string.Equals(Path.GetFileName(fsEntry), filename, StringComparison.InvariantCultureIgnoreCase))
                    {
                        continue;
                    }

                    //if full name with extension matches
                    try
                    {
                        LoadImageEntity(fsEntry, (ImageEntity)imageEnt);
                    }
                    catch (Exception)
                    {
                        entToLoad.SetProperty("DynamicallyGeneratedImageHasError", true);
                        entToLoad.SetProperty("DynamicallyGeneratedImageErrorStateEnum", ErrorState.GraphicNotValid.ToString());
                        return;
                    }
                    break;
                }
            }

            // This check also covers a folder with no matching file, where no load was attempted.
            if (!entToLoad.IsLoaded)
            {
                entToLoad.SetProperty("DynamicallyGeneratedImageHasError", true);
                entToLoad.SetProperty("DynamicallyGeneratedImageErrorStateEnum", ErrorState.GraphicNotFound.ToString());
            }
        }

        /// <summary>
        /// Reads the graphic file at the given path into a byte array.
        /// </summary>
        /// <param name="path">The full path and file to the graphic.</param>
        /// <param name="IsMetaFile">Set to true if the graphic is a metafile.</param>
        /// <param name="IsSyranexProvidedGraphic">Whether the graphic is a provided svg graphic.</param>
        /// <returns>The byte array representation of the file.</returns>
        private static byte[] CreateByteArrayFromPath(string path, out bool IsMetaFile, bool IsSyranexProvidedGraphic = false)
        {
            // The default one-byte array is returned for blank paths, unknown extensions, .xaml,
            // .dxf and non-provided .svg files.
            IsMetaFile = false;
            byte[] bytes = new byte[1];
            if (string.IsNullOrWhiteSpace(path))
            {
                return bytes;
            }
            string extension = System.IO.Path.GetExtension(path);

            if (string.Compare(extension, ".bmp", StringComparison.CurrentCultureIgnoreCase) == 0
                || string.Compare(extension, ".jpg", StringComparison.CurrentCultureIgnoreCase) == 0
                || string.Compare(extension, ".png", StringComparison.CurrentCultureIgnoreCase) == 0
                || string.Compare(extension, ".jpeg", StringComparison.CurrentCultureIgnoreCase) == 0
                || string.Compare(extension, ".gif", StringComparison.CurrentCultureIgnoreCase) == 0)
            {
                using (FileStream file = new FileStream(path, FileMode.Open, FileAccess.Read))
                {
                    byte[] original = new byte[file.Length];
                    // A single Read call is relied on to fill the whole buffer with the file's
                    // length.
                    file.Read(original, 0, original.Length);

                    bytes = original;
                }
            }
            else if (string.Compare(extension, ".wmf", StringComparison.CurrentCultureIgnoreCase) == 0
                || string.Compare(extension, ".emf", StringComparison.CurrentCultureIgnoreCase) == 0)
            {
                IsMetaFile = true;
                using (FileStream file = new FileStream(path, FileMode.Open, FileAccess.Read))
                {
                    byte[] original = new byte[file.Length];
                    file.Read(original, 0, original.Length);

                    bytes = original;
                }
            }
            else if (string.Compare(extension, ".xaml", StringComparison.CurrentCultureIgnoreCase) == 0)
            {
                // XAML is reported as a metafile but given no file bytes; only the path passed to
                // Load carries it.
                IsMetaFile = true;

                bytes = new byte[1];
            }
            else if (string.Compare(extension, ".svg", StringComparison.CurrentCultureIgnoreCase) == 0)
            {
                if (IsSyranexProvidedGraphic)
                {
                    using (FileStream file = new FileStream(path, FileMode.Open, FileAccess.Read))
                    {
                        byte[] original = new byte[file.Length];
                        file.Read(original, 0, original.Length);

                        bytes = original;
                    }
                }
                else
                {
                    return bytes;
                }
            }
            else if (string.Compare(extension, ".dxf", StringComparison.CurrentCultureIgnoreCase) == 0)
            {
                return new byte[1];
            }

            return bytes;
        }

        /// <summary>
        /// Used for loading an ImageEntity.
        /// </summary>
        /// <param name="pathToFile"></param>
        /// <param name="imageEnt"></param>
        private static void LoadImageEntity(string pathToFile, PrintEngine.UDF.ImageEntity imageEnt)
        {
            bool IsMetaFile = false;
            // The provided-graphic flag is left at its default here, so .svg files loaded this way
            // get the one-byte array.
            var bytes = CreateByteArrayFromPath(pathToFile, out IsMetaFile);
            // Monochromizing is turned off before Load, so the image is loaded with its colours
            // kept.
            imageEnt.MonochormizeImage = false;
            imageEnt.Load(bytes, pathToFile, IsMetaFile);
        }
    }
}
