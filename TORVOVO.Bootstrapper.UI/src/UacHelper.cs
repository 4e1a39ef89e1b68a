using System;
using System.Drawing;
using System.Security.Principal;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace TORVOVO.Bootstrapper.UI
{
    /// <summary>
    /// Whether the installer runs elevated, and the shield image shown on buttons that need it.
    /// </summary>
    public static class UacHelper
    {
        public static bool HasAdminPermissions()
        {
            using (var identity = WindowsIdentity.GetCurrent())
            {
                return new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator);
            }
        }

        public static ImageSource GetUacsImage()
        {
            return Imaging.CreateBitmapSourceFromHIcon(SystemIcons.Shield.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
        }
    }
}
