using GarraLia.Localization;
using Xunit;

namespace GarraLia.Localization.Tests
{
    public class LocalizedStringsTests
    {
        [Fact]
        public void FormatTemplateTakesItsArguments()
        {
            var text = string.Format(LocalizedStrings.Instance.error_cant_migrate, "Docs", 3, 4);

            Assert.Equal("The save set Docs could not be migrated from version 3 to version 4.", text);
        }
    }
}
