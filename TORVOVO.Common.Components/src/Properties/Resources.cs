// Written for the build: the generated head of Properties.Resources, whose string properties stand in
// Resources.Designer.cs and Resources.2-5.Designer.cs; the strings are in Resources.resx.
using System.Globalization;
using System.Resources;

namespace TORVOVO.Common.Components.Properties
{
    public partial class Resources
    {
        private static ResourceManager resourceMan;
        private static CultureInfo resourceCulture;

        internal Resources()
        {
        }

        public static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager("TORVOVO.Common.Components.Properties.Resources", typeof(Resources).Assembly);
                }

                return resourceMan;
            }
        }

        public static CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }
    }
}
