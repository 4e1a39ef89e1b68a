using System;
using System.Collections.Generic;
using System.Linq;
using TORVOVO.Core;
using System.IO;
using TORVOVO.Common.Components.Properties;
using System.Xml.Serialization;

namespace TORVOVO.Common.Components
{
    /// <summary>
    ///     A class that manages the profile metadata and associated directories.
    /// </summary>
    public class ProfilesDBManager : IDisposable
    {
        /// <summary>
        ///     The directory where the profiles directory is located.
        /// </summary>
        public readonly string ProfilesDirectory;

        /// <summary>
        ///     A list of the profile metadata in the manager.
        /// </summary>
        public List<ProfileMetadata> ProfileMetadataList
        {
            // Returns the live list rather than a copy; changes made by callers are written to
            // disk at the next database write.
            get { return _profileMetadataList; }
        }

        /// <summary>
        ///     A list of IDs for parts that will use the default non-profile configuration.
        /// </summary>
        public List<Guid> PartsToUseNoProfile
        {
            get { return _partsToUseNoProfile; }
        }

        /// <summary>
        ///     The directory where the profile metadata is located.
        /// </summary>
        public string ProfileMetadataDirectory
        {
            get { return ProfilesDirectory; }
        }

        /// <summary>
        /// The database file sits next to the .BWP files in the Profiles subdirectory.
        /// </summary>
        private const string _profilesDbFileName = "ProfilesDatabase.xml";
        private const string _profilesSubdirectoryName = "Profiles";

        /// <summary>
        /// Static initialization, so the service locator must already be set up when this type is
        /// first touched.
        /// </summary>
        private static readonly log4net.ILog _logger = BWServiceLocator.Current.GetLogger<ProfilesDBManager>();
        private bool _disposed;

        private List<ProfileMetadata> _profileMetadataList = new List<ProfileMetadata>();
        private List<Guid> _partsToUseNoProfile = new List<Guid>();

        /// <summary>
        ///     Constructor for the class.
        /// </summary>
        /// <param name="addInsCommonDataPath">The Addins common data path for where the profiles subdirectory is located.</param>
        public ProfilesDBManager(string addInsCommonDataPath)
        {
            ProfilesDirectory = Path.Combine(addInsCommonDataPath, _profilesSubdirectoryName);
        }

        /// <summary>
        ///     Adds a profile to the list of parts without profiles.
        /// </summary>
        /// <param name="partId">The part ID to set to no profile.</param>
        public void AddPartIdToNoProfileList(Guid partId)
        {
            try
            {
                //only add partId to no profiles list, if we know that a profile exists for it,
                //otherwise there is no need to add the partId to this list (performance improvement)
                bool profileExistsForPart = ProfileMetadataList.Any(p => p.PartId == partId);
                if (profileExistsForPart && !PartsToUseNoProfile.Contains(partId))
                {
                    // An ID already in the list is not stored a second time.
                    PartsToUseNoProfile.Add(partId);
                    WriteProfileDatabaseXML();
                }
            }
            catch (Exception exception)
            {
                _logger.Error("An error occurred while adding an ID to the no profile list.", exception);
            }
        }

        /// <summary>
        ///     Removes a part from the list of parts without profiles.
        /// </summary>
        /// <param name="partId">The part ID to remove from set to no profile.</param>
        public void RemovePartIdFromNoProfileList(Guid partId)
        {
            try
            {
                // Removes only the first occurrence; the file is rewritten even if the ID was not
                // present.
                PartsToUseNoProfile.Remove(partId);
                WriteProfileDatabaseXML();
            }
            catch (Exception exception)
            {
                _logger.Error("An error occurred while removing an ID to the no profile list.", exception);
            }
        }

        /// <summary>
        /// 	Adds the or updates a profile metadata object in the manager
        /// </summary>
        /// <param name="metadata">The metadata to add or update.</param>
        public void AddOrUpdateProfileMetadata(ProfileMetadata metadata)
        {
            if (metadata == null)
            {
                return;
            }

            // Matches on ProfileId only; an existing entry is updated in place so that references
            // held elsewhere see the new values.
            var match = ProfileMetadataList.FirstOrDefault(p => p.ProfileId == metadata.ProfileId);

            if (match == null)
            {
                ProfileMetadataList.Add(metadata);
            }
            else
            {
                match.CopyFrom(metadata);
            }

            // Each add or update rescans the directory and rewrites the whole database file.
            SyncProfileMetadataXML();
        }

