using Newtonsoft.Json.Linq;
using ShowConfig.JsonEditor;
using Xunit;

namespace ShowConfig.Tests
{
    // The edit panel's rules: Ok is enabled by IsValid and replaces the token with CreateNewToken.
    public class EditedJTokenTests
    {
        [Theory]
        [InlineData("Retention", ValueType.Number, "12", false, true)]
        [InlineData("Retention", ValueType.Number, "twelve", false, false)]
        [InlineData("Retention", ValueType.Boolean, "yes", false, false)]
        [InlineData("Retention", ValueType.Boolean, "yes", true, true)]
        [InlineData("Name", ValueType.String, "x", false, false)]
        [InlineData("", ValueType.String, "x", false, false)]
        public void IsValid_ChecksTheValueForItsTypeAndTheNameAgainstTheSiblings(string name, ValueType type, string value, bool isNull, bool expected)
        {
            var config = JObject.Parse("{\"Name\":\"set\",\"Retention\":30}");
            var edited = new EditedJToken(config.Property("Retention")) { Name = name, Type = type, Value = value, IsNull = isNull };

            Assert.Equal(expected, edited.IsValid());
        }

        [Fact]
        public void Ok_ReplacesThePropertyWithTheEditedNameAndTypedValue()
        {
            var config = JObject.Parse("{\"Name\":\"set\",\"Retention\":30}");
            var edited = new EditedJToken(config.Property("Retention")) { Name = "Days", Type = ValueType.Number, Value = "45" };

            edited.JToken.Replace(edited.CreateNewToken());

            Assert.Equal("{\"Name\":\"set\",\"Days\":45}", config.ToString(Newtonsoft.Json.Formatting.None));
            Assert.Equal(JTokenType.Integer, config["Days"].Type);
        }
    }
}
