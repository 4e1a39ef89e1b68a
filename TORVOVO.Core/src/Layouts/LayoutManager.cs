using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

namespace TORVOVO.Core.Layouts
{
    /// <summary>
    /// Edits the layout XML files. Every public call reloads its file into one shared XmlDocument,
    /// so an instance must not be used by two callers at the same time.
    /// </summary>
    public class LayoutManager
    {
        #region Fields
        private XmlDocument _doc;

        private string _filePath;
        #endregion
        public LayoutManager()
        {
            _doc = new XmlDocument();
        }

        /// <summary>
        /// Uninstall step for the library file. A layout filed only under this category is removed
        /// and reported; a layout in several categories only loses this category and the matching
        /// pack link. Saves the file.
        /// </summary>
        public List<DeletedLayout> ProcessLayouts_LayoutLibrary(string layoutCategoryId, string associatedLayoutPackId, string filePath)
        {
            LoadXml(filePath);

            List<DeletedLayout> deletedLayouts = new List<DeletedLayout>();

            // Get a list of all Layout elements in the XmlDocument
            XmlNodeList allElementsList = _doc.GetElementsByTagName("Layout");

            // Iterate through all elements, starting from the last node
            for (int i = allElementsList.Count - 1; i >= 0; i--)
            {
                XmlNode node = allElementsList[i];

                // Get the category and associated pack nodes of the current layout
                XmlNodeList layoutCategoryNodes = node.SelectNodes(".//LayoutCategory");
                XmlNodeList associatedLayoutPackNodes = node.SelectNodes(".//AssociatedLayoutPack");

                // Iterate through the child nodes
                foreach (XmlNode childNode in layoutCategoryNodes)
                {
                    var id = childNode.Attributes["ID"]?.Value;
                    if (id == layoutCategoryId)
                    {
                        // The count is taken before any removal, so 1 means this category is the
                        // layout's only one.
                        if (layoutCategoryNodes.Count == 1)
                        {
                            // FileName defaults to "Unknown" so that the file deletion step still
                            // gets a path to try.
                            deletedLayouts.Add(new DeletedLayout { LayoutID = node.Attributes["ID"]?.Value, FileName = node.Attributes["FileName"]?.Value ?? "Unknown" });

                            // Remove layout node
                            node.ParentNode.RemoveChild(node);
                        }
                        else
                        {
                            // Remove the LayoutCategory node.
                            childNode.ParentNode.RemoveChild(childNode);

                            // Remove the AssociatedLayoutPack with matching ID
                            foreach (XmlNode associatedChildNode in associatedLayoutPackNodes)
                            {
                                var associatedPackId = associatedChildNode.Attributes["ID"]?.Value;
                                if (associatedPackId == associatedLayoutPackId)
                                {
                                    associatedChildNode.ParentNode.RemoveChild(associatedChildNode);

                                    // Break after removing the node from the list
                                    break;
                                }
                            }
                        }

                        // Break out of the loop after processing the child nodes
                        break;
                    }
                }
            }

            SaveXml(filePath);

            return deletedLayouts;
        }

        /// <summary>
        /// Read-only version of the scan above: lists every layout under the category, whatever
        /// other categories it has, and does not save.
        /// </summary>
        public List<DeletedLayout> GetLayoutFilesAssociatedWithID_LayoutLibrary(string layoutCategoryId, string filePath)
        {
            LoadXml(filePath);
            List<DeletedLayout> deletedList = new List<DeletedLayout>();
            // Get a list of all Layout elements in the XmlDocument
            XmlNodeList allElementsList = _doc.GetElementsByTagName("Layout");

            // Iterate through all elements, starting from the last node
            for (int i = allElementsList.Count - 1; i >= 0; i--)
            {
                XmlNode node = allElementsList[i];

                // Get the category nodes of the current layout
                XmlNodeList layoutCategoryNodes = node.SelectNodes(".//LayoutCategory");

                // Iterate through the child nodes
                foreach (XmlNode childNode in layoutCategoryNodes)
                {
                    var id = childNode.Attributes["ID"]?.Value;
                    if (id == layoutCategoryId)
                    {
                        var fileName = node.Attributes["FileName"]?.Value ?? "Unknown";
                        deletedList.Add(new DeletedLayout { LayoutID = node.Attributes["ID"]?.Value, FileName = fileName });
                        // Break out of the loop after processing the child nodes
                        break;
                    }
                }
            }

            return deletedList;
        }

