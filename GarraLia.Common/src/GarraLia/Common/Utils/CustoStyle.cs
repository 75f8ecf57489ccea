using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Markup;

namespace GarraLia.Common.Utils
{
    /// <summary>
    /// Brand customisation: like Images\logo.png, an Images\custo.xaml resource dictionary next
    /// to the executable overrides the theme resources.
    /// </summary>
    public static class CustoStyle
    {
        public static void Load(ResourceDictionary resources)
        {
            string path = Path.Combine(Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName), "Images", "custo.xaml");
            if (!File.Exists(path))
                return;
            using (var stream = File.OpenRead(path))
            {
                var custo = (ResourceDictionary)XamlReader.Load(stream);
                resources.MergedDictionaries.Add(custo);
            }
        }
    }
}
