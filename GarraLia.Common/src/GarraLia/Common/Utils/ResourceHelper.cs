using System;
using System.Drawing;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace GarraLia.Common.Utils
{
    /// <summary>
    /// Reads the application resources (the theme dictionaries) by key. Icons and cursors are
    /// declared there as images; they are read back from the file the image was loaded from.
    /// A missing key gives null.
    /// </summary>
    public static class ResourceHelper
    {
        public static object GetResource(string key)
        {
            return Application.Current?.TryFindResource(key);
        }

        public static string GetString(string key)
        {
            return GetResource(key) as string;
        }

        public static ImageSource GetImageSource(string key)
        {
            return GetResource(key) as ImageSource;
        }

        public static Icon GetGdiIcon(string key)
        {
            var resource = GetResource(key);
            if (resource is Icon icon)
                return icon;
            using (var stream = OpenResourceStream(resource))
            {
                return stream == null ? null : new Icon(stream);
            }
        }

        public static Cursor GetCursor(string key)
        {
            var resource = GetResource(key);
            if (resource is Cursor cursor)
                return cursor;
            var stream = OpenResourceStream(resource);
            return stream == null ? null : new Cursor(stream);
        }

        /// <summary>
        /// Opens the file behind a resource given as a URI, a URI string or a BitmapImage.
        /// </summary>
        private static Stream OpenResourceStream(object resource)
        {
            Uri uri = resource as Uri;
            if (resource is string text)
                uri = new Uri(text, UriKind.RelativeOrAbsolute);
            else if (resource is BitmapImage image)
                uri = image.UriSource;

            if (uri == null)
                return null;
            if (uri.IsAbsoluteUri && uri.IsFile)
                return File.OpenRead(uri.LocalPath);
            return Application.GetResourceStream(uri)?.Stream;
        }
    }
}
