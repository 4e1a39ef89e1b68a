// Written for the build: the generated head of Properties.Resources, whose string properties stand in
// Resources.Designer.cs (keys C to G) and Resources.G-L, L-P, P-S and S-W.Designer.cs (named by the first letters of their keys); the strings are in Resources.resx.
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
