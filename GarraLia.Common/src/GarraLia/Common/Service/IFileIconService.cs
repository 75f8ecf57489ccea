using System.Windows.Media;

namespace GarraLia.Common.Service
{
    /// <summary>
    /// Service provider for file icons
    /// </summary>
    public interface IFileIconService
    {
        /// <summary>
        /// Return a Small Icon
        /// </summary>
        ImageSource GetSmallIcon(string fileName);

        /// <summary>
        /// Return a Large Icon
        /// </summary>
        ImageSource GetLargeIcon(string fileName);

        /// <summary>
        /// Return an extra large Icon
        /// </summary>
        ImageSource GetExtraLargeIcon(string fileName);
    }
}
