using System.Linq;
using Newtonsoft.Json.Linq;
using ShowConfig.JsonEditor;
using Xunit;

namespace ShowConfig.Tests
{
    // The converters (IValueConverter), the template selector and the windows derive from WPF types
    // in PresentationFramework, which Mono does not ship; only the WPF-free classes load here.
    public class ExtensionMethodsTests
    {
        [Theory]
        [InlineData("{\"a\":1}", "a", true)]
        [InlineData("{\"a\":1}", "A", false)]
        [InlineData("{\"a\":1}", "", false)]
        [InlineData("[\"a\"]", "a", false)]
        public void IsExistingProperty_FindsOnlyANameOfTheObject(string json, string name, bool expected)
        {
            Assert.Equal(expected, JToken.Parse(json).IsExistingProperty(name));
        }

        [Fact]
        public void IsExistingProperty_OfAToken_ChecksOnlyProperties()
        {
            var target = JObject.Parse("{\"a\":1}");

            Assert.True(target.IsExistingProperty(new JProperty("a", 2)));
            Assert.False(target.IsExistingProperty(new JProperty("b", 2)));
            Assert.False(target.IsExistingProperty(new JValue("a")));
            Assert.False(((JToken)null).IsExistingProperty("a"));
        }

        [Fact]
        public void GetJTokenAncestors_RunsFromTheRootDownAndSkipsContainersHeldByProperties()
        {
            var root = JObject.Parse("{\"a\":{\"b\":[{\"c\":1}]}}");
            var c = ((JObject)root.SelectToken("a.b[0]")).Property("c");

            var ancestors = c.GetJTokenAncestors().Select(t => t.Type + " " + t.Path);

            Assert.Equal(new[] { "Object ", "Property a", "Property a.b", "Object a.b[0]", "Property a.b[0].c" }, ancestors);
        }

        [Theory]
        [InlineData("BackupFolder", "folder", true)]
        [InlineData("BackupFolder", "FOLD", true)]
        [InlineData("BackupFolder", "files", false)]
        public void LowerCaseContains_IgnoresCase(string source, string text, bool expected)
        {
            Assert.Equal(expected, source.LowerCaseContains(text));
        }
    }
}