        // Removes the layout category and returns its associated layout pack ID.
        public string ProcessLayouts_LayoutLibrary_LayoutPackId(string id, string filePath)
        {
            LoadXml(filePath);

            // Figure out which node to remove, by getting every node containing an attribute ID.
            XmlElement root = _doc.DocumentElement;


            string AssociatedLayoutPackId = null;
            foreach (XmlNode node in root.ChildNodes)
            {
                if (node.Name == "LayoutCategories")
                {
                    foreach (XmlNode inner in node.ChildNodes)
                    {
                        if (inner.Attributes != null && inner.Attributes["ID"]?.Value == id)
                        {
                            if (inner.Attributes != null && inner.Attributes["AssociatedLayoutPackId"]?.Value != null)
                            {
                                AssociatedLayoutPackId = inner.Attributes["AssociatedLayoutPackId"]?.Value;
                            }
                            node.RemoveChild(inner);
                            // The break is needed because removing the node during foreach would
                            // break the enumeration.
                            break;
                        }
                    }
                }
            }


            SaveXml(filePath);

            return AssociatedLayoutPackId;
        }

        /// <summary>
        /// Reverse lookup: returns the ID of the first category linked to the pack, or null.
        /// Nothing is saved.
        /// </summary>
        public string GetPackIdFromLayoutPackId(string layoutPackId, string filePath)
        {
            LoadXml(filePath);

            XmlElement root = _doc.DocumentElement;
            string packId = null;

            foreach (XmlNode node in root.ChildNodes)
            {
                if (node.Name == "LayoutCategories")
                {
                    foreach (XmlNode inner in node.ChildNodes)
                    {
                        if (inner.Attributes != null && inner.Attributes["AssociatedLayoutPackId"]?.Value == layoutPackId)
                        {
                            if (inner.Attributes != null && inner.Attributes["ID"]?.Value != null)
                            {
                                packId = inner.Attributes["ID"]?.Value;
                            }
                            break;
                        }
                    }
                }
            }

            return packId;
        }

        /// <summary>
        /// Removes the first entry whose LayoutPackId matches, then saves. The file is rewritten
        /// even when nothing matched.
        /// </summary>
        public void ProcessLayouts_InstalledLayoutPacksInfo(string layoutPackId, string filePath)
        {
            LoadXml(filePath);

            // Figure out which node to remove, by getting every node containing an attribute ID.
            XmlElement root = _doc.DocumentElement;
            foreach (XmlNode node in root.ChildNodes)
            {
                // Retrieve the value of the "LayoutPackId" attribute.
                XmlAttribute ID = node.Attributes["LayoutPackId"];
                if (ID != null && ID.Value == layoutPackId)
                {
                    // Delete this node.
                    _doc.DocumentElement.RemoveChild(node);
                    break;
                }
            }

            SaveXml(filePath);

        }

        /// <summary>
        /// Removes every Translations element for each deleted layout. A null LayoutID matches
        /// elements that have an empty LayoutId.
        /// </summary>
        public void ProcessLayouts_LayoutTranslations(List<DeletedLayout> deletedLayouts, string filePath)
        {
            LoadXml(filePath);
            XmlElement root = _doc.DocumentElement;

            if (root != null)
            {
                foreach (var layout in deletedLayouts)
                {
                    // Select the Translations nodes with the specified LayoutId attribute
                    List<XmlNode> translationNodes = root.SelectNodes("//Translations").Cast<XmlNode>()
                        .Where(n => n.Attributes?["LayoutId"]?.Value == (layout.LayoutID ?? string.Empty)).ToList();

                    foreach (XmlNode node in translationNodes)
                    {
                        // Remove the selected Translation node from its parent
                        if (node.ParentNode != null)
                        {
                            node.ParentNode.RemoveChild(node);
                        }
                    }
                }

                SaveXml(filePath);
            }
        }

