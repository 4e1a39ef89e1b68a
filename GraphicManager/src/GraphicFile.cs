using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace GraphicManager
{
    /// <summary>
    /// GraphicFile class for a single graphic file definition
    /// </summary>
    [XmlType]
    public class GraphicFile
    {
        /// <summary>
        /// The full file name for the graphic file.
        /// </summary>
        [XmlAttribute]
        public string FileName { get; set; }

        /// <summary>
        /// Additional reference.
        /// </summary>
        [XmlAttribute]
        public string Regulations { get; set; }

        //Additional keywords.
        [XmlAttribute]
        public string Keywords { get; set; }

        //Main keyword
        [XmlAttribute]
        public string MainKeyword { get; set; }

        //used to order graphics within a subset
        [XmlAttribute]
        public string OrderInCategory { get; set; }

        /// <summary>
        /// Stored under the XML attribute name "Nomenclat"; renaming the attribute would stop
        /// existing files from loading this value.
        /// </summary>
        [XmlAttribute(AttributeName = "Nomenclat")]
        public string Nomenclature { get; set; }

        /// <summary>
        /// Not marked XmlIgnore, so the serializer writes it as a child element of each file entry.
        /// </summary>
        public List<string> KeywordsList { get; set; }

        /// <summary>
        /// -1 means not parsed yet, so an OrderInCategory of "-1" is parsed again on every read.
        /// </summary>
        private int _orderAsInt = -1;

        /// <summary>
        /// Cached converted order value.
        /// </summary>
        public int OrderAsInt
        {
            get
            {
                // Checked on every read, so an empty order always yields int.MaxValue. A null
                // order is not empty and reaches int.Parse, which throws, as does any non-numeric
                // text.
                if (OrderInCategory == string.Empty)
                {
                    // Sort empty OrderInCategory to the end.
                    _orderAsInt = int.MaxValue;
                }
                else if (_orderAsInt == -1)
                {
                    // Parsed once and cached; changing OrderInCategory afterwards does not update
                    // the cached value.
                    _orderAsInt = int.Parse(OrderInCategory);
                }
                return _orderAsInt;
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public GraphicFile()
        {
            // Keywords starts empty rather than null so GetKeywordsList can split it without a
            // null check.
            KeywordsList = new List<string>();
            Keywords = string.Empty;
        }

        /// <summary>
        /// Keywords is pipe-separated, e.g. "valve|pump||" gives two translated entries with the
        /// empty ones dropped. The main keyword and nomenclature follow when not blank, and
        /// duplicates are kept.
        /// </summary>
        internal IEnumerable<string> GetKeywordsList(GraphicTranslationHelper translationHelper)
        {
            var returnList =
                Keywords.Split(new [] { '|' }, System.StringSplitOptions.RemoveEmptyEntries)
                        .Select(translationHelper.TranslateString)
                        .ToList();
            if (!string.IsNullOrWhiteSpace(MainKeyword))
            {
                returnList.Add(translationHelper.TranslateString(MainKeyword));
            }
            if (!string.IsNullOrWhiteSpace(Nomenclature))
            {
                returnList.Add(translationHelper.TranslateString(Nomenclature));
            }
            return returnList;
        }
    }
}
