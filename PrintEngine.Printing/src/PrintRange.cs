// Written for the build: one range of labels in a print job (1-based, inclusive), printed Copies
// times.
namespace PrintEngine.Printing
{
    public class PrintRange
    {
        public int StartLabel { get; set; }

        public int EndLabel { get; set; }

        public int Copies { get; set; } = 1;

        public int LabelCopies { get; set; } = 1;

        /// <summary>Labels this range prints: its length times its copies.</summary>
        public int Subtotal
        {
            get { return (EndLabel - StartLabel + 1) * Copies; }
        }

        public PrintRange Clone()
        {
            return (PrintRange)MemberwiseClone();
        }
    }
}
