using System;
using System.Reflection;

namespace GarraLia.Common.Utils
{
    public static class PackUri
    {
        /// <summary>
        /// Pack URI of a resource compiled into the given assembly, for example
        /// pack://application:,,,/GarraLia.Common;component/Themes/Images/x.png.
        /// </summary>
        public static Uri MakePackUri(Assembly assembly, string relativePath)
        {
            return new Uri(string.Format("pack://application:,,,/{0};component/{1}", assembly.GetName().Name, relativePath.TrimStart('/')), UriKind.Absolute);
        }
    }
}