        /// <summary>
        /// 	Initializes the profiles directory on disk and the profile database, which is created on write.
        /// </summary>
        /// <returns>A bool indicating success of directory creation and profile database initialization.</returns>
        public bool InitializeProfilesDirectoryAndDb()
        {
            try
            {
                if (!Directory.Exists(ProfilesDirectory))
                {
                    Directory.CreateDirectory(ProfilesDirectory);
                }

                var dbPath = Path.Combine(ProfilesDirectory, _profilesDbFileName);
                if (!File.Exists(dbPath))
                {
                    // The first run writes the current in-memory lists, which may be empty, so
                    // that later syncs find a file to read.
                    var profileXmlCollections = new ProfileXmlCollections
                    {
                        ProfileMetadataCollection = ProfileMetadataList,
                        PartIdsForNoProfile = PartsToUseNoProfile,
                    };

                    var serializer = new XmlSerializer(typeof(ProfileXmlCollections));

                    using (TextWriter textWriter = new StreamWriter(dbPath))
                    {
                        serializer.Serialize(textWriter, profileXmlCollections);
                    }
                }
                else
                {
                    SyncProfileMetadataXML();
                }

                return true;
            }
            catch (Exception exception)
            {
                _logger.Error("An error occurred while initializing the profile metadata list.", exception);
            }

            return false;
        }

        /// <summary>
        /// 	Gets the selected profile metadata from the list.
        /// </summary>
        /// <param name="selectedProfile">The selected profile.</param>
        /// <returns>The ProfileMetadata object associated with the selected profile.</returns>
        public ProfileMetadata GetSelectedProfileMetadata(string selectedProfile)
        {
            // Matches the name exactly and case-sensitively, and returns null when no profile has
            // that name.
            return ProfileMetadataList.FirstOrDefault(x => x.ProfileName == selectedProfile);
        }

        private void SyncProfileMetadataXML()
        {
            try
            {
                //read the file 
                var xmlFilePath = Path.Combine(ProfilesDirectory, _profilesDbFileName);
                // Without the database file nothing is synced, and the in-memory lists stay as
                // they are.
                if (!File.Exists(xmlFilePath))
                {
                    _logger.Error(
                        "The path to the profile metadata xml file could not be resolved when attempting to sync data. Path: " +
                        xmlFilePath);
                    return;
                }

                var updatedPartsToUseNoProfile = new List<Guid>();
                var profilesDatabaseFileContent = ReadProfileDatabaseXML(out updatedPartsToUseNoProfile);

                // remove the outdated items from the in-memory metadata list. Outdated meaning an entry from the database whose .bwp file no longer exists on disk
                foreach (var metadata in profilesDatabaseFileContent)
                {
                    var bwpFile = metadata.ProfileName + Resources.FileExtension_BWP;
                    var bwpPath = Path.Combine(ProfilesDirectory, bwpFile);
                    if (!File.Exists(bwpPath))
                    {
                        ProfileMetadataList.RemoveAll(p => p.ProfileId == metadata.ProfileId);
                    }
                }

                //read the directory for .bwp, and verify all are attached to a ProfileMetadata item in the list
                //add "dangling" ones to the memory list (dangling meaning something that exists on harddrive -*.bwp- but has no corresponding entry in the profile metadata list (in memory))
                var searchPattern = "*" + Resources.FileExtension_BWP;
                // Adds profiles whose .BWP file is on disk but that are missing from memory; files
                // without a valid profile ID are skipped.
                foreach (var file in Directory.GetFiles(ProfilesDirectory, searchPattern))
                {
                    string profileName = Path.GetFileNameWithoutExtension(file);

                    //check if we don't have this entry in our metadata list
                    bool fileExists = ProfileMetadataList.Any(p => p.ProfileName == profileName);
                    if (fileExists == false)
                    {
                        var met = new ProfileMetadata(file);
                        if (!met.IsEmpty())
                        {
                            var match = profilesDatabaseFileContent.Where(x => x.ProfileId == met.ProfileId)
                                .FirstOrDefault();
                            if (match != null)
                            {
                                met.LastUsedDateTimeUTC = match.LastUsedDateTimeUTC;
                                ProfileMetadataList.Add(met);
                            }
                            else
                            {
                                // A profile with no database record is treated as never used.
                                met.LastUsedDateTimeUTC = DateTime.MinValue;
                                ProfileMetadataList.Add(met);
                            }
                        }
                    }
                }

                //add the outdated items from the profiles.xml as these should be skipped / not processed
                var updatedPartsToAddToTheNoProfileList = updatedPartsToUseNoProfile
                    .Where(p => PartsToUseNoProfile.Contains(p) == false);
                PartsToUseNoProfile.AddRange(updatedPartsToAddToTheNoProfileList);

                WriteProfileDatabaseXML();
            }
            catch (Exception ex)
            {
                _logger.Error("SyncProfileMetadataXML error", ex);
            }
        }

