/*
 * Returns file icons at three fixed pixel sizes (16, 32 and 48). It does so by passing the file
 * name and size to the shared FileToIconConverter instance. The public methods differ only in the
 * size they pass.
 */
using System.Windows.Media;
using GarraLia.Common.Utils;

namespace GarraLia.Common.Service.Implementation
{
    public class FileIconService : IFileIconService
    {
        #region IFileIconService Members

        public ImageSource GetSmallIcon(string fileName)
        {
            return GetImageInternal(fileName, 16);
        }

        public ImageSource GetLargeIcon(string fileName)
        {
            return GetImageInternal(fileName, 32);
        }

        public ImageSource GetExtraLargeIcon(string fileName)
        {
            return GetImageInternal(fileName, 48);
        }

        private static ImageSource GetImageInternal(string fileName, int size)
        {
            return FileToIconConverter.Instance.GetImage(fileName, size);
        }

        #endregion
    }
}
