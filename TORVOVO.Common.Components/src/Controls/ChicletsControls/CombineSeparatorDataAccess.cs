/*
 * Loads three lists of separators from XML files (standard, custom and special characters), caches
 * each in a field and hands out copies sorted by Character. Before each read, the file is checked:
 * a missing file is first written from a copy embedded in the assembly, and an existing one must
 * parse. The custom file is read from the custom folder, or from the standard folder if the custom
 * one is absent, but it is always saved to the custom folder. Saving and removing load the custom
 * file, edit the XDocument and write it back. Descriptions of non-custom entries are localized
 * through CombineResourceManager with the culture given at construction.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using TORVOVO.Common.Components.Properties;

namespace TORVOVO.Common.Components.Controls.ChicletsControls
{
    public class CombineSeparatorDataAccess : ICombineSeparatorDataAccess
    {
        private readonly CultureInfo _currentCultureInfo;
        private readonly CombineResourceManager _resourceManager;

        /// <summary>
        /// The special-characters folder is null when the three-argument constructors are used; the
        /// special-characters list then stays empty.
        /// </summary>
        private readonly string _baseSpecialCharsURL, _baseStandardCombineSeparatorURL, _baseCustomCombineSeparatorURL;
        private readonly string _combineSpecialCharsFile = "StandardCombineSpecialChars.xml";

        private readonly string _combineSeparatorStandardFile = "StandardCombineSeparator.xml";
        private readonly string _combineSeparatorCustomFile = "CustomizedCombineSeparator.xml";
        /// <summary>
        /// Expected layout: CombineSeparators root, then Separators, then one Separator per entry,
        /// each with Description, Character and IsCustom children.
        /// </summary>
        private readonly string _combineSeparatorRootXmlNode = "CombineSeparators";
        private readonly string _combineSeparatorsXmlNode = "Separators";
        private readonly string _combineSeparatorXmlNode = "Separator";
        private readonly string _combineSeparatorDescriptionXmlNode = "Description";
        private readonly string _combineSeparatorCharacterXmlNode = "Character";
        private readonly string _combineSeparatorIsCustomXmlNode = "IsCustom";
        private readonly string _combineSeparatorStringResource = "StringResource";
        private string COMBINE_SEPARATOR_NAMESPACE = "TORVOVO.Common.Components";
        private readonly string _combineSeparatorResourcesDirectory = $"Controls.ChicletsControls.Assets";

        /// <summary>
        /// Each list starts empty and is replaced by a new list at every read. When the file check
        /// fails, the previous contents are returned.
        /// </summary>
        private IList<CombineSeparator> _combineSpecialChars;
        private IList<CombineSeparator> _combineStandardSeparators, _combineCustomSeparators;

        public bool IsCombineSeparatorFilesReady { get; private set; }

        public CombineSeparatorDataAccess(string baseStandardCombineSeparatorURL, string baseCustomCombineSeparatorURL, CultureInfo cultureInfo) : this(baseStandardCombineSeparatorURL, baseCustomCombineSeparatorURL, null, cultureInfo)
        { 
        }

        public CombineSeparatorDataAccess(string baseStandardCombineSeparatorURL, string baseCustomCombineSeparatorURL, string baseSpecialCharsURL, CultureInfo cultureInfo)
        {
            this._combineSpecialChars = new List<CombineSeparator>();
            this._combineStandardSeparators = new List<CombineSeparator>();
            this._combineCustomSeparators = new List<CombineSeparator>();

            this._currentCultureInfo = cultureInfo;
            this._baseSpecialCharsURL = baseSpecialCharsURL;
            this._baseStandardCombineSeparatorURL = baseStandardCombineSeparatorURL;
            this._baseCustomCombineSeparatorURL = baseCustomCombineSeparatorURL;
            this._resourceManager = new CombineResourceManager(Resources.ResourceManager);
        }

        /// <summary>
        /// This constructor chains through the one without a special-characters folder, then
        /// replaces both file names. This is allowed for readonly fields inside a constructor.
        /// </summary>
        public CombineSeparatorDataAccess(string baseStandardCombineSeparatorURL, string baseCustomCombineSeparatorURL, CultureInfo cultureInfo, string standardXMLName, string customXMLName) : this(baseStandardCombineSeparatorURL, baseCustomCombineSeparatorURL, cultureInfo)
        {
            this._combineSeparatorStandardFile = standardXMLName;
            this._combineSeparatorCustomFile = customXMLName;
        }

        /// <summary>
        /// The file is re-read on every call that passes the check, so edits made on disk are
        /// picked up. The caller gets a new sorted list, not the cached one.
        /// </summary>
        public IList<CombineSeparator> GetCombineStandardSeparators()
        {
            if (IsStandardCombineSeparatorFileFine())
            {
                ReadStandardCombineSeparatorFile();
            }
            return _combineStandardSeparators.OrderBy((cs) => cs.Character).ToList();
        }

        public IList<CombineSeparator> GetCombineCustomSeparators()
        {
            if (IsCustomCombineSeparatorFileFine())
            {
                ReadCustomCombineSeparatorFile();
            }
            return _combineCustomSeparators.OrderBy((cs) => cs.Character).ToList();
        }

        /// <summary>
        /// Both calls refresh the caches. Union compares CombineSeparator by reference, so entries
        /// with the same Character in both lists are both kept. The result is in file order,
        /// standard entries first, and is not sorted.
        /// </summary>
        public IList<CombineSeparator> GetCombineAllSeparators()
        {
            GetCombineStandardSeparators();
            GetCombineCustomSeparators();
            return _combineStandardSeparators.Union(_combineCustomSeparators).ToList();

        }

        /// <summary>
        /// Duplicates are not checked here; ExistCombineSeparator is a separate call. Errors from
        /// loading or saving the XML propagate to the caller.
        /// </summary>
        public bool SaveCombineSeparator(CombineSeparator combineSeparator)
        {
            var result = false;
            var openFileIntendedForSaving = GetOpenCustomCombineSeparatorFileUrl();
            var pipingAmmoniaAbbreviationsXDocument = OpenFileCombineSeparator(openFileIntendedForSaving);
            if (pipingAmmoniaAbbreviationsXDocument != null)
            {
                result = AddingCombineSeparatorToXDocument(pipingAmmoniaAbbreviationsXDocument, combineSeparator);
                if (result)
                {
                    // Saving to the custom folder even when the file was read from the standard
                    // folder creates the user's own copy on the first save.
                    var fileIntendedForSaving = GetSaveCustomCombineSeparatorFileUrl();
                    pipingAmmoniaAbbreviationsXDocument.Save(fileIntendedForSaving);
                    _combineCustomSeparators.Add(combineSeparator);
                    result = true;
                }
            }
            return result;
        }

        /// <summary>
        /// Compares Character without regard to case, and only against the in-memory custom list as
        /// of the last read or save. Standard separators are not consulted.
        /// </summary>
        public bool ExistCombineSeparator(CombineSeparator combineSeparator)
        {
            return _combineCustomSeparators.Any((cs) => string.Equals(cs.Character, combineSeparator.Character, StringComparison.OrdinalIgnoreCase));
        }

        public bool RemoveCombineSeparator(CombineSeparator combineSeparator)
        {
            var result = false;
            var openFileIntendedForSaving = GetOpenCustomCombineSeparatorFileUrl();
            var pipingAmmoniaAbbreviationsXDocument = OpenFileCombineSeparator(openFileIntendedForSaving);
            if (pipingAmmoniaAbbreviationsXDocument != null)
            {

                // Unlike ExistCombineSeparator, this match on Character is exact and
                // case-sensitive, and every matching element is removed. Missing root or
                // Separators elements make this chain throw.
                var elementsToBeRemoved = pipingAmmoniaAbbreviationsXDocument.Element(_combineSeparatorRootXmlNode).Element(_combineSeparatorsXmlNode).Elements(_combineSeparatorXmlNode).Where((s) => ((string)s.Element(_combineSeparatorCharacterXmlNode)) == combineSeparator.Character);
                if (elementsToBeRemoved != null)
                {
                    elementsToBeRemoved.Remove();
                    var fileIntendedForSaving = GetSaveCustomCombineSeparatorFileUrl();
                    pipingAmmoniaAbbreviationsXDocument.Save(fileIntendedForSaving);
                }
                // The file is rewritten and true is returned once the document loads, whether or
                // not any element matched.
                result = true;
            }
            return result;
        }

        public IList<CombineSeparator> GetCombineSpecialChars()
        {
            if (IsSpecialCharsFileFine())
            {
                ReadSpecialCharsFile();
            }
            return _combineSpecialChars.OrderBy((cs) => cs.Character).ToList();
        }

        private bool IsStandardCombineSeparatorFileFine()
        {
            var fileName = GetStandardCombineSeparatorFileUrl();
            return ValidateFileCombineSeparators(_combineSeparatorStandardFile, fileName);
        }

        private bool IsCustomCombineSeparatorFileFine()
        {
            var fileName = GetOpenCustomCombineSeparatorFileUrl();
            return ValidateFileCombineSeparators(_combineSeparatorCustomFile, fileName);
        }

        private string GetStandardCombineSeparatorFileUrl()
        {
            return Path.Combine(_baseStandardCombineSeparatorURL, _combineSeparatorStandardFile);
        }

        private string GetSaveCustomCombineSeparatorFileUrl()
        {
            return Path.Combine(_baseCustomCombineSeparatorURL, _combineSeparatorCustomFile);
        }

        /// <summary>
        /// Falls back to the same file name in the standard folder, which
        /// ValidateFileCombineSeparators fills from the embedded copy when it is missing.
        /// </summary>
        private string GetOpenCustomCombineSeparatorFileUrl()
        {
            var fileName = GetSaveCustomCombineSeparatorFileUrl();
            if (!File.Exists(fileName))
            {
                fileName = Path.Combine(_baseStandardCombineSeparatorURL, _combineSeparatorCustomFile);
            }
            return fileName;
        }

        /// <summary>
        /// A null or empty path fails. An existing file passes only if it parses as XML. A missing
        /// file is extracted, and extraction counts as success without parsing.
        /// </summary>
        private bool ValidateFileCombineSeparators(string baseFileName, string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                return false;
            }
            var validate = false;
            if (File.Exists(fileName))
            {
                try
                {
                    XDocument.Load(fileName);
                    validate = true;
                }
                catch
                {
                    validate = false;
                }
            }
            else
            {
                return ExtractEmbededResourceBaseFile(baseFileName, fileName);
            }
            return validate;
        }

        /// <summary>
        /// The resource name is the namespace, the assets folder and the file name joined by dots,
        /// e.g.
        /// TORVOVO.Common.Components.Controls.ChicletsControls.Assets.StandardCombineSeparator.xml. The
        /// target folder must already exist.
        /// </summary>
        private bool ExtractEmbededResourceBaseFile(string baseFileName, string fileName)
        {
            // The caller here is this class's own method, so the embedded files are read from this
            // assembly.
            var callingAssembly = Assembly.GetCallingAssembly();
            using (var inputStream = callingAssembly.GetManifestResourceStream(COMBINE_SEPARATOR_NAMESPACE + "." + _combineSeparatorResourcesDirectory + "." + baseFileName))
            {
                using (var br = new BinaryReader(inputStream))
                {
                    // This path only runs for a file that does not exist, so OpenOrCreate creates
                    // it. The target folder must already exist.
                    using (var fileStream = new FileStream(fileName, FileMode.OpenOrCreate)) // For writing
                    {
                        using (var bw = new BinaryWriter(fileStream))
                        {
                            // Copies the whole resource in one read, sized by the stream length.
                            bw.Write(br.ReadBytes((int)inputStream.Length));
                        }
                    }
                }
            }
            return true;
        }

        private bool ReadStandardCombineSeparatorFile()
        {
            var result = false;
            // The list is replaced before loading, so if the load throws, the standard list is
            // left empty and the exception propagates.
            _combineStandardSeparators = new List<CombineSeparator>();
            var fileName = GetStandardCombineSeparatorFileUrl();
            XDocument pipingAmmoniaAbbreviationsXDocument = OpenFileCombineSeparator(fileName);
            if (pipingAmmoniaAbbreviationsXDocument != null)
            {
                result = ReadCombineSeparatorXDocument(pipingAmmoniaAbbreviationsXDocument, _combineStandardSeparators);
            }
            return result;
        }

        private bool ReadCustomCombineSeparatorFile()
        {
            var result = false;
            _combineCustomSeparators = new List<CombineSeparator>();
            var fileName = GetOpenCustomCombineSeparatorFileUrl();
            var pipingAmmoniaAbbreviationsXDocument = OpenFileCombineSeparator(fileName);
            if (pipingAmmoniaAbbreviationsXDocument != null)
            {
                result = ReadCombineSeparatorXDocument(pipingAmmoniaAbbreviationsXDocument, _combineCustomSeparators);
            }
            return result;
        }

        private XDocument OpenFileCombineSeparator(string combineSeparatorDataURL)
        {
            return XDocument.Load(combineSeparatorDataURL);
        }

        /// <summary>
        /// Uses the first Separators element anywhere in the document and every Separator below it.
        /// An entry missing any of the three child elements throws. The method returns true even
        /// when no entries are found.
        /// </summary>
        private bool ReadCombineSeparatorXDocument(XDocument combineSeparatorXDocument, IList<CombineSeparator> separatorsList)
        {
            var combineSeparatorNode = GetCombineSeparatorNode(combineSeparatorXDocument);
            if (combineSeparatorNode != null)
            {
                var combineSeparatorNodes = GetCombineSeparatorNodes(combineSeparatorNode);
                if (combineSeparatorNodes != null)
                {
                    foreach (var node in combineSeparatorNodes)
                    {
                        var description =  node.Element(_combineSeparatorDescriptionXmlNode).Value;
                        var character = node.Element(_combineSeparatorCharacterXmlNode).Value;
                        // bool.TryParse accepts "true" or "false" in any case. Any other text, or
                        // an empty one, counts as false, so such an entry is treated as standard
                        // and localized.
                        var isCustom = GetBoolFromString(node.Element(_combineSeparatorIsCustomXmlNode).Value);
                        if (!isCustom)
                        {
                            // Custom descriptions are the user's own text and are kept as stored.
                            description = GetCurrentDescriptionLocalization(description);
                        }
                        separatorsList.Add(new CombineSeparator(description, character, isCustom));
                    }
                }
            }
            return true;
        }

        private XNode GetCombineSeparatorNode(XDocument pipingAmmoniaAbbreviationsDataDoc)
        {
            return pipingAmmoniaAbbreviationsDataDoc.Descendants(_combineSeparatorsXmlNode).FirstOrDefault();
        }

        private IEnumerable<XElement> GetCombineSeparatorNodes(XNode combineSeparatorNode)
        {
            return ((XElement)combineSeparatorNode).Descendants(_combineSeparatorXmlNode);
        }

        private bool GetBoolFromString(string boolString)
        {
            var value = false;
            bool.TryParse(boolString, out value);
            return value;
        }

        private string GetCurrentDescriptionLocalization(string resourceKey)
        {
            var descriptionText = resourceKey;
            // Only text containing the marker is looked up. For example, "{StringResource Comma}"
            // becomes the resource value for key "Comma" in the constructor's culture.
            if (descriptionText.Contains(_combineSeparatorStringResource))
            {
                descriptionText = _resourceManager.ReplaceWithResourceString(descriptionText, _currentCultureInfo);
            }
            return descriptionText;
        }

        private bool AddingCombineSeparatorToXDocument(XDocument combineSeparatorXDocument, CombineSeparator combineSeparator)
        {
            var combineSeparatorNode = GetCombineSeparatorNode(combineSeparatorXDocument);
            if (combineSeparatorNode != null)
            {
                // IsCustom is written as "True" or "False" by bool.ToString, which
                // GetBoolFromString parses back. Without a Separators node nothing is added, yet
                // true is still returned.
                XElement combineSeparatorXElement = new XElement(this._combineSeparatorXmlNode,
                                                           new XElement(this._combineSeparatorDescriptionXmlNode, combineSeparator.Description),
                                                           new XElement(this._combineSeparatorCharacterXmlNode, combineSeparator.Character),
                                                           new XElement(this._combineSeparatorIsCustomXmlNode, combineSeparator.IsCustom.ToString()));
                ((XElement)combineSeparatorNode).Add(combineSeparatorXElement);
            }
            return true;
        }

        private string GetSpecialCharsFileUrl()
        {
            // Returning an empty path makes IsSpecialCharsFileFine fail, so no read is attempted.
            if (string.IsNullOrEmpty(this._baseSpecialCharsURL))
            {
                return string.Empty;
            }
            return Path.Combine(_baseSpecialCharsURL, _combineSpecialCharsFile);
        }

        private bool IsSpecialCharsFileFine()
        {
            var fileName = GetSpecialCharsFileUrl();
            return ValidateFileCombineSeparators(_combineSpecialCharsFile, fileName);
        }

        private bool ReadSpecialCharsFile()
        {
            var result = false;
            _combineSpecialChars = new List<CombineSeparator>();
            var fileName = GetSpecialCharsFileUrl();
            XDocument pipingAmmoniaAbbreviationsXDocument = OpenFileCombineSeparator(fileName);
            if (pipingAmmoniaAbbreviationsXDocument != null)
            {
                result = ReadCombineSeparatorXDocument(pipingAmmoniaAbbreviationsXDocument, _combineSpecialChars);
            }
            return result;
        }
    }
}
