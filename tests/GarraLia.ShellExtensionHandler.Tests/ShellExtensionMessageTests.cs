using System.Linq;
using System.Text;
using Xunit;

namespace GarraLia.ShellExtensionHandler.Tests
{
    public class ShellExtensionMessageTests
    {
        [Fact]
        public void CommandWithPathsSurvivesTheWireFormat()
        {
            var sent = new ShellExtensionMessage
            {
                Type = ShellCommandType.AddToSaveset,
                Parameters = new[] { @"C:\Users\me\Documents", @"D:\Photos\été 2019" }
            };

            // Decoded as the listener reads a pipe message: UTF-16LE, zero padding trimmed.
            var text = Encoding.Unicode.GetString(sent.GetBuffer()).TrimEnd('\0');
            var received = ShellExtensionMessage.Parse(text);

            Assert.NotEqual('\uFEFF', text[0]);
            Assert.Equal(ShellCommandType.AddToSaveset, received.Type);
            Assert.Equal(sent.Parameters, received.Parameters);
        }

        [Theory]
        [InlineData("1000\n", ShellCommandType.GetProductName, 0)]
        [InlineData("2001\nC:\\a\n\nC:\\b\n", ShellCommandType.CreateNewSaveset, 2)]
        public void ParseReadsTheNumericCommandAndItsParameters(string text, ShellCommandType type, int parameterCount)
        {
            var message = ShellExtensionMessage.Parse(text);

            Assert.Equal(type, message.Type);
            Assert.Equal(parameterCount, message.Parameters.Count());
        }

        [Theory]
        [InlineData("")]
        [InlineData("5\nC:\\a\n")]
        [InlineData("AddToSaveset\nC:\\a\n")]
        public void ParseGivesNullForUnknownCommands(string text)
        {
            Assert.Null(ShellExtensionMessage.Parse(text));
        }
    }
}
