using System.Collections.Generic;
using System.Resources;
using ShowConfig.JsonEditor;
using Xunit;

namespace ShowConfig.Tests
{
    // App.xaml's StartupUri="MainWindow.xaml" resolves against the application root, so the
    // compiled window must sit there in ShowConfig.g.resources.
    public class AppResourcesTests
    {
        [Fact]
        public void StartupUri_FindsTheMainWindowAtTheRoot()
        {
            var assembly = typeof(EditedJToken).Assembly;
            var keys = new List<string>();
            using (var reader = new ResourceReader(assembly.GetManifestResourceStream("ShowConfig.g.resources")))
            {
                var entries = reader.GetEnumerator();
                while (entries.MoveNext()) keys.Add((string)entries.Key);
            }

            Assert.Contains("mainwindow.baml", keys);
        }
    }
}
