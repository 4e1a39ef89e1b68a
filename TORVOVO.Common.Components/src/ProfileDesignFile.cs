using System;
using System.Linq;
using System.IO;
using TORVOVO.Core;

namespace TORVOVO.Common.Components
{
    /// <summary>
    ///     A class for handling profile designs (.LBL designs paired with .BWP profile containers).
    /// </summary>
    public class ProfileDesignFile : IDisposable
    {
        /// <summary>
        /// Header key under which the profile GUID is stored as text; changing it makes existing
        /// files read back as having no profile.
        /// </summary>
        private const string HeaderKeyProfileIdentifier = "ProfileIdentifier";

        /// <summary>
        ///     The ID the file associated with the profile.
        /// </summary>
        public Guid ProfileId
        {
            get
            {
                // Stays Guid.Empty when the key is missing or the text does not parse, so a
                // malformed header reads as "no profile" rather than throwing.
                var profileId = Guid.Empty;

                if (LabelDesignFile.HeaderData.ContainsKey(HeaderKeyProfileIdentifier))
                {
                    Guid.TryParse(LabelDesignFile.HeaderData[HeaderKeyProfileIdentifier], out profileId);
                }

                return profileId;
            }

            // Writes the GUID in its default "D" format, which Guid.TryParse in the getter
            // accepts.
            set { LabelDesignFile.HeaderData[HeaderKeyProfileIdentifier] = value.ToString(); }
        }

        /// <summary>
        ///     The label design file associated.
        /// </summary>
        public LabelDesignFile LabelDesignFile { get; set; }

        /// <summary>
        ///     Default constructor for ProfileDesignFile.
        /// </summary>
        public ProfileDesignFile()
        {
            // Starts with an empty design so ProfileId and IsValidProfile can be called before any
            // file is opened.
            LabelDesignFile = new LabelDesignFile(false);
        }

        /// <summary>
        /// 	Determines whether this profile is valid.
        /// </summary>
        /// <returns>A bool indicating whether or not the profile ID is valid.</returns>
        public bool IsValidProfile()
        {
            return ProfileId != Guid.Empty;
        }

        /// <summary>
        /// 	Opens the file header data from the file path.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        public void OpenLabelDesignFileHeaderDataFromFile(string filePath)
        {
            try
            {
                // A missing file leaves the header empty, so ProfileId reads Guid.Empty and
                // IsValidProfile returns false.
                if (!File.Exists(filePath))
                {
                    return;
                }

                LabelDesignFile.FilePath = filePath;

                // FileShare.ReadWrite lets the header be read while another process holds the file
                // open for writing.
                using (var designFileStream = new FileStream(LabelDesignFile.FilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    LabelDesignFile.OpenHeaderData(designFileStream, false);
                }
            }
            catch (Exception exception)
            {
                var logger = BWServiceLocator.Current.GetLogger<ProfileDesignFile>();
                logger.Error("An error occured when opening the LabelDesignFile header from the filepath " + filePath + ".", exception);
            }
        }

        /// <summary>
        /// 	Saves the profile design file.
        /// </summary>
        /// <param name="profilePath">The path.</param>
        public void SaveProfileDesignFile(string profilePath)
        {
            try
            {
                // Failures are logged and then rethrown, so callers learn when the save did not
                // succeed.
                LabelDesignFile.SaveContent(profilePath);
            }
            catch (Exception exception)
            {
                var logger = BWServiceLocator.Current.GetLogger<ProfileDesignFile>();
                logger.Error("An error occured when saving the ProfileDesignFile header from the filepath " + profilePath + ".", exception);
                throw;
            }
        }

        public void Dispose()
        {
            LabelDesignFile.Dispose();
        }
    }
}
