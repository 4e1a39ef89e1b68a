using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using TORVOVO.Core.Application;

namespace TORVOVO.Shell.Addins
{
    /// <summary>
    /// What the shell shows of an add-in: its id, title, description and icon (from the manifest).
    /// </summary>
    public class AddInViewModel
    {
        public AddInViewModel(ApplicationInfo applicationInfo)
        {
            ApplicationInfo = applicationInfo;
        }

        public ApplicationInfo ApplicationInfo { get; private set; }

        public string Id => ApplicationInfo.Id;

        public string Title => ApplicationInfo.Title;

        public string Description => ApplicationInfo.Description;

        /// <summary>
        /// The image is decoded again on every read.
        /// </summary>
        public ImageSource Icon
        {
            get
            {
                var bytes = ApplicationInfo.GetIcon();
                // A missing or empty icon gives no image rather than a decode error.
                if (bytes == null || bytes.Length == 0)
                {
                    return null;
                }
                var image = new BitmapImage();
                image.BeginInit();
                // OnLoad decodes the whole stream during EndInit, so the image no longer needs the
                // stream afterwards.
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = new MemoryStream(bytes);
                image.EndInit();
                // Once frozen, the image is read-only and can be used from any thread.
                image.Freeze();
                return image;
            }
        }
    }
}
