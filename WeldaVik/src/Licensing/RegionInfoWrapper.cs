/*
 * A RegionInfo subclass that gives a different NativeName for one region. When EnglishName is
 * "Singapore", it returns the English name; every other region gets the base native name.
 */
namespace TORVOVO.Shell.Licensing
{
    using System.Globalization;
    using System.Security;

    public class RegionInfoWrapper : RegionInfo
    {
        [SecuritySafeCritical]
        public RegionInfoWrapper(string name) : base(name)
        {
        }

        [SecuritySafeCritical]
        public RegionInfoWrapper(int culture) : base(culture)
        {
        }

        /// <summary>
        /// Declared with new, so it hides the base property instead of overriding it: code reading
        /// NativeName through a RegionInfo-typed reference gets the base value, not this one.
        /// </summary>
        public new string NativeName
        {
            get
            {
                if (EnglishName == "Singapore")
                {
                    return EnglishName;
                }

                return base.NativeName;
            }
        }
    }
}