        //Write the list of ProfileMetadata into the database file
        private void WriteProfileDatabaseXML()
        {
            var xmlFilePath = Path.Combine(ProfilesDirectory, _profilesDbFileName);

            try
            {
                var profileXmlCollections = new ProfileXmlCollections
                {
                    ProfileMetadataCollection = ProfileMetadataList,
                    PartIdsForNoProfile = PartsToUseNoProfile,
                };

                var serializer = new XmlSerializer(typeof(ProfileXmlCollections));

                // Truncates and rewrites the whole file; a failure partway through can leave it
                // incomplete, and the error is only logged.
                using (TextWriter textWriter = new StreamWriter(xmlFilePath))
                {
                    serializer.Serialize(textWriter, profileXmlCollections);
                }
            }
            catch (Exception ex)
            {
                _logger.Error("WriteProfileDatabaseXML error", ex);
            }
        }

        //Read the ProfileMetadata records from the database file
        private List<ProfileMetadata> ReadProfileDatabaseXML(out List<Guid> partIdsForNoProfile)
        {
            var xmlFilePath = Path.Combine(ProfilesDirectory, _profilesDbFileName);
            var profileList = new List<ProfileMetadata>();
            partIdsForNoProfile = new List<Guid>();

            if (File.Exists(xmlFilePath) == false)
            {
                return profileList;
            }

            try
            {
                var serializer = new XmlSerializer(typeof(ProfileXmlCollections));
                // FileMode.Open with the default sharing means that another open writer makes this
                // read fail; that failure is passed on so the sync does not rewrite the file.
                using (var reader = new FileStream(xmlFilePath, FileMode.Open))
                {
                    var collection = (ProfileXmlCollections)serializer.Deserialize(reader);
                    // If the file has no entries, these lists may come back null, and the sync
                    // loop above would then throw.
                    profileList = collection.ProfileMetadataCollection;
                    partIdsForNoProfile = collection.PartIdsForNoProfile;
                }
            }
            catch (Exception ex)
            {
                _logger.Error("ReadProfileDatabaseXML error", ex);
                // A file that could not be opened is kept as it is; one that does not parse is
                // rebuilt by the sync from the .BWP files.
                if (ex is IOException)
                {
                    throw;
                }
            }
            return profileList;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            if (disposing)
            {
                // Clears only the metadata list; the no-profile part list is left as it is.
                ProfileMetadataList?.Clear();
            }

            _disposed = true;
        }
    }

    /// <summary>
    ///     The main XML structure of the Profiles Database.
    /// </summary>
    public class ProfileXmlCollections
    {
        /// <summary>
        ///     The ProfileMetadata to store in the database.
        /// </summary>
        public List<ProfileMetadata> ProfileMetadataCollection { get; set; }

        /// <summary>
        ///     The IDs for the parts that use no profile.
        /// </summary>
        public List<Guid> PartIdsForNoProfile { get; set; }
    }
}
