using TORVOVO.Common.Components.Properties;
using System;

namespace TORVOVO.Common.Components.Helpers
{
    /// <summary>
    /// This class is used to pass the copyright year to the CopyRight property
    /// </summary>
    public static class CopyRightsHelper
    {
        private const String COPYRIGHT_YEAR = "2021";
        public static string AboutPage_CopyRight => String.Format(Resources.AboutPage_CopyRight, COPYRIGHT_YEAR);

    }
}
