using MigraDocCore.DocumentObjectModel.MigraDoc.DocumentObjectModel.Shapes;
using MigraDocCore.DocumentObjectModel.Shapes;
using MigraDocCore.DocumentObjectModel.Tables;
using PdfSharpCore.Utils;
using SixLabors.ImageSharp.PixelFormats;

namespace TELRALOR.Common.Extensions
{
    /// <summary>
    /// MigraDocCore takes images as image sources rather than file names; this adds an image by
    /// its file name, as the report builder does.
    /// </summary>
    public static class MigraDocImageExtensions
    {
        public static Image AddImage(this Cell cell, string fileName)
        {
            if (ImageSource.ImageSourceImpl == null)
            {
                ImageSource.ImageSourceImpl = new ImageSharpImageSource<Rgba32>();
            }

            return cell.AddImage(ImageSource.FromFile(fileName));
        }
    }
}
