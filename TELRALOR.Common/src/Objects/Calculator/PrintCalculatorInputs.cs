/*
 * Mutable input record for one print job's cost calculation. It holds the job's identity and
 * timing, label supply usage and dimensions, and the black (K) drop count with its remaining
 * level. It also holds cyan, magenta and yellow drop counts with one shared CMY remaining level.
 * PrintTime defaults to the moment the object is created; every other value keeps its type default
 * until set.
 */
using TELRALOR.Common.Interfaces.Data;
using System;

namespace TELRALOR.Common.Objects.Calculator
{
    public class PrintCalculatorInputs
    {
        // Label Supply Data

        public string JobName { get; set; }
        public DateTime JobTime { get; set; }
        public int TotalLabels { get; set; }
        public string Mode { get; set; }
        public double TimeToPrint { get; set; }
        public string LabelSupplyId { get; set; }
        public double LabelSupplyTotalSize { get; set; }
        /// <summary>
        /// Total, used and remaining supply are set independently; nothing here keeps them
        /// consistent with each other.
        /// </summary>
        public double LabelSupplyUsed { get; set; }
        public double LabelSupplyRemaining { get; set; }
        public bool IsLabelSupplyContinuous { get; set; }
        public string LabelDimensions { get; set; }

        // K = Black

        public string KCartridgeId { get; set; }
        public double KDrops { get; set; }
        public double KRemainingInPercent { get; set; }

        // C = Cyan, M = Magenta, Y = Yellow

        public PrintCalculatorInputs() { }

        public string CmyCartridgeId { get; set; }
        public double CDrops { get; set; }
        public double MDrops { get; set; }
        public double YDrops { get; set; }
        public double CmyRemainingInPercent { get; set; }

        // Date Completed

        public DateTime PrintTime { get; set; } = DateTime.Now;
    }
}
