using System.Runtime.InteropServices;
using System.Text;

namespace TORVOVO.Bootstrapper.UI
{
    /// <summary>
    /// Windows Installer functions used to find installed products by upgrade code.
    /// </summary>
    internal static class MSI
    {
        /// <summary>Returns 0 and the product code at index, or ERROR_NO_MORE_ITEMS (259).</summary>
        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        public static extern int MsiEnumRelatedProducts(string lpUpgradeCode, int dwReserved, int iProductIndex, StringBuilder lpProductBuf);

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        public static extern int MsiGetProductInfo(string product, string property, StringBuilder valueBuf, ref int len);
    }
}
