using System;
using System.Linq;
using TORVOVO.Core;
using TORVOVO.Common.Components.Properties;
using System.IO;
using System.Globalization;

namespace TORVOVO.Common.Components
{
    /// <summary>
    ///     A class that holds metadata for the profile associated with it.
    /// </summary>
    public class ProfileMetadata
    {
        private string _lastSavedDateTimeUTC;

        /// <summary>
        ///     The unique ID for the profile.
        /// </summary>
        public Guid ProfileId { get; set; }

        /// <summary>
        ///     The name of the profile.
        /// </summary>
        public string ProfileName { get; set; }

        /// <summary>
        ///     The ID for the part associated with the profile.
        /// </summary>
        public Guid PartId { get; set; }

        /// <summary>
        ///     The date and time that the profile was last saved, in UTC.
        /// </summary>
        public DateTime LastSavedDateTimeUTC
        {
            get
            {
                // Parses the invariant "F" text written by the setter; returns the default value if
                // the property was never set, since the backing field is then null.
                if (_lastSavedDateTimeUTC == null)
                {
                    return default(DateTime);
                }

                var dt = DateTime.Parse(_lastSavedDateTimeUTC,
                                        DateTimeFormatInfo.InvariantInfo);
                return dt;
            }
            // Example: 2024-03-05 14:07:09 becomes "Tuesday, 05 March 2024 14:07:09"; "F" drops
            // fractions of a second, so a round trip is not exact.
            set { _lastSavedDateTimeUTC = value.ToString("F", DateTimeFormatInfo.InvariantInfo); } // user string so we don't have to deal with culture-based parsing
        }

        /// <summary>
        ///     The date and time that the profile was last used to print, in UTC.
        /// </summary>
        public DateTime LastUsedDateTimeUTC { get; set; }

        /// <summary>
        ///     The ID for the application where the profile will be managed and edited in.
        /// </summary>
        public string AssociatedAppId { get; set; }

        /// <summary>
        ///     Default constructor for ProfileMetadata class.
        /// </summary>
        public ProfileMetadata()
        {
        }

        /// <summary>
        ///     Constructor for ProfileMetadata class.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        public ProfileMetadata(string filePath)
        {
            // Reads only the header; on a missing, unreadable or ID-less file every property keeps
            // its default and IsEmpty returns true.
            var profileDesignFile = new ProfileDesignFile();
            profileDesignFile.OpenLabelDesignFileHeaderDataFromFile(filePath);

            if (profileDesignFile.IsValidProfile())
            {
                PopulateFromProfileFile(profileDesignFile);
            }
        }

        /// <summary>
        /// 	Populates from profile file.
        /// </summary>
        /// <param name="profileDesignFile">The profile design file.</param>
        public void PopulateFromProfileFile(ProfileDesignFile profileDesignFile)
        {
            if (profileDesignFile == null)
            {
                return;
            }

            ProfileId = profileDesignFile.ProfileId;
            // The profile name is the file name without its extension, and elsewhere the .BWP path
            // is rebuilt from this name.
            ProfileName = Path.GetFileNameWithoutExtension(profileDesignFile.LabelDesignFile.FileName);
            PartId = profileDesignFile.LabelDesignFile.PartInfo.Id;
            LastSavedDateTimeUTC = profileDesignFile.LabelDesignFile.LastSavedDate;
            AssociatedAppId = profileDesignFile.LabelDesignFile.AppName;
        }

        /// <summary>
        /// 	Determines whether this profile is empty.
        /// </summary>
        /// <returns>A bool indicating whether or not the object is empty.</returns>
        public bool IsEmpty()
        {
            return ProfileId == Guid.Empty;
        }

        /// <summary>
        /// 	Copies the ProfileMetadata properties from another ProfileMetadata.
        /// </summary>
        /// <param name="copyFromMetadata">The copy from metadata.</param>
        public void CopyFrom(ProfileMetadata copyFromMetadata)
        {
            ProfileId = copyFromMetadata.ProfileId;
            ProfileName = copyFromMetadata.ProfileName;
            PartId = copyFromMetadata.PartId;
            // Goes through the string-backed property, so the copy also loses sub-second precision.
            LastSavedDateTimeUTC = copyFromMetadata.LastSavedDateTimeUTC;
            AssociatedAppId = copyFromMetadata.AssociatedAppId;
        }

