using System;
using System.Collections;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Text;
using Xunit;

namespace ElreLin.Tests
{
    /// <summary>
    /// The program's start-up reads its settings (MainWindowViewModelBase.ServiceIsStarted,
    /// RemotingClient.RegisterChannel) and resources by key (App.ProductName, the wait cursor, the
    /// logo, the splash); read here from the built GarraLia.exe without loading WPF.
    /// </summary>
    public class StartupTests
    {
        private static readonly string ExePath = Path.Combine(Path.GetDirectoryName(typeof(StartupTests).Assembly.Location), "GarraLia.exe");

        [Fact]
        public void ProgramConfigNamesTheService()
        {
            var settings = ConfigurationManager.OpenExeConfiguration(ExePath).AppSettings.Settings;

            Assert.Equal("GarraLia Service", settings["ServiceName"]?.Value);
            Assert.Equal("false", settings["useCfgRemoting"]?.Value);
        }

        [Fact]
        public void ResourcesHoldTheKeysAndViews()
        {
            var assembly = Assembly.LoadFrom(ExePath);
            using (var reader = new ResourceReader(assembly.GetManifestResourceStream("GarraLia.g.resources")))
            {
                var entries = reader.Cast<DictionaryEntry>().ToDictionary(e => (string)e.Key, e => ReadAll((Stream)e.Value));

                Assert.Contains("themes/generic.baml", entries.Keys);
                Assert.Contains("themes/views.baml", entries.Keys);
                string app = Encoding.UTF8.GetString(entries["app.baml"]);
                foreach (var key in new[] { "ProductName", "waitCursor", "logo", "splash", "appIcon" })
                    Assert.Contains(key, app);
            }
        }

        private static byte[] ReadAll(Stream stream)
        {
            using (var memory = new MemoryStream())
            {
                stream.CopyTo(memory);
                return memory.ToArray();
            }
        }
    }
}
