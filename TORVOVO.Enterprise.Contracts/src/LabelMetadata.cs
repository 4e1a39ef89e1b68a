using System;
using JetBrains.Annotations;

namespace TORVOVO.Enterprise.Contracts
{
    [PublicAPI, Serializable]
    public class LabelMetadata
    {
        /// <summary>
        /// Directory paths use backslashes and always start and end with one.
        /// </summary>
        private const string RootDirectory = "\\";
        private const string DirectorySeparator = "\\";

        /// <summary>
        /// New labels start in the root directory under tree node 1, stamped with the current UTC
        /// time.
        /// </summary>
        public LabelMetadata()
        {
            DirectoryName = RootDirectory;
            ParentTreeNodeId = 1;
            ModifiedUtc = DateTime.UtcNow;
            CreatedUtc = DateTime.UtcNow;
        }

        /// <summary>
        /// The unique id of the label
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// The unique id of the label on VELMENIX Enterprise Server
        /// </summary>
        public string InternalLabelId { get; set; }

        /// <summary>
        /// The unique id of the label's thumbnail on VELMENIX Enterprise Server
        /// </summary>
        public string InternalThumbnailId { get; set; }

        /// <summary>
        /// The full file name.
        /// </summary>
        public string FullName
        {
            // The getter also normalizes DirectoryName in place, for example "labels" becomes
            // "\labels\" and FullName becomes "\labels\Tag.bw8". It returns null if Name or
            // FileExtension is blank.
            get
            {
                if (!string.IsNullOrWhiteSpace(Name) && !string.IsNullOrWhiteSpace(FileExtension))
                {
                    if (string.IsNullOrWhiteSpace(DirectoryName)) DirectoryName = RootDirectory;
                    if (!DirectoryName.StartsWith(RootDirectory)) DirectoryName = RootDirectory + DirectoryName;
                    if (!DirectoryName.EndsWith(DirectorySeparator)) DirectoryName = DirectoryName + DirectorySeparator;
                    // FileExtension is appended as given, so it has to include its leading dot.
                    return DirectoryName + Name + FileExtension;
                }
                return null;
            }
        }

        /// <summary>
        /// The label's name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The file extension of the label's template file.
        /// </summary>
        public string FileExtension { get; set; }

        /// <summary>
        /// The file directory of the label's template file.
        /// </summary>
        public string DirectoryName { get; set; }

        /// <summary>
        /// The file length in bytes of the file
        /// </summary>
        public long LabelFileLengthInBytes { get; set; }

        /// <summary>
        /// The label's thumbnail image *.PNG
        /// </summary>       
        public string ThumbnailUrl { get; set; }

        /// <summary>
        /// The name of the application that deployed this label in Velmenix Enterprise Server.
        /// </summary>
        public string AppName { get; set; }

        /// <summary>
        /// The label's category, similar to a 'tag'
        /// </summary>     	
        public string Category { get; set; }

        /// <summary>
        /// The label's classification. A 'Classifications' resource type must exist for the caller to have access to
        /// write the label.
        /// </summary>     	
        public string Classification { get; set; }

        /// <summary>
        /// The label's author's email address.
        /// </summary>     
        public string Author { get; set; }

        /// <summary>
        /// Free text containing keywords of the label
        /// </summary> 
        public string Keywords { get; set; }

        /// <summary>
        /// Site name
        /// </summary> 
        public string Site { get; set; }

        /// <summary>
        /// Area name
        /// </summary>     
        public string Area { get; set; }

        /// <summary>
        /// Equipment name
        /// </summary>     
        public string Equipment { get; set; }

        /// <summary>
        /// Part number id, sku, etc...
        /// </summary>     
        public string PartId { get; set; }

        /// <summary>
        /// The printer model name
        /// </summary>
        public string PrinterName { get; set; }

        /// <summary>
        /// The marking kit driver name
        /// </summary>
        public string PrinterDriverName { get; set; }

        /// <summary>
        /// The parent tree node for this label
        /// </summary>   
        public long ParentTreeNodeId { get; set; }

        /// <summary>
        /// The user id of the person who updated the label (email)
        /// </summary>   
        public string UserId { get; set; }

        /// <summary>
        /// The last date this label was updated
        /// </summary> 
        public DateTime ModifiedUtc { get; set; }

        /// <summary>
        /// The creation date of this label
        /// </summary> 
        public DateTime CreatedUtc { get; set; }
    }
}
