using Xunit;

namespace GarraLia.ViewModel.Common.Tests
{
    public class CommandTests
    {
        [Theory]
        [InlineData(true, true, true)]
        [InlineData(true, false, false)]
        [InlineData(false, true, false)]
        public void CanExecute_NeedsEveryTargetToAgree(bool first, bool second, bool expected)
        {
            var command = new GarroTiaCommandDelegate("Test");
            command.CanExecuteTargets += () => first;
            command.CanExecuteTargets += () => second;

            Assert.Equal(expected, command.CanExecute(null));
        }

        [Fact]
        public void TypedCommand_WithNoParameterYet_GetsTheDefaultValue()
        {
            var command = new GarroTiaCommandDelegate<int>("Test");
            command.CanExecuteTargets += value => value == 0;

            Assert.True(command.CanExecute(null));
        }
    }
}
