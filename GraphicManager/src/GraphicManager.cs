/*
 * Loads an XML catalog of graphics into a tree of graphic types, categories, subcategories and
 * files, then answers queries over that tree: display names keyed by id, file names filtered by
 * regulatory standard and keyword, and reverse lookups from a file name. Most queries first find a
 * graphic type by exact name and a category by id, then walk its subcategories; when either is
 * missing they return an empty result instead of throwing. All queries share
 * CurrentGraphicFileBase, which LoadMetadata replaces. Several queries also change it: they give a
 * new Guid to any empty id and rebuild each file's KeywordsList. Keyword filters therefore depend
 * on CreateGraphicKeywordList having run for that subcategory first.
 */
namespace GraphicManager
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Xml.Serialization;
    /// <summary>
    /// Holds the loaded catalog and the translation helper used for every display name and keyword,
    /// so results follow the culture chosen at construction.
    /// </summary>
    public class ManageGraphics
    {
        public GraphicTranslationHelper GraphicTranslationHelper { get; }
        /// <summary>
        /// Starts as a freshly constructed GraphicFileBase and is swapped as a whole by
        /// LoadMetadata; the id and keyword changes made by queries live on this instance until the
        /// next load.
        /// </summary>
        public GraphicFileBase CurrentGraphicFileBase { get; private set; }
        public ManageGraphics(CultureInfo cultureInfo = null)
        {
            // The culture argument, null included, is passed on unchanged; the helper's
            // CurrentCulture.Name later selects localized category names.
            GraphicTranslationHelper = new GraphicTranslationHelper(cultureInfo);
            CurrentGraphicFileBase = new GraphicFileBase();
        }
        /// <summary>
        /// Replaces the whole catalog from an XML stream; the stream is neither closed nor rewound
        /// here, so the caller owns it and must position it at the start.
        /// </summary>
        public void LoadMetadata(Stream xmlStream)
        {
            var mySerializer = new XmlSerializer(typeof(GraphicFileBase));
            // Assignment happens only after deserialization succeeds, so malformed XML throws and
            // the previously loaded catalog stays in place.
            CurrentGraphicFileBase = (GraphicFileBase)mySerializer.Deserialize(xmlStream);
        }
        /// <summary>
        /// Returns false only when the exact file name, compared case-sensitively, occurs under
        /// some type not named "Color". A file found only under "Color", or not found anywhere,
        /// yields true, so unknown names count as color.
        /// </summary>
        public bool GetIsGraphicColor(string fileName)
        {
            foreach (var graphicType in CurrentGraphicFileBase.GraphicTypeList)
            {
                if (graphicType.GraphicTypeName != "Color")
                {
                    foreach (var graphicCategory in graphicType.CategoryList)
                    {
                        foreach (var graphicSubCategory in graphicCategory.SubCategoryList)
                        {
                            foreach (var graphicFile in graphicSubCategory.FilesList)
                            {
                                if (graphicFile.FileName == fileName)
                                {
                                    return false;
                                }
                            }
                        }
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Maps each subcategory id of one category to its display name, with hidden subcategories
        /// included.
        /// </summary>
        public Dictionary<Guid, string> GetSubCategories(string graphicTypeName, Guid categoryId)
        {
            var returnValue = new Dictionary<Guid, string>();
            var graphicType = CurrentGraphicFileBase.GraphicTypeList.FirstOrDefault(gt => gt.GraphicTypeName == graphicTypeName);
            if (graphicType == null)
            {
                return returnValue;
            }
            var graphicCategory = graphicType.CategoryList.FirstOrDefault(gc => gc.CategoryId == categoryId);
            if (graphicCategory == null)
            {
                return returnValue;
            }
            foreach (var subcategory in graphicCategory.SubCategoryList)
            {
                // An empty id is replaced in the stored tree, so later calls and other queries see
                // the same generated id instead of a new one each time.
                if (subcategory.CategoryId == Guid.Empty)
                {
                    subcategory.CategoryId = Guid.NewGuid();
                }
                // Dictionary.Add throws if two subcategories of the category share a non-empty id.
                returnValue.Add(subcategory.CategoryId, GetLocalizedName(subcategory.CategoryId, subcategory.SubCategoryName));
            }
            return returnValue;
        }
        /// <summary>
        /// Flattens the file names of every subcategory in the category, hidden ones included, in
        /// catalog order, without filtering, ordering or removing duplicates.
        /// </summary>
        public List<string> GetFiles(string graphicTypeName, Guid categoryId)
        {
            var fileList = new List<string>();
            var graphicType = CurrentGraphicFileBase.GraphicTypeList.FirstOrDefault(gt => gt.GraphicTypeName == graphicTypeName);
            if (graphicType == null)
            {
                return fileList;
            }
            var graphicCategory = graphicType.CategoryList.FirstOrDefault(gc => gc.CategoryId == categoryId);
            if (graphicCategory == null)
            {
                return fileList;
            }
            fileList = graphicCategory.SubCategoryList.SelectMany(x => x.FilesList.Select(f => f.FileName)).ToList();
            return fileList;
        }
        /// <summary>
        /// Returns the files of one subcategory after applying the visibility, standard, keyword
        /// and ordering rules of GetGraphicFilesList. It returns an empty list when the type,
        /// category or subcategory is missing or the subcategory is hidden.
        /// </summary>
        public List<string> GetFiles(string graphicTypeName, Guid categoryId, Guid subCategoryId, RegulatoryStandard standard, string searchValue, bool doOrderFiles = true)
        {
            var fileList = new List<string>();
            var graphicType = CurrentGraphicFileBase.GraphicTypeList.FirstOrDefault(gt => gt.GraphicTypeName == graphicTypeName);
            if (graphicType == null)
            {
                return fileList;
            }
            var graphicCategory = graphicType.CategoryList.FirstOrDefault(gc => gc.CategoryId == categoryId);
            if (graphicCategory == null)
            {
                return fileList;
            }
            // Passing Guid.Empty matches subcategories whose ids have not yet been generated; each
            // visible match replaces fileList, so the result comes from the last visible
            // subcategory with that id.
            foreach (var subcategory in graphicCategory.SubCategoryList.Where(sc => sc.CategoryId == subCategoryId))
            {
                if (!Convert.ToBoolean(subcategory.IsHidden))
                {
                    // Keyword lists must be rebuilt before filtering because GetGraphicFilesList
                    // reads KeywordsList and does not fill it.
                    CreateGraphicKeywordList(subcategory);
                    fileList = GetGraphicFilesList(subcategory, standard, searchValue, doOrderFiles);
                }
            }
            return fileList;
        }
        /// <summary>
        /// Groups filtered file names by subcategory for one category. The key is the subcategory
        /// id paired with its display name, and subcategories that end up with no files are left
        /// out.
        /// </summary>
        public Dictionary<KeyValuePair<Guid, string>, List<string>> GetFilesList(string graphicTypeName, Guid categoryId, RegulatoryStandard standard, string searchValue, Guid? selectedSubCategoryId, bool doOrderFiles = true)
        {
            var fileList = new Dictionary<KeyValuePair<Guid, string>, List<string>>();
            var graphicType = CurrentGraphicFileBase.GraphicTypeList.FirstOrDefault(gt => gt.GraphicTypeName == graphicTypeName);
            if (graphicType == null)
            {
                return fileList;
            }
            var graphicCategory = graphicType.CategoryList.FirstOrDefault(gc => gc.CategoryId == categoryId);
            if (graphicCategory == null)
            {
                return fileList;
            }
            foreach (var subcategory in graphicCategory.SubCategoryList)
            {
                // Rebuilt for every subcategory, hidden or skipped ones included, so the whole
                // category's keyword lists are current after the call.
                CreateGraphicKeywordList(subcategory);
                if (!Convert.ToBoolean(subcategory.IsHidden))
                {
                    // A null selection means every visible subcategory; otherwise ids are compared
                    // before any empty id is replaced below.
                    if (selectedSubCategoryId != null && subcategory.CategoryId != selectedSubCategoryId.Value)
                    {
                        continue;
                    }
                    var subCategoryFileList = GetGraphicFilesList(subcategory, standard, searchValue, doOrderFiles);
                    // The id is fixed before the key is built, so the returned key matches the id
                    // stored in the tree for later lookups.
                    if (subcategory.CategoryId == Guid.Empty)
                    {
                        subcategory.CategoryId = Guid.NewGuid();
                    }
                    if (subCategoryFileList.Count > 0)
                    {
                        // Add throws on a duplicate key, which can occur if two visible
                        // subcategories share both an id and a display name.
                        fileList.Add(new KeyValuePair<Guid, string>(subcategory.CategoryId, GetLocalizedName(subcategory.CategoryId, subcategory.SubCategoryName)), subCategoryFileList);
                    }
                }
            }
            return fileList;
        }
        /// <summary>
        /// Searches one type, chosen case-insensitively as "Monochrome" or "Color", for a trimmed
        /// word occurring as a substring of translated category names, translated subcategory names
        /// or file keywords. A category match contributes every file of its subcategories, and the
        /// result is evaluated lazily.
        /// </summary>
        public IEnumerable<string> GetFilesBySearchWordForExpressLabels(string searchWord, bool monochrome)
        {
            if (string.IsNullOrWhiteSpace(searchWord))
            {
                return Enumerable.Empty<string>();
            }
            searchWord = searchWord.Trim();
            // Unlike the other lookups, the type name comparison here ignores case.
            var graphicType = CurrentGraphicFileBase.GraphicTypeList.FirstOrDefault(type => type.GraphicTypeName.Equals(monochrome ? "Monochrome" : "Color", StringComparison.OrdinalIgnoreCase));
            if (graphicType == null)
            {
                return Enumerable.Empty<string>();
            }
            // The names are translated before matching, so a word found only in the untranslated
            // name does not match.
            var subCategoryOfCategoryMatch = graphicType.CategoryList.Where(c => GraphicTranslationHelper.TranslateString(c.CategoryName).IndexOf(searchWord, StringComparison.OrdinalIgnoreCase) >= 0).SelectMany(c => c.SubCategoryList);
            var subCategoryMatch = graphicType.CategoryList.SelectMany(c => c.SubCategoryList).Where(s => GraphicTranslationHelper.TranslateString(s.SubCategoryName).IndexOf(searchWord, StringComparison.OrdinalIgnoreCase) >= 0);
            var filesMatch = graphicType.CategoryList.SelectMany(c => c.SubCategoryList)
                                                     .SelectMany(s => s.FilesList)
                                                     .Where(graphicFile => graphicFile.GetKeywordsList(GraphicTranslationHelper).Any(k => k.IndexOf(searchWord, StringComparison.OrdinalIgnoreCase) >= 0))
                                                     .Distinct();
            // Nothing runs until the caller enumerates; translation and keyword matching then
            // happen on each enumeration, so the helper's state at that moment decides the result.
            return subCategoryOfCategoryMatch.Concat(subCategoryMatch)
                                               .SelectMany(s => s.FilesList)
                                               .Concat(filesMatch)
                                               .Select(f => f.FileName);
        }
        /// <summary>
        /// Maps every category id of one type to its display name, generating and storing a Guid
        /// for any category whose id is empty.
        /// </summary>
        public Dictionary<Guid, string> GetCategories(string graphicTypeName)
        {
            var returnValue = new Dictionary<Guid, string>();
            var graphicType = CurrentGraphicFileBase.GraphicTypeList.FirstOrDefault(gt => gt.GraphicTypeName == graphicTypeName);
            if (graphicType == null)
            {
                return returnValue;
            }
            foreach (var category in graphicType.CategoryList)
            {
                if (category.CategoryId == Guid.Empty)
                {
                    category.CategoryId = Guid.NewGuid();
                }
                returnValue.Add(category.CategoryId, GetLocalizedName(category.CategoryId, category.CategoryName));
            }
            return returnValue;
        }
        /// <summary>
        /// Builds a category-name-to-subcategory map by calling GetFilesList with its default
        /// ordering for each supplied category. Each category object supplies only its id and name;
        /// its files are read from the tree found under categoryTypeName.
        /// </summary>
        public Dictionary<string, Dictionary<KeyValuePair<Guid, string>, List<string>>> GetCategoriesAndTheirSubCategoriesFileList(string categoryTypeName, List<GraphicCategory> graphicsCategories, RegulatoryStandard regulatoryStandard, string searchValue, Guid? subcategoryId)
        {
            var categorySubCategoryList = new Dictionary<string, Dictionary<KeyValuePair<Guid, string>, List<string>>>();
            foreach (var category in graphicsCategories)
            {
                // Categories without subcategories are skipped, and a repeated CategoryName keeps
                // the first occurrence, since the raw name rather than the localized one is the
                // key.
                if (category.SubCategoryList.Count > 0 && !categorySubCategoryList.ContainsKey(category.CategoryName))
                {
                    var subCategoriesFileList = GetFilesList(categoryTypeName, category.CategoryId, regulatoryStandard, searchValue, subcategoryId);
                    // Categories whose subcategories all filtered down to nothing are omitted.
                    if (subCategoriesFileList.Values.Count > 0)
                    {
                        categorySubCategoryList.Add(category.CategoryName, subCategoriesFileList);
                    }
                }
            }
            return categorySubCategoryList;
        }
        /// <summary>
        /// True as soon as any file in any subcategory has a Regulations string exactly equal to
        /// the given name; ordinal comparison, so case differences fail.
        /// </summary>
        public bool DoesCategoryContainRegulation(GraphicCategory graphicCategory, string regulatoryStandard)
        {
            foreach (var subcategory in graphicCategory.SubCategoryList)
            {
                foreach (var graphicFile in subcategory.FilesList)
                {
                    if (graphicFile.Regulations == regulatoryStandard)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Decides whether any file in the category has a keyword that, after another translation,
        /// equals the lowercased search value. When the standard's id differs from
        /// allRegulatoryStandardsId, the file's Regulations must also equal the standard's name.
        /// With the "all" id, any keyword match is enough regardless of regulation.
        /// </summary>
        public bool DoesCategoryContainSearchValue(GraphicCategory graphicCategory, string searchValue, RegulatoryStandard regulatoryStandard, Guid allRegulatoryStandardsId)
        {
            foreach (var subcategory in graphicCategory.SubCategoryList)
            {
                foreach (var graphicFile in subcategory.FilesList)
                {
                    // This rebuilds the whole subcategory's keyword lists for each file visited;
                    // the lists end up the same, but they must be filled before they are read
                    // below.
                    this.CreateGraphicKeywordList(subcategory);
                    foreach (var keyword in graphicFile.KeywordsList)
                    {
                        // Entries in KeywordsList are already translated and lowercased, and
                        // translation is applied to them once more before the comparison.
                        var translateText = this.GraphicTranslationHelper.TranslateString(keyword);
                        if (translateText.Equals(searchValue.ToLower()) && regulatoryStandard.Id != allRegulatoryStandardsId && graphicFile.Regulations.Equals(regulatoryStandard.Name))
                        {
                            return true;
                        }
                        if (translateText.Equals(searchValue.ToLower()) && regulatoryStandard.Id == allRegulatoryStandardsId)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Groups files whose keyword lists contain searchValue as a whole entry, ignoring case,
        /// into category-name and subcategory maps. It never rebuilds the keyword lists, so they
        /// must have been filled by an earlier query or the files will not match.
        /// </summary>
        public Dictionary<string, Dictionary<KeyValuePair<Guid, string>, List<string>>> GetKeywordGraphicFilesList(GraphicType graphicType, string searchValue, RegulatoryStandard standard, bool orderFiles = true)
        {
            var categorylist = new Dictionary<string, Dictionary<KeyValuePair<Guid, string>, List<string>>>();
            foreach (var category in graphicType.CategoryList)
            {
                var subCategoryList = new Dictionary<KeyValuePair<Guid, string>, List<string>>();
                foreach (var subcategory in category.SubCategoryList)
                {
                    if (!Convert.ToBoolean(subcategory.IsHidden))
                    {
                        var keyvalue = new KeyValuePair<Guid, string>(subcategory.CategoryId, GetLocalizedName(subcategory.CategoryId, subcategory.SubCategoryName));
                        List<string> subCategoryFileList;
                        if (standard == null)
                        {
                            // Without a standard only the keyword filter applies, and orderFiles
                            // chooses between OrderAsInt order and catalog order.
                            var graphicFileList = subcategory.FilesList.Where(s => s.KeywordsList.Contains(searchValue, StringComparer.CurrentCultureIgnoreCase));
                            subCategoryFileList = orderFiles ? graphicFileList.OrderBy(f => f.OrderAsInt).Select(x => x.FileName).ToList()
                                                             : graphicFileList.Select(x => x.FileName).ToList();
                        }
                        else
                        {
                            // With a standard, files must also carry its exact name in
                            // Regulations, and orderFiles is not applied: files keep catalog
                            // order.
                            subCategoryFileList = subcategory.FilesList.Where(s => s.KeywordsList.Contains(searchValue, StringComparer.CurrentCultureIgnoreCase))
                                                                          .Where(rs => rs.Regulations == standard.Name)
                                                                          .Select(graphicFileInfo => graphicFileInfo.FileName)
                                                                          .ToList();
                        }
                        if (subcategory.CategoryId == Guid.Empty)
                        {
                            subcategory.CategoryId = Guid.NewGuid();
                        }
                        // Duplicate keys are skipped silently here rather than throwing, so the
                        // first subcategory with a given id and display name wins.
                        if (subCategoryFileList.Any() && !subCategoryList.ContainsKey(keyvalue))
                        {
                            subCategoryList.Add(keyvalue, subCategoryFileList);
                        }
                    }
                }
                // Only categories with at least one matching subcategory are kept, and a repeated
                // category name keeps the first one.
                if (!categorylist.ContainsKey(category.CategoryName) && subCategoryList.Values.Count > 0)
                {
                    categorylist.Add(category.CategoryName, subCategoryList);
                }
            }
            return categorylist;
        }
        /// <summary>
        /// Finds the first category and subcategory, in order of types, categories, subcategories
        /// and files, that contain the exact file name. It searches the catalog passed in rather
        /// than CurrentGraphicFileBase, so it can be used without an instance.
        /// </summary>
        public static void GetCategoryAndSubCategoryFromFileName(string filename, GraphicFileBase graphicFileBase, out string outCategory, out string outSubCategory)
        {
            var list = graphicFileBase.GraphicTypeList.SelectMany(type => type.CategoryList, (type, category) => new { category, type })
                .SelectMany(c => c.category.SubCategoryList, (c, subCategory) => new { c, subCategory })
                .SelectMany(c => c.subCategory.FilesList, (c, file) => new { c, file }).Where(c => c.file.FileName == filename)
                .Select(c => new { CategoryName = c.c.c.category.CategoryName, SubCategoryName = c.c.subCategory.SubCategoryName }).ToList();
            if (list.Count != 0)
            {
                outSubCategory = list[0].SubCategoryName;
                outCategory = list[0].CategoryName;
            }
            else
            {
                // Both outputs are empty strings, not null, when the file occurs nowhere.
                outSubCategory = string.Empty;
                outCategory = string.Empty;
            }
        }
        /// <summary>
        /// Resolves a display name in three steps. First, if a localization entry exists for the
        /// id, its name for the current culture name is used. Otherwise the raw name is translated
        /// and used when the result is not empty. If neither applies, the catalog's own name for
        /// that id is used. An entry for the id that lacks the current culture skips translation
        /// and goes straight to the catalog name.
        /// </summary>
        private string GetLocalizedName(Guid categoryId, string translationNeeded)
        {
            var categoryNameLocalization = this.CurrentGraphicFileBase.CategoriesLocalizations?.FirstOrDefault(x => x.CategoryId == categoryId);
            if (categoryNameLocalization != null)
            {
                var localizedName = categoryNameLocalization.LocalizedNames.FirstOrDefault(x => x.Culture == this.GraphicTranslationHelper.CurrentCulture.Name);
                if (localizedName != null)
                {
                    return GetFirstLetterUpperString(localizedName.Name);
                }
            }
            else
            {
                var translatedName = this.GraphicTranslationHelper.TranslateString(translationNeeded);
                if (!string.IsNullOrEmpty(translatedName))
                {
                    return GetFirstLetterUpperString(translatedName);
                }
            }
            string dafaultName = null;
            // The breaks leave only the innermost loop, so scanning continues through later
            // categories and types, and the last match in traversal order supplies the name.
            foreach (var type in this.CurrentGraphicFileBase.GraphicTypeList)
            {
                foreach (var category in type.CategoryList)
                {
                    if (category.CategoryId == categoryId)
                    {
                        dafaultName = category.CategoryName;
                        break;
                    }
                    foreach (var subCategory in category.SubCategoryList)
                    {
                        if (subCategory.CategoryId == categoryId)
                        {
                            dafaultName = subCategory.SubCategoryName;
                            break;
                        }
                    }
                }
            }
            // If no category or subcategory has this id, dafaultName stays null and null is
            // returned.
            return GetFirstLetterUpperString(dafaultName);
        }
        /// <summary>
        /// Upper-cases only the first character using the current culture and keeps the rest
        /// unchanged, so "warning signs" becomes "Warning signs"; null and empty strings are
        /// returned as they are.
        /// </summary>
        private string GetFirstLetterUpperString(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }
            return char.ToUpper(value[0]) + (value.Length > 1 ? value.Substring(1) : string.Empty);
        }
        /// <summary>
        /// Refills each file's KeywordsList from scratch: the '|'-separated Keywords first, then
        /// MainKeyword, then Nomenclature, each translated and lowercased. Keywords "fire|exit"
        /// with MainKeyword "Exit" gives three entries, duplicates kept.
        /// </summary>
        private void CreateGraphicKeywordList(GraphicSubCategory subCategory)
        {
            foreach (var graphicFile in subCategory.FilesList)
            {
                // Clearing first prevents entries from piling up across repeated calls, since many
                // queries rebuild the same lists.
                graphicFile.KeywordsList.Clear();
                if (!string.IsNullOrEmpty(graphicFile.Keywords))
                {
                    foreach (var keyword in graphicFile.Keywords.Split('|'))
                    {
                        graphicFile.KeywordsList.Add(GraphicTranslationHelper.TranslateString(keyword).ToLower());
                    }
                }
                if (!string.IsNullOrEmpty(graphicFile.MainKeyword))
                {
                    graphicFile.KeywordsList.Add(GraphicTranslationHelper.TranslateString(graphicFile.MainKeyword).ToLower());
                }
                if (!string.IsNullOrEmpty(graphicFile.Nomenclature))
                {
                    graphicFile.KeywordsList.Add(GraphicTranslationHelper.TranslateString(graphicFile.Nomenclature).ToLower());
                }
            }
        }
        /// <summary>
        /// Selects file names from one subcategory. A non-null standard keeps files whose
        /// Regulations equals its name, and a non-empty searchValue keeps files with a keyword
        /// entry equal to it, ignoring case. doOrderFiles then sorts by OrderAsInt. Matching is on
        /// whole entries, so "fire" matches an entry "fire" but not "fire exit".
        /// </summary>
        private List<string> GetGraphicFilesList(GraphicSubCategory subCategory, RegulatoryStandard standard, string searchValue, bool doOrderFiles)
        {
            List<string> subCategoryFileList;
            if (standard == null)
            {
                if (!string.IsNullOrEmpty(searchValue))
                {
                    var graphicFileList = subCategory.FilesList.Where(s => s.KeywordsList.Contains(searchValue, StringComparer.CurrentCultureIgnoreCase));
                    // OrderBy is a stable sort, so files with equal OrderAsInt keep their catalog
                    // order.
                    subCategoryFileList = doOrderFiles ? graphicFileList.OrderBy(f => f.OrderAsInt).Select(x => x.FileName).ToList()
                                                        : graphicFileList.Select(x => x.FileName).ToList();
                }
                else
                {
                    // With neither filter every file of the subcategory is returned.
                    subCategoryFileList = doOrderFiles ? subCategory.FilesList.OrderBy(f => f.OrderAsInt).Select(x => x.FileName).ToList()
                                                       : subCategory.FilesList.Select(x => x.FileName).ToList();
                }
            }
            else if (!string.IsNullOrEmpty(searchValue))
            {
                var graphicFileList = subCategory.FilesList.Where(r => r.Regulations == standard.Name)
                                                   .Where(s => s.KeywordsList.Contains(searchValue, StringComparer.CurrentCultureIgnoreCase));
                subCategoryFileList = doOrderFiles ? graphicFileList.OrderBy(f => f.OrderAsInt).Select(x => x.FileName).ToList()
                                                   : graphicFileList.Select(x => x.FileName).ToList();
            }
            else
            {
                var graphicFileList = subCategory.FilesList.Where(r => r.Regulations == standard.Name);
                subCategoryFileList = doOrderFiles ? graphicFileList.OrderBy(f => f.OrderAsInt).Select(x => x.FileName).ToList()
                                                   : graphicFileList.Select(x => x.FileName).ToList();
            }
            return subCategoryFileList;
        }
    }
    /// <summary>
    /// Serialized as XML attributes; Name is compared with each file's Regulations string, and Id
    /// is compared with the caller's id for "all standards" in DoesCategoryContainSearchValue.
    /// </summary>
    public class RegulatoryStandard
    {
        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public Guid Id { get; set; }
    }
}
