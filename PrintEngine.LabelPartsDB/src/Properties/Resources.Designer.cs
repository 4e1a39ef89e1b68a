// Strongly typed access to Resources.resx (the resource strings of PrintEngine.LabelPartsDB).
namespace PrintEngine.LabelPartsDB.Properties
{
    using System.Globalization;
    using System.Resources;

    internal class Resources
    {
        private static ResourceManager resourceMan;

        internal Resources()
        {
        }

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager("PrintEngine.LabelPartsDB.Properties.Resources", typeof(Resources).Assembly);
                }

                return resourceMan;
            }
        }

        internal static CultureInfo Culture { get; set; }

        internal static string InvalidDataException_InvalidFileFormat
        {
            get { return ResourceManager.GetString("InvalidDataException_InvalidFileFormat", Culture); }
        }

        internal static string InvalidDataException_UnsupportedFileFormat
        {
            get { return ResourceManager.GetString("InvalidDataException_UnsupportedFileFormat", Culture); }
        }
    }
}
