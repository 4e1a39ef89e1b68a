// Written for the build: the discovery key that discovery, the printer services, direct printing and the applications use. A printer is known by
// its name (compared without regard to case) and carries the discovery method's own data as its context.
using System;

namespace PrintEngine.Common.Framework.DiscoveryAndCommunication
{
    /// <summary>
    /// A discovered printer: its name plus the context object of the discovery method that found it.
    /// Two entries are equal when their printer names are equal, ignoring case.
    /// </summary>
    public abstract class PrinterNameWithContext : IEquatable<PrinterNameWithContext>
    {
        protected PrinterNameWithContext(string printerName, object context)
        {
            PrinterName = printerName;
            Context = context;
        }

        public string PrinterName { get; }

        public object Context { get; }

        public string DriverName => DriverNameForPrinter();

        public string PrinterLocation => LocationForPrinter();

        public bool IsOnline => IsPrinterOnline();

        public string UserGivenPrinterName => UserDefinedPrinterName();

        /// <summary>
        /// Creates a key that finds the entry with this printer name in lists and dictionaries.
        /// </summary>
        public static PrinterNameWithContext CreatePrinterNameWithContextForSearch(string printerName)
        {
            return new SearchKey(printerName);
        }

        public bool IsIDriverPrinterDiscoveryInfo()
        {
            return this is IDriverPrinterDiscoveryInfo;
        }

        protected abstract string DriverNameForPrinter();

        protected abstract bool IsPrinterOnline();

        protected abstract string LocationForPrinter();

        protected abstract string UserDefinedPrinterName();

        public bool Equals(PrinterNameWithContext other)
        {
            return !ReferenceEquals(other, null) && string.Equals(PrinterName, other.PrinterName, StringComparison.OrdinalIgnoreCase);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as PrinterNameWithContext);
        }

        public override int GetHashCode()
        {
            return PrinterName == null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(PrinterName);
        }

        public static bool operator ==(PrinterNameWithContext left, PrinterNameWithContext right)
        {
            return ReferenceEquals(left, null) ? ReferenceEquals(right, null) : left.Equals(right);
        }

        public static bool operator !=(PrinterNameWithContext left, PrinterNameWithContext right)
        {
            return !(left == right);
        }

        /// <summary>A bare name, used only to look entries up.</summary>
        private sealed class SearchKey : PrinterNameWithContext
        {
            internal SearchKey(string printerName) : base(printerName, null) { }

            protected override string DriverNameForPrinter() => string.Empty;

            protected override bool IsPrinterOnline() => false;

            protected override string LocationForPrinter() => string.Empty;

            protected override string UserDefinedPrinterName() => string.Empty;
        }
    }
}