        /// <summary>
        /// 	Saves to database.
        /// </summary>
        /// <returns>A bool indicating whether or not the profile was saved to the database successfully.</returns>
        public bool SaveToDatabase()
        {
            try
            {
                // A null manager is logged and reported as false; any exception from the database
                // update is also caught and reported as false.
                var dbManager = BWServiceLocator.Current.GetInstance<ProfilesDBManager>();
                if (dbManager != null)
                {
                    dbManager.AddOrUpdateProfileMetadata(this);
                    return true;
                }

                BWServiceLocator.Current.GetLogger<ProfileMetadata>().Error("Unable to retrieve ProfilesDBManager instance when saving profile metadata.");
            }
            catch (Exception exception)
            {
                BWServiceLocator.Current.GetLogger<ProfileMetadata>().Error("An issue occured when saving profile metadata.", exception);
            }

            return false;
        }

        /// <summary>
        /// 	Saves the specified abridged label design file and updates the database and directory.
        /// </summary>
        /// <param name="abridgedLabelDesignFile">The abridged label design file.</param>
        /// <param name="originalLabelDesignFile">The original label design file.</param>
        /// <returns>The ProfileDesignFile for the .BWP profile document.</returns>
        public ProfileDesignFile Save(LabelDesignFile abridgedLabelDesignFile, LabelDesignFile originalLabelDesignFile)
        {
            // The timestamp is set before both writes so that the database entry and the .BWP file
            // carry the same value.
            LastSavedDateTimeUTC = DateTime.UtcNow;
            // The return value is ignored, so the file is still written when the database update
            // fails.
            SaveToDatabase();
            return SaveProfileDesignFile(abridgedLabelDesignFile, originalLabelDesignFile);
        }

        /// <summary>
        /// 	Gets the profile design file.
        /// </summary>
        /// <returns>The ProfileDesignFile object.</returns>
        public ProfileDesignFile GetProfileDesignFile()
        {
            var dbManager = BWServiceLocator.Current.GetInstance<ProfilesDBManager>();
            if (dbManager == null)
            {
                throw new NullReferenceException("The ProfileDBManager could not be found.");
            }

            // Looks the file up by name, then checks the ID, so a renamed or replaced file with
            // the same name is rejected.
            var profileFileName = ProfileName + Resources.FileExtension_BWP;
            var profilePath = Path.Combine(dbManager.ProfileMetadataDirectory, profileFileName);
            if (File.Exists(profilePath))
            {
                var profileDesignFile = new ProfileDesignFile();
                // The returned object holds an open design; the caller is responsible for
                // disposing it.
                profileDesignFile.LabelDesignFile.Open(profilePath);
                if (profileDesignFile.ProfileId == ProfileId)
                {
                    return profileDesignFile;
                }
            }

            throw new FileNotFoundException("Profile at path " + profilePath + " could not be found, or the ID did not match.");
        }

        private ProfileDesignFile SaveProfileDesignFile(LabelDesignFile abridgedLabelDesignFile, LabelDesignFile originalLabelDesignFile)
        {
            var profileDesignfile = new ProfileDesignFile();

            // Unlike GetProfileDesignFile, a missing manager is not checked here and fails with a
            // NullReferenceException.
            var dbManager = BWServiceLocator.Current.GetInstance<ProfilesDBManager>();
            var profileFileName = ProfileName + Resources.FileExtension_BWP;
            var profilePath = Path.Combine(dbManager.ProfileMetadataDirectory, profileFileName);

            // Add the values to the .LBL so the .BWP/.LBP can associate with this document
            originalLabelDesignFile.AssociatedProfileId = ProfileId;
            // Uses the same timestamp as the .BWP below, so the two files can be matched by save
            // time.
            originalLabelDesignFile.AssociatedProfileLastSavedDateTime = LastSavedDateTimeUTC;

            // Save the .BWP
            profileDesignfile.LabelDesignFile = abridgedLabelDesignFile;
            profileDesignfile.ProfileId = ProfileId;
            profileDesignfile.LabelDesignFile.LastSavedDate = LastSavedDateTimeUTC;
            profileDesignfile.SaveProfileDesignFile(profilePath);

            return profileDesignfile;
        }
    }
}
