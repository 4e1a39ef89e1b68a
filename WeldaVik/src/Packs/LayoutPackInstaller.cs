/*
 * Installs a layout pack into the LayoutLibrary folder under the shared components path. It first
 * extracts the pack's .velmenix layout files, then merges the pack's LayoutLibrary.xml and
 * LayoutTranslations.xml into the copies on disk, or simply extracts them when none exist yet. The
 * order matters: in the non-update path, extraction also removes stale layouts from the installed
 * folder, translations and library before the pack's own library is merged in. Errors in the
 * library merge propagate to the caller, while translation errors are only logged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using TORVOVO.Core;
using TORVOVO.Core.Layouts;

namespace TORVOVO.Shell.Packs
{
    public class LayoutPackInstaller : IInstaller
    {
        private readonly string _componentsPath;

        public LayoutPackInstaller(string sharedComponentsPath)
        {
            this._componentsPath = sharedComponentsPath;
        }

        /// <summary>
        /// Update only adds or overwrites layout files and merges the library. Any other type
        /// first finds the layouts the installed library associates with this pack, so that layouts
        /// missing from the new pack can be removed during extraction.
        /// </summary>
        public InstallationResult Install(PackBase pack, string name, string entry, InstallationType installationType)
        {
            string layoutLibraryFolder = Path.Combine(_componentsPath, "LayoutLibrary");
            // Created up front so the folder exists for loading the library and for the extraction
            // that follows.
            Directory.CreateDirectory(layoutLibraryFolder);

            if (installationType == InstallationType.Update)
            {
                ExtractLayoutFiles(pack,entry,layoutLibraryFolder);
                MergeLayoutLibrary(pack,entry);
				MergeLayoutTranslations(pack, entry);

			}
			else
            {

                LayoutManager layoutManager = new LayoutManager();

                string layoutLibraryPath = Path.Combine(layoutLibraryFolder, "LayoutLibrary.xml");
				
				// Loads the installed library into the instance shared through the service
				// locator, not into the LayoutManager used below.
				BWServiceLocator.Current.GetInstance<LayoutLibrary>().LoadLibrary(layoutLibraryPath);
			

                // The pack id and the layouts tied to it are looked up in the installed library,
                // so they reflect what a previous install of this pack left there.
                string packId = layoutManager.GetPackIdFromLayoutPackId(entry, layoutLibraryPath);

                List<DeletedLayout> layoutsToDelete = layoutManager.GetLayoutFilesAssociatedWithID_LayoutLibrary(packId, layoutLibraryPath);

                // ZipPack removes stale layouts only when it receives exactly the string "Update",
                // so this path passes it together with the delete list. The Update branch above
                // passes neither, so it removes nothing.
                string updatedInstallationType = "Update";

                ExtractLayoutFiles(pack, entry, layoutLibraryFolder, updatedInstallationType, layoutsToDelete);

                MergeLayoutLibrary(pack, entry);
                MergeLayoutTranslations(pack, entry);
			}

            return InstallationResult.Succeeded;
        }

        /// <summary>
        /// Only .velmenix entries are extracted, without clearing the folder, so layouts from other
        /// packs survive.
        /// </summary>
        private void ExtractLayoutFiles(PackBase pack, string entry, string destinationFolder, string installationType = null, List<DeletedLayout> layouts = null)
        {
            // Matched case-insensitively against each entry's path relative to the pack entry, so
            // layouts in subfolders are taken too.
            var fileNamePattern = ".*\\.velmenix$";
            pack.ExtractMatchingFiles(entry, destinationFolder, fileNamePattern, false, installationType, layouts);
        }

        private void MergeLayoutLibrary(PackBase pack, string entry = null)
        {
            const string library = "LayoutLibrary.xml";

            // If there is not an existing library file on the users machine just extract
            if (!File.Exists(Path.Combine(_componentsPath, "LayoutLibrary", "LayoutLibrary.xml")))
            {
                string destinationFolder = Path.Combine(_componentsPath, "LayoutLibrary");
                // Matches any relative path ending in LayoutLibrary.xml, so a file of that name in
                // a subfolder would also be extracted.
                string fileNamePattern = "LayoutLibrary\\.xml$";

                pack.ExtractMatchingFiles(entry, destinationFolder, fileNamePattern, false);
                return;
            }

            // Entry paths in the zip use a forward slash, so entry and file name are joined with
            // it directly. If the pack has no such file, ZipPack's lookup throws and the install
            // fails.
            Stream newLibraryStream = pack.GetFileStream($"{entry}/{library}");
            newLibraryStream.Position = 0;

            string mergedlibraryPath = Path.Combine(_componentsPath, "LayoutLibrary", "LayoutLibrary.xml");

            var layoutLibrary = new LayoutLibrary();

            layoutLibrary.LoadLibrary(mergedlibraryPath);
            // Merges the pack's library into the installed one, passing the entry along, and
            // writes the combined result back over the installed file.
            layoutLibrary.MergeInto(newLibraryStream, true,entry);
            layoutLibrary.SaveToDisk(mergedlibraryPath);

            FileInfo newLibraryFileInfo = new FileInfo(mergedlibraryPath);
            newLibraryFileInfo.LastWriteTime = DateTime.Now;
        }

        private void MergeLayoutTranslations(PackBase pack, string entry)
        {
            // Wrapped so that a bad or missing translations file only logs an error and the
            // install still succeeds.
            try
            {
                // If there is not an existing translations file on the users machine just extract
                if (!File.Exists(Path.Combine(_componentsPath, "LayoutLibrary", "LayoutTranslations.xml")))
                {
                    string destinationFolder = Path.Combine(_componentsPath, "LayoutLibrary");
                    string fileNamePattern = "LayoutTranslations\\.xml$";

                    pack.ExtractMatchingFiles(entry, destinationFolder, fileNamePattern, false);
                    return;
                }

                // Throws, and is logged below, when a translations file exists on disk but the
                // pack has no LayoutTranslations.xml of its own.
                Stream newTranslationsStream = pack.GetFileStream($"{entry}/LayoutTranslations.xml");
                newTranslationsStream.Position = 0;

                var layoutTranslations = new TranslationsLibrary();

                string mergedTranslationsFilePath = Path.Combine(_componentsPath, "LayoutLibrary", "LayoutTranslations.xml");
                layoutTranslations.LoadLibrary(mergedTranslationsFilePath);
                layoutTranslations.MergeInto(newTranslationsStream);
                layoutTranslations.SaveToDisk(mergedTranslationsFilePath);

                FileInfo newTranslationsFileInfo = new FileInfo(mergedTranslationsFilePath);
                newTranslationsFileInfo.LastWriteTime = DateTime.Now;
            }
            catch (Exception err)
            {
                ServiceLocatorExtension
                    .GetLogger<LayoutPackInstaller>(BWServiceLocator.Current)
                    .Error("Unable to parse layout translations when installing pack '" + entry + "'.", err);
            }
        }
    }
}
