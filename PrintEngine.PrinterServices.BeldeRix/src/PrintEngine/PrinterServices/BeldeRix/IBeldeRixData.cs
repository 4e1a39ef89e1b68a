/*
 * Read-write view of the label data decoded from the printer's status record, with the decoded
 * fields and three string forms of the tag's number.
 */
using System;

namespace PrintEngine.PrinterServices.BeldeRix
{
    /// <summary>
    /// Label data reported by the printer.
    /// </summary>
    public interface IBeldeRixData
    {
        int PrinterStatus { get; set; }

        /// <summary>
        /// GetTapePrintableWidth divides this by 1000 to get its result.
        /// </summary>
        UInt16 LabelWidth { get; set; }

        UInt16 LabelHeight { get; set; }

        int TotalLabelQuantity { get; set; }

        int RemainingLabelQuantity { get; set; }

        bool IsCustom { get; set; }

        bool IsPrePrinted { get; set; }

        UInt16 XGap { get; set; }

        bool IsContinuous { get; set; }

        bool IsDieCut { get; set; }

        string GetPartNumberString();

        string GetPartNumberStringWithoutMaterial();

        string GetYNumberString();
    }
}
