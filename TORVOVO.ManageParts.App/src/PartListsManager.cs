/*
 * Keeps per-printer favorite part lists in memory and persists them as XML in
 * RecentFavoriteParts.xml, in the given folder or, when none is given, beside the executing
 * assembly. The constructor loads the file and falls back to an empty root when no file exists or
 * loading fails. AddFavoritePart and RemoveFavoritePart edit the list keyed by each of a part's
 * printer ids as a string, then rewrite the whole file. GetFavoriteParts flattens every list into
 * one. PrinterPartListsRoot, PrinterPartLists and PartIdTapeColorIdPair give the serialized shape.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using TORVOVO.Core;
using PrintEngine.Common.Framework;
using PrintEngine.LabelPartsDB;
using PrintEngine.PrinterServices;


namespace TORVOVO.ManageParts.App
{
    /// <summary>
    /// Root of the XML document; the constructor starts the list empty so a freshly created root
    /// can take new printer entries at once.
    /// </summary>
    [XmlRoot]
    public class PrinterPartListsRoot
    {
        public PrinterPartListsRoot()
        {
            PrinterPartsLists = new List<PrinterPartLists>();
        }

        #region Variables
        [XmlArray]
        public List<PrinterPartLists> PrinterPartsLists { get; set; }
        #endregion
    }

    /// <summary>
    /// One printer's lists; PrinterId holds a Guid in its ToString form, and the Guid.Empty string
    /// keys the favorites of parts that name no printer type.
    /// </summary>
    public class PrinterPartLists
    {
        public PrinterPartLists()
        {
            FavoriteParts = new List<PartIdTapeColorIdPair>();
            RecentParts = new List<PartIdTapeColorIdPair>();
        }

        #region Variables
        [XmlAttribute]
        public string PrinterId { get; set; }

        [XmlArray]
        public List<PartIdTapeColorIdPair> RecentParts { get; set; }

        [XmlArray]
        public List<PartIdTapeColorIdPair> FavoriteParts { get; set; }
        #endregion
    }

    /// <summary>
    /// A data structure to overcome the Xml issue when dealing with
    /// Dictionary<Guid, List<Guid>>
    /// </summary>
    public class PartIdTapeColorIdPair
    {
        #region Variables
        /// <summary>
        /// Favorites are matched by PartId together with PartName; every entry AddFavoritePart
        /// creates has TapeColorId equal to Guid.Empty.
        /// </summary>
        public Guid PartId { get; set; }
        public string PartName { get; set; }
        public Guid TapeColorId { get; set; }
        #endregion
        #region Constructor
        /// <summary>
        /// XmlSerializer needs this public parameterless constructor to rebuild entries when
        /// loading.
        /// </summary>
        public PartIdTapeColorIdPair()
        {
        }

        public PartIdTapeColorIdPair(Guid partId, string partName)
        {
            this.PartId = partId;
            this.PartName = partName;
            this.TapeColorId = Guid.Empty;
        }

        public PartIdTapeColorIdPair(Guid partId, string partName, Guid tapeColorId)
        {
            this.PartId = partId;
            this.PartName = partName;
            this.TapeColorId = tapeColorId;
        }
        #endregion
    }

    public class PartListsManager
    {
        #region fields
        /// <summary>
        /// Null means the file lives in the directory of the executing assembly.
        /// </summary>
        readonly string _pathToFolder;
        const string METADATAFILE = "RecentFavoriteParts.xml";

        /// <summary>
        /// LoadMetadata replaces this whole object on success; every add and remove edits it and
        /// then serializes all of it.
        /// </summary>
        public PrinterPartListsRoot CurrentPrinterPartListsRoot { get; set; }
        #endregion
        #region Constructor
        public PartListsManager(string pathToFolder)
        {
            _pathToFolder = pathToFolder;

            // LoadMetadata returns false for a missing folder, a missing file or an unreadable
            // file and leaves the root unset, so an empty one is created here; nothing is written
            // until the first change.
            if (!LoadMetadata())
            {
                CurrentPrinterPartListsRoot = new PrinterPartListsRoot();
            }
        }
        #endregion
        #region Member Methods

        /// <summary>
        /// Moves or inserts the part at the front of the favorites for each printer type it names,
        /// or of the Guid.Empty list when it names none. Example: with list [A, B, C], adding B
        /// gives [B, A, C] and adding D gives [D, A, B, C].
        /// </summary>
        public void AddFavoritePart(LabelPartInfo partInfo)
        {
            if (partInfo is null)
            {
                return;
            }

            if (partInfo.PrinterTypes.Any())
            {
                foreach (var printer in partInfo.PrinterTypes)
                {
                    // Check if the printer has a favorite-part list
                    var printerPartLists = CurrentPrinterPartListsRoot.PrinterPartsLists.FirstOrDefault(x => x.PrinterId == printer.Id.ToString());

                    if (printerPartLists != null)
                    {
                        var favoriteList = printerPartLists.FavoriteParts;
                        if (favoriteList.Any())
                        {
                            PartIdTapeColorIdPair alreadyAddedPair = null;
                            foreach (var existingPair in favoriteList)
                            {
                                // A match needs the same Id and a name equal ignoring case, so the
                                // same Id under another name is added as a separate entry.
                                if (existingPair.PartId.Equals(partInfo.Id) && string.Equals(partInfo.Name, existingPair.PartName, StringComparison.OrdinalIgnoreCase))
                                {
                                    alreadyAddedPair = existingPair;
                                    break;
                                }
                            }
                            if (alreadyAddedPair == null)
                            {
                                // No match found
                                favoriteList.Insert(0, new PartIdTapeColorIdPair(partInfo.Id, partInfo.Name));
                            }
                            else
                            {
                                // Item with same partId is already in Favorite List
                                favoriteList.Remove(alreadyAddedPair);
                                // Removing and re-inserting a fresh pair moves the part to the top
                                // and stores the name with its current casing.
                                favoriteList.Insert(0, new PartIdTapeColorIdPair(partInfo.Id, partInfo.Name));
                            }
                        }
                        else
                        {
                            var newPair = new PartIdTapeColorIdPair()
                            {
                                PartId = partInfo.Id,
                                PartName = partInfo.Name
                            };
                            printerPartLists.FavoriteParts.Add(newPair);
                        }
                    }
                    else
                    {
                        // A printer with no lists yet gets a new PrinterPartLists keyed by its id
                        // string.
                        var partLists = new PrinterPartLists();
                        partLists.PrinterId = printer.Id.ToString();
                        partLists.FavoriteParts.Add(new PartIdTapeColorIdPair(partInfo.Id, partInfo.Name));
                        CurrentPrinterPartListsRoot.PrinterPartsLists.Add(partLists);
                    }

                    // Saving inside the loop rewrites the file once per printer type, so a part
                    // with three printer types writes it three times.
                    SaveMetadata();
                }
            }

            else // in this case, no printers are checked so we should fall back to using it in all printers
            {
                // The string form of Guid.Empty keys the shared list for parts that name no
                // printer type.
                var defaultFavorite = Guid.Empty;
                string defaultFavoriteId = defaultFavorite.ToString();

                var printerPartLists = CurrentPrinterPartListsRoot.PrinterPartsLists.FirstOrDefault(x => x.PrinterId == defaultFavoriteId);

                if (printerPartLists != null)
                {
                    var favoriteList = printerPartLists.FavoriteParts;
                    if (favoriteList.Any())
                    {
                        PartIdTapeColorIdPair alreadyAddedPair = null;
                        // Check if the part is already added in the favorite list of the current printer.
                        // If yes, push this part to the top of the list, else add it.
                        foreach (var existingPair in favoriteList)
                        {
                            if (existingPair.PartId.Equals(partInfo.Id) && string.Equals(partInfo.Name, existingPair.PartName, StringComparison.OrdinalIgnoreCase))
                            {
                                alreadyAddedPair = existingPair;
                                break;
                            }
                        }
                        if (alreadyAddedPair == null)
                        {
                            // No match found
                            favoriteList.Insert(0, new PartIdTapeColorIdPair(partInfo.Id, partInfo.Name));
                        }
                        else
                        {
                            // Item with same partId is already in Favorite List
                            favoriteList.Remove(alreadyAddedPair);
                            favoriteList.Insert(0, new PartIdTapeColorIdPair(partInfo.Id, partInfo.Name));
                        }
                    }
                    else
                    {
                        var newPair = new PartIdTapeColorIdPair()
                        {
                            PartId = partInfo.Id,
                            PartName = partInfo.Name
                        };
                        printerPartLists.FavoriteParts.Add(newPair);
                    }
                }
                else
                {
                    var partLists = new PrinterPartLists();
                    partLists.PrinterId = defaultFavoriteId;
                    partLists.FavoriteParts.Add(new PartIdTapeColorIdPair(partInfo.Id, partInfo.Name));
                    CurrentPrinterPartListsRoot.PrinterPartsLists.Add(partLists);
                }

                SaveMetadata();
            }
        }

        /// <summary>
        /// Removes the first entry with a matching PartId from the list of each printer type the
        /// part names; the name is not compared, and a part with no printer types leaves every list
        /// untouched.
        /// </summary>
        public void RemoveFavoritePart(LabelPartInfo partInfo)
        {
            if (partInfo is null)
            {
                return;
            }

            // Remove for the specified printer types
            if (partInfo.PrinterTypes.Any())
            {
                foreach (var printer in partInfo.PrinterTypes)
                {
                    // Check if the printer has a favorite-part list
                    var printerPartLists = CurrentPrinterPartListsRoot.PrinterPartsLists.FirstOrDefault(x => x.PrinterId == printer.Id.ToString());

                    if (printerPartLists != null)
                    {
                        var favoriteList = printerPartLists.FavoriteParts;
                        if (favoriteList != null)
                        {
                            var existingFavorite = favoriteList.FirstOrDefault(x => x.PartId == partInfo.Id);
                            if (existingFavorite != null)
                            {
                                favoriteList.Remove(existingFavorite);
                            }
                            // The file is rewritten for each printer whose list exists, even when
                            // no entry was removed.
                            SaveMetadata();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This methods gets all of the favorite parts added to all printers currently in RecentFavoriteParts.xml
        /// </summary>
        public List<PartIdTapeColorIdPair> GetFavoriteParts()
        {
            // An empty root yields a new empty list rather than null.
            if (CurrentPrinterPartListsRoot.PrinterPartsLists.Any())
            {
                return GetAllPrintersFavoriteParts(CurrentPrinterPartListsRoot.PrinterPartsLists);
            }
            return new List<PartIdTapeColorIdPair>();
        }

        /// <summary>
        /// The path is the given folder or, when that is null, the executing assembly's directory
        /// taken from its CodeBase URI. Returns true only after a successful deserialize has
        /// replaced CurrentPrinterPartListsRoot.
        /// </summary>
        public bool LoadMetadata()
        {
            bool returnValue = false;
            string metadataFilePath;

            if (_pathToFolder is null)
            {
                var uri = new Uri(Assembly.GetExecutingAssembly().CodeBase);
                metadataFilePath = Path.Combine(Path.GetDirectoryName(uri.LocalPath), METADATAFILE);
            }
            else
            {
                metadataFilePath = Path.Combine(_pathToFolder, METADATAFILE);
            }

            // A missing folder or file counts as nothing to load and returns false without
            // touching the current root.
            if ((_pathToFolder != null && !Directory.Exists(_pathToFolder)) || !File.Exists(metadataFilePath))
            {
                returnValue = false;
            }
            else
            {
                using (var stream = new FileStream(metadataFilePath, FileMode.Open, FileAccess.Read))
                {
                    try
                    {
                        var serializer = new XmlSerializer(typeof(PrinterPartListsRoot));
                        CurrentPrinterPartListsRoot = (PrinterPartListsRoot)serializer.Deserialize(stream);
                    }
                    catch (Exception ex)
                    {
                        // Pass null for the properties so that no blank dictionary gets included in the log info
                        stream.Close();
                        // A deserialize failure is sent to the analytics service and returns
                        // false, keeping the previous root, which during construction is still
                        // null and is then replaced by an empty one.
                        TORVOVO.Core.ServiceLocatorExtension.GetAnalyticsService(BWServiceLocator.Current).TrackExceptionWithInfo("Load Metadata Error", ex, null, true);
                        return false;
                    }
                    stream.Close();
                    returnValue = true;
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Saves the metadata to the 'RecentFavoriteParts.xml' file.
        /// </summary>
        private void SaveMetadata()
        {
            // Creates the folder on first save so a new location needs no setup.
            if (_pathToFolder != null && !Directory.Exists(_pathToFolder))
            {
                Directory.CreateDirectory(_pathToFolder);
            }

            string metadataFilePath;
            if (_pathToFolder is null)
            {
                var uri = new Uri(Assembly.GetExecutingAssembly().CodeBase);
                metadataFilePath = Path.Combine(Path.GetDirectoryName(uri.LocalPath), METADATAFILE);
            }
            else
            {
                metadataFilePath = Path.Combine(_pathToFolder, METADATAFILE);
            }

            // FileMode.Create truncates an existing file, so each save replaces its whole content
            // with the current root.
            using (var fileStream = new FileStream(metadataFilePath, FileMode.Create))
            {
                var serializer = new XmlSerializer(typeof(PrinterPartListsRoot));
                serializer.Serialize(fileStream, CurrentPrinterPartListsRoot);
                fileStream.Close();
            }
        }

        private List<PartIdTapeColorIdPair> GetAllPrintersFavoriteParts(IEnumerable<PrinterPartLists> printerPartsLists)
        {
            // The Any filter only skips empty lists; SelectMany joins them in stored order, so a
            // part favored under two printer ids appears twice.
            return printerPartsLists.Where(printer => printer.FavoriteParts.Any()).SelectMany(printer => printer.FavoriteParts).ToList();
        }

        #endregion
    }

}