        /// <summary>
        /// Removes every Layout element whose ID matches a listed layout and saves. A missing root
        /// means no save.
        /// </summary>
        public void RemoveFilesFromLayoutLibrary(List<DeletedLayout> layouts, string filePath)
        {
            LoadXml(filePath);
            var root = _doc.DocumentElement;

            if (root != null)
            {
                foreach (var layout in layouts)
                {
                    // Select the Layout nodes with the specified LayoutId attribute
                    List<XmlNode> layoutNodes = root.SelectNodes("//Layout").Cast<XmlNode>()
                        .Where(n => n.Attributes?["ID"]?.Value == (layout.LayoutID ?? string.Empty)).ToList();

                    foreach (XmlNode node in layoutNodes)
                    {
                        // Remove the selected Layout node from its parent.
                        if (node.ParentNode != null)
                        {
                            node.ParentNode.RemoveChild(node);
                        }
                    }
                }
                SaveXml(filePath);
            }
        }

        /// <summary>
        /// Removes the first match for each deleted layout from the recent-layouts file. Removed
        /// nodes remain in the node list, but they are detached, so removing them again does
        /// nothing.
        /// </summary>
        public void ProcessLayouts_RecentLayoutLibrary(List<DeletedLayout> deletedLayouts, string filePath)
        {
            LoadXml(filePath);

            // Figure out which node to remove, by getting every node containing an attribute ID.
            XmlElement root = _doc.DocumentElement;

            if (root != null)
            {
                // Select the Layouts nodes
                List<XmlNode> layoutNodes = root.SelectNodes("//Layouts/Layout").Cast<XmlNode>().ToList();

                foreach (var layout in deletedLayouts)
                {
                    foreach (XmlNode node in layoutNodes)
                    {
                        if (node.Attributes["ID"]?.Value == layout.LayoutID)
                        {
                            // Remove the selected Layout node from its parent.
                            node.ParentNode?.RemoveChild(node);
                            break;
                        }
                    }
                }

                SaveXml(filePath);
            }

        }

        /// <summary>
        /// Deletes each layout's file from the folder. Any failure, for example "Unknown" or a
        /// locked file, is ignored so the rest still run.
        /// </summary>
        public void ProcessLayoutVELMENIXFiles_LayoutLibraryFolder(List<DeletedLayout> deletedLayouts, string path)
        {

            // Check if the directory exists
            if (Directory.Exists(path))
            {
                foreach (var item in deletedLayouts)
                {
                    // Build the full path of the file
                    string filePath = Path.Combine(path, item.FileName);

                    try
                    {
                        // Delete the .velmenix file
                        File.Delete(filePath);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// An empty or nonexistent path leaves the previous path in place, so the call reloads
        /// whatever file was last used. On the first call this throws.
        /// </summary>
        private void LoadXml(string filePath)
        {
            // Only set the file path if it is provided.
            // Otherwise, the file path in _filePath will be used.
            if (!string.IsNullOrEmpty(filePath) && File.Exists(filePath))
            {
                _filePath = filePath;
            }

            _doc.Load(_filePath);
        }

        /// <summary>
        /// Same rule as LoadXml, so a save goes to the file that was just loaded unless a valid new
        /// path is given.
        /// </summary>
        private void SaveXml(string filePath)
        {
            if (!string.IsNullOrEmpty(filePath) && File.Exists(filePath))
            {
                _filePath = filePath;
            }

            _doc.Save(_filePath);
        }
    }
}
