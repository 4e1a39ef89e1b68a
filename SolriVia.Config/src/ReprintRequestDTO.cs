/*
 * Records one reprint: its identifier, index and code, the channel by number and Guid, the printer
 * and when it printed. Clone is a member-by-member copy, which suffices because no member is a
 * mutable object.
 */
using System;

namespace SolriVia.Config
{
    public class ReprintRequestDto : ICloneable
    {
        public Guid ReprintGuid { get; set; }

        public uint ReprintIndex { get; set; }

        public string ReprintCode { get; set; }

        public uint ChannelNumber { get; set; }

        public Guid ChannelGuid { get; set; }

        public string PrinterName { get; set; }

        public DateTime DateTimeOfPrint { get; set; }

        public ReprintRequestDto Clone()
        {
            return (ReprintRequestDto)MemberwiseClone();
        }

        object ICloneable.Clone()
        {
            return Clone();
        }
    }
}
