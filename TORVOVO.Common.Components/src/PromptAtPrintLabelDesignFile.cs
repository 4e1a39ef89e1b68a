/*
 * Adds two yes-or-no prompt settings to the label design, kept as text in the inherited HeaderData
 * dictionary so they are stored and read along with the rest of the header.
 */
using System;
using TORVOVO.Core;
using TORVOVO.CommonData;
using PrintEngine.UDF;
using PrintEngine.LabelPartsDB;

namespace TORVOVO.Common.Components
{
    public class PromptAtPrintLabelDesignFile : LabelDesignFile
    {
        private const string IS_PROMPT_AT_PRINT = "IsPromptAtPrint";

        public bool? IsPromptAtPrint
        {
            get
            {
                // A missing key reads as false, never null, so the getter only ever returns true
                // or false.
                if (!HeaderData.ContainsKey(IS_PROMPT_AT_PRINT))
                {
                    return false;
                }

                string value;
                bool boolValue;
                // True only when the stored text parses as a boolean that is true, so text that
                // does not parse also reads as false; the setter writes Convert.ToString of the
                // value.
                return (HeaderData.TryGetValue(IS_PROMPT_AT_PRINT, out value) && bool.TryParse(value, out boolValue) &&
                        boolValue);
            }
            set { HeaderData[IS_PROMPT_AT_PRINT] = Convert.ToString(value); }
        }

        private const string IS_PROMPT_AT_PRINT_QUANTITY = "IsPromptAtPrintQuantity";

        public bool? IsPromptAtPrintQuantity
        {
            get
            {
                if (!HeaderData.ContainsKey(IS_PROMPT_AT_PRINT_QUANTITY))
                {
                    return false;
                }

                string value;
                bool boolValue;
                return (HeaderData.TryGetValue(IS_PROMPT_AT_PRINT_QUANTITY, out value) && bool.TryParse(value, out boolValue) && boolValue);
            }
            set { HeaderData[IS_PROMPT_AT_PRINT_QUANTITY] = Convert.ToString(value); }
        }

        public PromptAtPrintLabelDesignFile(bool convertToLatestDesign) : base(convertToLatestDesign)
        {
        }

        /// <summary>
        /// Same as passing false for convertToLatestDesign.
        /// </summary>
        public PromptAtPrintLabelDesignFile() : base(false)
        {
        }

        public PromptAtPrintLabelDesignFile(LabelPartInfo partInfo, Design udfDesign, bool allowFreeFormText, bool convertToLatestDesign = false) : base(partInfo, udfDesign, allowFreeFormText, convertToLatestDesign)
        {
        }
    }
}
