using System;
using System.IO;
using System.Xml.Linq;

namespace TORVOVO.Common.Components
{
    /// <summary>
    /// Utility for setting and retrieving printer names and driver names
    /// associated with a particular Windows File path containing a label file.
    /// Once a mapping has been stored, whenever the user select the label in
    /// the same file path, the printer will automatically get set to what was
    /// previously selected by the user.
    /// </summary>
    public static class PrinterNameMappingUtility
    {
        //
        // XML Element Name Strings
        //
        static string MappingElementName = @"Mapping";
        static string MappingsCollectionElementName = @"MappingsCollection";
        static string MappingsElementName = @"Mappings";

        //
        // XML Element Attribute Name Strings
        static string PrinterNameAttributeName = @"PrinterName";
        static string DriverNameAttributeName = @"DriverName";
        static string LabelFilenameAttributeName = @"LabelFilename";
        static string VersionAttributeName = @"Version";
        static string GuidVersionAttributeName = @"GuidVersion";

        //
        // XML Element String Constants
        // 

        static string ForFolderNameElementName = @"ForFolderName";

        //
        // Mapping Cache
        static int LRU_LENGTH = 1000; // used to just truncate cache to keep file size smaller

        //
        // Return Codes for methods
        //
        public enum ErrorCode
        {
            None, // success

            // the following indicate a "not found" problem
            FileNotFound,
            MappingsNotFound,
            MappingNotFound,

            // error codes
            Read,
            Write,

            Corrupt
        };

        public static readonly string DefaultMappingFileName = "PrinterMappings.xml";

        public static Guid GuidVersion { get; set; }

        /// <summary>
        /// Null means the shared default file; an existing directory gets the default file name
        /// appended; anything else is taken as the full file path.
        /// </summary>
        private static string GetMappingFilePath(string mapping_file_path)
        {
            if (mapping_file_path == null)
            {
                return Path.Combine(ApplicationBase.EnvironmentForSingleton.AddinsCommonDataPath, DefaultMappingFileName);
            }
            else
            {
                if (Directory.Exists(mapping_file_path))
                {
                    return Path.Combine(mapping_file_path, DefaultMappingFileName);
                }
                else
                {
                    return mapping_file_path;
                }
            }
        }

        private static string GetTempPath(string mapping_file_path)
        {
            // A fresh GUID per save keeps concurrent writers from sharing one temp file.
            return mapping_file_path + "." + Guid.NewGuid().ToString() + ".bak";
        }

        private static ErrorCode CreateDefaultMappingFile(string mapping_file_path = null)
        {
            // create the default mapping file (has no mappings)
            XElement root = new XElement(
                                MappingsCollectionElementName,
                                    new XAttribute(VersionAttributeName, "1"),
                                    new XAttribute(GuidVersionAttributeName, Guid.NewGuid().ToString()));

            // While a cache scope is open the new root becomes the cached document so later
            // lookups see it.
            if (PrinterNameMappingUtilityCache.CacheCounter != 0)
            {
                PrinterNameMappingUtilityCache.Root = root;
                PrinterNameMappingUtilityCache.FilePath = mapping_file_path;
            }

            // save it out
            return Save(root, mapping_file_path);
        }

