using System;
using System.Collections.Generic;
using System.IO;
using GarraLia.Utils.Configuration;
using Xunit;

namespace GarraLia.Utils.Tests
{
    public class HelpersTests
    {
        [Fact]
        public void UriBuilderExKeepsTheQueryAndEscapesAddedParameters()
        {
            var builder = new UriBuilderEx("http://127.0.0.1:8080/WS/saveset?x=1");
            builder.QueryParameters.Add("name", "a b&c");

            Assert.Equal("http://127.0.0.1:8080/WS/saveset?x=1&name=a%20b%26c", builder.Uri.AbsoluteUri);
        }

        [Fact]
        public void IniFileReadsSectionsIgnoringCase()
        {
            var path = Path.GetTempFileName();
            try
            {
                File.WriteAllText(path, "; comment\n[Profile0]\nName=default\nIsRelative=1\nPath=Profiles/ab.default\n\n[General]\nStartWithLastProfile=1\n");

                var ini = new IniFile(path, false);

                Assert.Equal(new[] { "Profile0", "General" }, ini.Sections.Keys);
                Assert.Equal("Profiles/ab.default", ini.Sections["Profile0"]["Path"]);
                Assert.Equal("1", ini["general", "startwithlastprofile"]);
                Assert.Null(ini["Notes", "Directory"]);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void ReadOnlyDictionaryRefusesChangesAndKeepsTheComparer()
        {
            var source = new Dictionary<string, string>(StringComparer.CurrentCultureIgnoreCase) { { "Accept", "json" } };

            var frozen = new Collections.ReadOnlyDictionary<string, string>(source, true);
            source.Add("Other", "x");

            Assert.Equal("json", frozen["accept"]);
            Assert.False(frozen.ContainsKey("Other"));
            Assert.Throws<NotSupportedException>(() => frozen.Add("k", "v"));
        }
    }
}
