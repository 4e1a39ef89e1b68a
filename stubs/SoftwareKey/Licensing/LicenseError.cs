// Stand-in for com.softwarekey.Client.Licensing.LicenseError: the number and text of the last failure.
namespace com.softwarekey.Client.Licensing
{
    public class LicenseError
    {
        public LicenseError(int errorNumber, string errorString)
        {
            ErrorNumber = errorNumber;
            ErrorString = errorString;
        }

        public int ErrorNumber { get; }

        public string ErrorString { get; }

        public override string ToString() => $"{ErrorNumber}: {ErrorString}";

        internal static readonly LicenseError None = new LicenseError(0, string.Empty);
    }
}