        internal static ErrorCode Save(XElement root, string mapping_file_path = null)
        {
            // Inside a cache scope nothing is written; the change is only flagged and saved when
            // the last scope is disposed.
            if (PrinterNameMappingUtilityCache.CacheCounter != 0)
            {
                PrinterNameMappingUtilityCache.IsDirty = true;
                return ErrorCode.None;
            }

            string tempPath = null;

            try
            {
                mapping_file_path = GetMappingFilePath(mapping_file_path);
                tempPath = GetTempPath(mapping_file_path);

                //
                // Save out the mapping file with changes (do a replace to a temp file then rename) since that's
                // what Windows recommends
                try
                {
                    // A new GuidVersion on every save lets readers of GetGuidVersion detect that
                    // the file changed.
                    root.SetAttributeValue(GuidVersionAttributeName, Guid.NewGuid().ToString());
                    root.Save(tempPath);
                }
                catch
                {
                    return ErrorCode.Write;
                }

                try
                {
                    if (File.Exists(mapping_file_path))
                    {
                        // Replace over an existing file keeps the swap close to atomic; Move is
                        // used only when no target exists yet.
                        File.Replace(tempPath, mapping_file_path, null);
                    }
                    else
                    {
                        File.Move(tempPath, mapping_file_path);
                    }
                }
                catch
                {
                    return ErrorCode.Write;
                }

                PrinterNameMappingUtilityCache.IsDirty = false;

                return ErrorCode.None; // success
            }
            finally
            {
                //
                // Cleanup - clean up the temp file if still there
                //
                try
                {
                    // Runs on every exit, including write failures, so a leftover temp file is
                    // removed when possible.
                    if (File.Exists(tempPath))
                    {
                        File.Delete(tempPath);
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// Folder names are trimmed, upper-cased invariantly and stripped of one trailing
        /// backslash, e.g. " c:\Labels\ " becomes "C:\LABELS".
        /// </summary>
        private static string MakeCanonicalFolderName(string folder_name)
        {
            if (String.IsNullOrEmpty(folder_name))
            {
                return folder_name;
            }

            folder_name = folder_name.Trim().ToUpperInvariant();
            if (folder_name[folder_name.Length - 1] == '\\')
            {
                folder_name = folder_name.Substring(0, folder_name.Length - 1);
            }
            return folder_name;
        }

        /// <summary>
        /// A missing attribute yields null rather than an exception.
        /// </summary>
        private static string GetAttributeValue(XElement element, string name)
        {
            try
            {
                return element.Attribute(name).Value;
            }
            catch
            {
                return null;
            }
        }

        //
        // Returns guid version of the mapping file or guid.empty if not found
        //
        public static Guid GetGuidVersion()
        {
            string mapping_file_path = GetMappingFilePath(null);

            if (!File.Exists(mapping_file_path))
            {
                return Guid.Empty;
            }

            string guid_version_text = GetAttributeValue(XElement.Load(mapping_file_path), GuidVersionAttributeName);
            if (String.IsNullOrEmpty(guid_version_text))
            {
                return Guid.Empty;
            }

            // Throws if the stored text is not a valid GUID.
            return new Guid(guid_version_text);
        }

        //
        // Create or replace printer and driver name for the mapping
        //
        public static ErrorCode UpdateMapping(
                                        string folder_name,
                                        string label_filename,
                                        string printer_name,
                                        string driver_name,
                                        string mapping_file_path = null)
        {
            if (mapping_file_path == null)
            {
                mapping_file_path = GetMappingFilePath(mapping_file_path);
            }

            // first find out if mapping exists and if so nothing to do but return success
            PrinterNameMappingModel mapping_model;
            XElement mapping_node;
            XElement mappings_node;
            XElement root;

            ErrorCode result = LookupMapping(folder_name, label_filename, out mapping_model, out root, out mappings_node, out mapping_node, mapping_file_path);

            // already set as desired, return success
            if ((result == ErrorCode.None) && (mapping_model.PrinterName == printer_name) && (mapping_model.DriverName == driver_name))
            {
                return ErrorCode.None;
            }

            // known error return it
            if (result > ErrorCode.MappingNotFound)
            {
                return result;
            }

            // file not present, create default one
            if (result == ErrorCode.FileNotFound)
            {
                result = CreateDefaultMappingFile(mapping_file_path);

                if (result != ErrorCode.None)
                {
                    return result;
                }

                // Re-read after creation so root is set for adding the folder node below.
                result = RetrieveAllMappings(out root, mapping_file_path);
                if (result != ErrorCode.None)
                {
                    return result;
                }

                result = ErrorCode.MappingsNotFound;
            }

            if (result == ErrorCode.MappingsNotFound)
            {
                // Stores the canonical folder name so LookupMapping's comparison finds it again.
                mappings_node = new XElement(MappingsElementName, new XAttribute(ForFolderNameElementName, MakeCanonicalFolderName(folder_name)));
                root.Add(mappings_node);
                result = ErrorCode.MappingNotFound;
            }

            if (result == ErrorCode.MappingNotFound)
            {
                // truncate the oldest
                var mappings_elements = mappings_node.Elements(MappingElementName);
                int mapping_no = 0;
                System.Collections.Generic.List<XElement> to_remove = null;

                foreach (var mappings_element in mappings_elements)
                {
                    mapping_no++;

                    // Existing entries past LRU_LENGTH are removed before the new one goes first,
                    // so at most LRU_LENGTH + 1 remain.
                    if (mapping_no > LRU_LENGTH) // truncate right before inserting new mapping
                    {
                        if (to_remove == null)
                        {
                            to_remove = new System.Collections.Generic.List<XElement>();
                        }

                        to_remove.Add(mappings_element);
                    }
                }

                if (to_remove != null)
                {
                    foreach (XElement mappings_node_to_remove in to_remove)
                    {
                        mappings_node_to_remove.Remove();
                    }
                }

                // Null printer or driver names are stored as empty strings.
                mapping_node = new XElement(MappingElementName,
                                    new XAttribute(LabelFilenameAttributeName, label_filename),
                                    new XAttribute(PrinterNameAttributeName, printer_name ?? String.Empty),
                                    new XAttribute(DriverNameAttributeName, driver_name ?? String.Empty));

                // Newest first: position in the list is the recency order used for truncation.
                mappings_node.AddFirst(mapping_node);
                result = ErrorCode.None;
            }
            else
            {
                //
                // Move to the top of mappings
                //
                mapping_node.Remove();
                mappings_node.AddFirst(mapping_node);

                //
                // Update driver and printer
                //
                mapping_node.SetAttributeValue(PrinterNameAttributeName, printer_name ?? String.Empty);

                mapping_node.SetAttributeValue(DriverNameAttributeName, driver_name ?? String.Empty);
            }

            if (result == ErrorCode.None)
            {
                result = Save(root, mapping_file_path);
            }

            return result;
        }

        //
        // Remove the printer and driver name that are associated with the mapping
        //
        public static ErrorCode RemoveMapping(string folder_name, string label_filename, string mapping_file_path = null)
        {
            if (mapping_file_path == null)
            {
                mapping_file_path = GetMappingFilePath(mapping_file_path);
            }

            // first find the mapping
            PrinterNameMappingModel mapping_model;
            XElement mapping_node;
            XElement mappings_node;
            XElement root;

            ErrorCode result = LookupMapping(folder_name, label_filename, out mapping_model, out root, out mappings_node, out mapping_node, mapping_file_path);

            // Any not-found result is returned as is; nothing is saved.
            if (result != ErrorCode.None)
            {
                return result;
            }

            mapping_node.Remove();
            result = Save(root, mapping_file_path);
            return result;
        }

        //
        // Look up the printer and driver name associated with the specified file path to the label
        //
        public static ErrorCode LookupFileMapping(string label_file_path, out PrinterNameMappingModel model, string mapping_file_path = null)
        {
            model = null;

            // Blank paths and paths without a file name return None with a null model, which is
            // not the same as a found mapping.
            if (String.IsNullOrWhiteSpace(label_file_path))
            {
                return ErrorCode.None;
            }

            string folder_name = Path.GetDirectoryName(label_file_path);
            string label_filename = Path.GetFileName(label_file_path);

            // no need to proceed if there is no file name
            if (String.IsNullOrWhiteSpace(label_filename))
            {
                return ErrorCode.None;
            }

            return LookupMapping(folder_name, label_filename, out model, mapping_file_path);
        }

        public static ErrorCode RemoveFileMapping(string label_file_path, string mapping_file_path = null)
        {
            if (String.IsNullOrWhiteSpace(label_file_path))
            {
                return ErrorCode.None;
            }

            string folder_name = Path.GetDirectoryName(label_file_path);
            string label_filename = Path.GetFileName(label_file_path);

            // no need to proceed if there is no file name
            if (String.IsNullOrWhiteSpace(label_filename))
            {
                return ErrorCode.None;
            }

            return RemoveMapping(folder_name, label_filename, mapping_file_path);
        }

        //
        // Create or replace printer and driver name for file path of the label
        //
        public static ErrorCode UpdateFileMapping(
                                        string label_file_path,
                                        string printer_name,
                                        string driver_name,
                                        string mapping_file_path = null)
        {
            if (String.IsNullOrWhiteSpace(label_file_path))
            {
                return ErrorCode.None;
            }

            string folder_name = Path.GetDirectoryName(label_file_path);
            string label_filename = Path.GetFileName(label_file_path);

            // no need to proceed if there is no file name
            if (String.IsNullOrWhiteSpace(label_filename))
            {
                return ErrorCode.None;
            }

            return UpdateMapping(folder_name, label_filename, printer_name, driver_name, mapping_file_path);
        }

        //
        // Look up the printer and driver name associated with the specified folder path and label filename
        //
        public static ErrorCode LookupMapping(string folder_name, string label_filename, out PrinterNameMappingModel model, string mapping_file_path = null)
        {
            XElement root;
            XElement mappings_node;
            XElement mapping_node;

            return LookupMapping(folder_name, label_filename, out model, out root, out mappings_node, out mapping_node, mapping_file_path);
        }

        //
        // Look up the printer and driver name associated with the specified folder path and label filename
        //
        public static ErrorCode LookupMapping(string folder_name, string label_filename, out PrinterNameMappingModel model, out XElement root, out XElement mappings_node, out XElement mapping_node, string mapping_file_path = null)
        {
            model = null;
            root = null;
            mappings_node = null;
            mapping_node = null;
            // Folders match after canonicalisation; label file names match ignoring case.
            folder_name = MakeCanonicalFolderName(folder_name);
            mapping_file_path = GetMappingFilePath(mapping_file_path);

            ErrorCode result = RetrieveAllMappings(out root, mapping_file_path);
            if (result != ErrorCode.None)
            {
                return result;
            }

            // corrupt - didn't find collection element as root
            if (root.Name != MappingsCollectionElementName)
            {
                return ErrorCode.Corrupt;
            }

            // find if there is a mapping for the folder first
            XElement current_mappings_node = null;
            foreach (var mappings_element in root.Elements(MappingsElementName))
            {
                if (MakeCanonicalFolderName(GetAttributeValue(mappings_element, ForFolderNameElementName)) == folder_name)
                {
                    current_mappings_node = mappings_element;
                    break;
                }
            }

            if (current_mappings_node == null)
            {
                return ErrorCode.MappingsNotFound;
            }

            mappings_node = current_mappings_node;

            XElement current_mapping_node = null;
            int mapping_no = 0;
            foreach (var mapping_element in current_mappings_node.Elements(MappingElementName))
            {
                if (String.Compare(GetAttributeValue(mapping_element, LabelFilenameAttributeName), label_filename, true) == 0)
                {
                    current_mapping_node = mapping_element;
                    break;
                }

                mapping_no++;
            }

            // no element to mapping
            if (current_mapping_node == null)
            {
                return ErrorCode.MappingNotFound;
            }

            //
            // If the mapping node is not the beginning move it to the top of mappings
            //
            if (mapping_no != 0)
            {
                current_mapping_node.Remove();
                current_mappings_node.AddFirst(current_mapping_node);
            }

            //
            // Save in case the order of the mappings has been updated
            //
            if (mapping_no != 0)
            {
                Save(root, mapping_file_path);
            }

            //
            // Return the model
            //
            model = PrinterNameMappingModel.Create(
                        folder_name,
                        GetAttributeValue(current_mapping_node, LabelFilenameAttributeName),
                        GetAttributeValue(current_mapping_node, DriverNameAttributeName),
                        GetAttributeValue(current_mapping_node, PrinterNameAttributeName));

            mapping_node = current_mapping_node;

            return ErrorCode.None;
        }

        private static ErrorCode RetrieveAllMappings(out XElement root, string mapping_file_path = null)
        {
            root = null;

            // Inside a cache scope the cached root is reused, even if it was loaded from a
            // different mapping file path.
            if ((PrinterNameMappingUtilityCache.CacheCounter != 0) && (PrinterNameMappingUtilityCache.Root != null))
            {
                root = PrinterNameMappingUtilityCache.Root;
                return ErrorCode.None;
            }

            mapping_file_path = GetMappingFilePath(mapping_file_path);

            try
            {
                if (!File.Exists(mapping_file_path))
                {
                    return ErrorCode.FileNotFound;
                }
            }
            catch
            {
                return ErrorCode.Read;
            }

            try
            {
                root = XElement.Load(mapping_file_path);
            }
            catch
            {
                return ErrorCode.Read;
            }

            if (PrinterNameMappingUtilityCache.CacheCounter != 0)
            {
                PrinterNameMappingUtilityCache.Root = root;
                PrinterNameMappingUtilityCache.FilePath = mapping_file_path;
            }

            // not corrupt we retrieve it - we check contents later

            return ErrorCode.None;
        }
    }
}
