namespace TORVOVO.Common.Components.Categories
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using Properties;
    using System.Xml.Linq;
    using Link360.Common.EnumerableExtensions;

    /// <summary>
    /// Use this repository for the general purpose CategorySettings.xml - Like the settings file.
    /// </summary>
    public class CategoryRepository
    {
        private const string CATEGORY_SETTINGS = "CategorySettings.xml";
        /// <summary>
        /// The file is read once, on first access; the pair holds the resolved path (used by
        /// Commit) and the loaded document.
        /// </summary>
        private Lazy<KeyValuePair<string, XDocument>> _xml;

        /// <summary>
        /// Initializes a new instance of the <see cref="CategoryRepository" /> class.
        /// </summary>
        /// <param name="addinsCommonDataPath">The addins common data path.</param>
        public CategoryRepository(string addinsCommonDataPath)
        {
            // Only sets up the lazy load, so constructing the repository never touches the disk.
            this.SyncWithCategorySettingsFile(addinsCommonDataPath);
            this.CategoryComparer = new LambdaComparer<CategoryMetadata>(this.AreEquals);
        }

        private bool AreEquals(CategoryMetadata item, CategoryMetadata categoryMetadata)
        {
            return this.SameCategoryName(item.CategoryName, categoryMetadata.CategoryName);
        }

        private bool SameCategoryName(string categoryName1, string categoryName2)
        {
            // Null counts as empty and surrounding whitespace is ignored, so " Foo " and "foo" are
            // the same name.
            return string.Equals(Trim(categoryName1 ?? string.Empty), Trim(categoryName2 ?? string.Empty), StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Synchronizes the with category settings file.
        /// </summary>
        /// <param name="addinsCommonDataPath">The addins common data path.</param>
        public void SyncWithCategorySettingsFile(string addinsCommonDataPath)
        {
            // Replacing the Lazy drops any unsaved in-memory edits; the next access reloads from
            // the given folder.
            this._xml = new Lazy<KeyValuePair<string, XDocument>>(() =>
            {
                var path = string.Empty;
                try
                {
                    path = this.GetCommonFilePath(addinsCommonDataPath, CATEGORY_SETTINGS);
                    if (!File.Exists(path))
                    {
                        // A missing file yields an empty "Categories" root with the same path, so
                        // the first Commit creates the file there.
                        return new KeyValuePair<string, XDocument>(path, this.GetDefaultRoot());
                    }

                    return new KeyValuePair<string, XDocument>(path, XDocument.Load(path));
                }
                catch
                {
                    // Any failure, such as malformed XML or a bad path, falls back to an empty
                    // root instead of throwing; path may still be empty if combining failed. An
                    // existing file that could not be read keeps no path, so Commit leaves it as is.
                    return new KeyValuePair<string, XDocument>(File.Exists(path) ? null : path, this.GetDefaultRoot());
                }
            });
        }

        /// <summary>
        /// Finds all.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<CategoryMetadata> FindAll()
        {
            return this.GetContents();
        }

        /// <summary>
        /// Finds the by.
        /// </summary>
        /// <param name="predicate">The predicate.</param>
        /// <returns></returns>
        public IEnumerable<CategoryMetadata> FindBy(Func<CategoryMetadata, bool> predicate)
        {
            // The filter runs on each enumeration, against the document as it is then.
            return this.GetContents().Where(predicate).AsQueryable();
        }

        /// <summary>
        /// Adds the specified category metadata.
        /// </summary>
        /// <param name="categoryMetadata">The category metadata.</param>
        public void Add(CategoryMetadata categoryMetadata)
        {
// Blank names are dropped silently; no exception reaches the caller.
if (string.IsNullOrWhiteSpace(categoryMetadata.CategoryName)) return;
            var allContent = this.GetContents().ToArray();
            //ENSURE that protected named categories are not added
            if (string.Equals(categoryMetadata.CategoryName, Resources.CategoriesControl_AllCategories, StringComparison.InvariantCultureIgnoreCase))
            {
                return;
            }

            // Because GetContents already drops case-insensitive duplicates, a name matching any
            // stored entry stops here, whether that entry is default or not.
            if (this.AlreadyExists(categoryMetadata, allContent))
            {
                return;
            }
            //data validation not handled in ui
            if (this.IsNonDefaultAndDuplicated(categoryMetadata, allContent))
            {
                return;
            }


            var xml = this.GetAsXmlElement(categoryMetadata);
            // Appended straight under the root, then written by Commit, which rebuilds the whole
            // category list.
            this.GetXml().Add(xml);
            this.Commit();
        }

        private XElement GetAsXmlElement(CategoryMetadata categoryMetadata)
        {
            return new XElement("Category",
                new XAttribute("Name", Trim(categoryMetadata.CategoryName)),
                new XAttribute("EnglishValue", Trim(categoryMetadata.CategoryEnglishName)),
                new XAttribute("IsDefault", categoryMetadata.IsDefault),
                new XAttribute("UseLocalizedValue", categoryMetadata.UseLocalizedValue)
            );
        }

        private static string Trim(string value)
        {
            return (value ?? string.Empty).Trim();
        }

        private bool AlreadyExists(CategoryMetadata categoryMetadata, IEnumerable<CategoryMetadata> items)
        {
            // ReferenceEquals keeps an item from matching itself when it comes from the same list.
            return items.Any(item => !ReferenceEquals(categoryMetadata, item) && this.CategoryComparer.Equals(item, categoryMetadata));
        }

        /// <summary>
        /// Removes the specified category name.
        /// </summary>
        /// <param name="categoryName">Name of the category.</param>
        public void Remove(string categoryName)
        {
            var existings = this.GetXml().Descendants("Category").Select(item =>
            {
                return new
                {
                    item,
                    name = item.Attribute("Name"),
                };
            }).Where(a => a.name.Value.Equals(categoryName)).Select(a => a.item).ToArray();
            if (existings.Any())
            {
                foreach (var existing in existings)
                {
                    existing.Remove();
                }
            }

            // Saves even when nothing was removed, which also sanitizes and rewrites the file.
            this.Commit();
        }

        /// <summary>
        /// Gets the name of the category name by English value.
        /// </summary>
        /// <param name="englishValue">The English value.</param>
        /// <returns></returns>
        public string GetCategoryNameByEnglishValue(string englishValue)
        {
            var xmlCollection = this.GetXml().Elements("Category").Select(c =>
            {
                return new
                {
                    c,
                    xml = c.Attribute("EnglishValue")
                };
            }).Where(a =>
            {
                return a.xml != null && a.xml.Value == englishValue;
            }).Select(a =>
            {
                // Returns the Name attribute of the matched entry; null when none match.
                return a.c.Attribute("Name") != null ? a.c.Attribute("Name").Value : null;
            });
            return xmlCollection.FirstOrDefault();
        }

        /// <summary>
        /// Gets the default categories.
        /// </summary>
        /// <returns></returns>
        public List<CategoryMetadata> GetDefaultCategories()
        {
            return this.GetContents().Where((item) => item.IsDefault).ToList();
        }

        /// <summary>
        /// Determines whether [is use localized value] [the specified English name].
        /// </summary>
        /// <param name="englishName">Name of the English.</param>
        /// <returns>
        ///   <c>true</c> if [is use localized value] [the specified English name]; otherwise, <c>false</c>.
        /// </returns>
        public bool IsUseLocalizedValue(string englishName)
        {
            var xmlCollection = this.GetXml().Elements("Category").Select(c =>
            {
                return new
                {
                    c,
                    xml = c.Attribute("EnglishValue")
                };
            }).Select(a =>
            {
                return new
                {
                    category = a,
                    useLocalizedValue = a.c.Attribute("UseLocalizedValue")
                };
            }).Where(a =>
            {
                // Entries missing either attribute are skipped, and the first match wins.
                return a.category.xml != null && a.useLocalizedValue != null && a.category.xml.Value == englishName;
            }).Select(a =>
            {
                return a.category.c.Attribute("UseLocalizedValue").Value;
            }).FirstOrDefault();
            bool result;
            // Missing or unparsable values, such as "yes" or "1", read as false.
            if (bool.TryParse(xmlCollection, out result)) return result;
            return false;
        }

        /// <summary>
        /// Commits this instance.
        /// </summary>
        public void Commit()
        {
            if (this.GetXmlPath() == null) return;
            var file = new FileInfo(this.GetXmlPath());
            if (file.Directory != null && !file.Directory.Exists)
            {
                file.Directory.Create();
            }

            // Must run before Save so the written file holds only rebuilt, valid entries.
            this.SanitizeContents();

            this.GetXmlDocument().Save(file.FullName);
        }

        private void SanitizeContents()
        {
            // Materialized before the elements are removed; the query reads the live document and
            // would be empty afterwards.
            var onlyValidContents = this.GetContents().ToArray();
            var root = this.GetXml();
            root.Elements("Category").Remove();
            foreach (var content in onlyValidContents)
            {
                // Reserved and blank names found in a hand-edited file are dropped on every save.
                if (string.Equals(content.CategoryName, Resources.CategoriesControl_AllCategories, StringComparison.InvariantCultureIgnoreCase)) continue;
                if (string.IsNullOrEmpty(content.CategoryName)) continue;
                // After Distinct only first occurrences remain, so this only drops a non-default
                // entry if another entry with the same name is still in the list.
                if (this.IsNonDefaultAndDuplicated(content, onlyValidContents)) continue;
                var xml = this.GetAsXmlElement(content);
                root.Add(xml);
            }
        }

        private bool IsNonDefaultAndDuplicated(CategoryMetadata entry, IEnumerable<CategoryMetadata> onlyValidContents)
        {
            // Default entries are never treated as duplicates, so they survive sanitizing even
            // when their name repeats.
            return !entry.IsDefault && onlyValidContents.Any(item => !ReferenceEquals(entry, item) && this.SameCategoryName(item.CategoryName, entry.CategoryName));
        }

        private XDocument GetDefaultRoot()
        {
            return new XDocument(new XElement("Categories"));
        }

        private string GetCommonFilePath(string addinsCommonDataPath, string fileName)
        {
            return Path.Combine(
            addinsCommonDataPath, fileName);
        }

        /// <summary>
        /// Gets the contents.
        /// </summary>
        /// <returns></returns>
        private IEnumerable<CategoryMetadata> GetContents()
        {
            // Descendants also picks up nested Category elements, but Add and SanitizeContents
            // only write direct children of the root.
            return this.GetXml().Descendants("Category").Select(item =>
            {
                return new
                {
                    item,
                    attributes = new
                    {
                        Name = new { Xml = item.Attribute("Name"), IsValid = item.Attribute("Name") != null },
                        EnglishValue = new { Xml = item.Attribute("EnglishValue"), IsValid = item.Attribute("EnglishValue") != null },
                        IsDefault = new { Xml = item.Attribute("IsDefault"), IsValid = item.Attribute("IsDefault") != null },
                        UseLocalizedValue = new { Xml = item.Attribute("UseLocalizedValue"), IsValid = item.Attribute("UseLocalizedValue") != null },
                    }
                };
            }).Select(a => new CategoryMetadata
            {
                CategoryName = a.attributes.Name.IsValid ? Trim(a.attributes.Name.Xml.Value) : string.Empty,
                CategoryEnglishName = a.attributes.EnglishValue.IsValid ? Trim(a.attributes.EnglishValue.Xml.Value) : string.Empty,
                IsDefault = a.attributes.IsDefault.IsValid && this.ParseBoolString(a.attributes.IsDefault.Xml.Value),
                UseLocalizedValue = a.attributes.UseLocalizedValue.IsValid && this.ParseBoolString(a.attributes.UseLocalizedValue.Xml.Value)
            }).Distinct(this.CategoryComparer);
        }

        protected IEqualityComparer<CategoryMetadata> CategoryComparer { get; set; }

        private XElement GetXml()
        {
            // A new XDocument has no Root, so this branch returns null.
            if (this._xml.Value.Value == null) return (new XDocument()).Root;
            return this._xml.Value.Value.Root;
        }

        private string GetXmlPath()
        {
            return this._xml.Value.Key;
        }

        private XDocument GetXmlDocument()
        {
            return this._xml.Value.Value ?? new XDocument();
        }

        private bool ParseBoolString(string boolString)
        {
            bool isDefault;
            if (bool.TryParse(boolString, out isDefault))
                return isDefault;
            return false;
        }
    }

    public class CategoryMetadata
    {
        /// <summary>
        /// Gets or sets the name of the category.
        /// </summary>
        /// <value>
        /// The name of the category.
        /// </value>
        public string CategoryName { get; set; }

        /// <summary>
        /// Gets or sets the name of the category English.
        /// </summary>
        /// <value>
        /// The name of the category English.
        /// </value>
        public string CategoryEnglishName { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [use localized value].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [use localized value]; otherwise, <c>false</c>.
        /// </value>
        public bool UseLocalizedValue { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is default.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is default; otherwise, <c>false</c>.
        /// </value>
        public bool IsDefault { get; set; }
    }
}
