using System;
using System.Linq;
using GarraLia.RemotingSharedLib.Business.Communication;
using GarraLia.RemotingSharedLib.Business.Preferences;
using GarraLia.RemotingSharedLib.Business.SaveSetContent;
using Xunit;

namespace GarraLia.RemotingSharedLib.Tests
{
    public class FileStateHelperTests
    {
        [Theory]
        [InlineData(FileState.BackupFailed, true, false)]
        [InlineData(FileState.CommunicationLost, true, false)]
        [InlineData(FileState.InUse, false, true)]
        [InlineData(FileState.AccessDenied, false, true)]
        [InlineData(FileState.FileCorrupted, false, true)]
        [InlineData(FileState.BackupOk, false, false)]
        [InlineData(FileState.RemoveOk, false, false)]
        public void FileStatesAreClassifiedAsErrorOrWarning(FileState state, bool isError, bool isWarning)
        {
            Assert.Equal(isError, state.IsError());
            Assert.Equal(isWarning, state.IsWarning());
        }

        [Fact]
        public void NoFileStateIsBothErrorAndWarning()
        {
            var both = Enum.GetValues(typeof(FileState)).Cast<FileState>().Where(s => s.IsError() && s.IsWarning());

            Assert.Empty(both);
        }

        [Fact]
        public void EachReportResultFallsInAtMostOneBucket()
        {
            var clashes = Enum.GetValues(typeof(ReportResult)).Cast<ReportResult>()
                .Where(r => new[] { r.IsSucceeded(), r.IsWarning(), r.IsError() }.Count(b => b) > 1);

            Assert.Empty(clashes);
        }

        [Theory]
        [InlineData(ReportResult.BackupSuccessful, true, false, false)]
        [InlineData(ReportResult.BackupConnectionLostWarning, false, true, false)]
        [InlineData(ReportResult.BackupConnectionLostError, false, false, true)]
        [InlineData(ReportResult.DiskFull, false, true, false)]
        public void ReportResultsAreClassified(ReportResult result, bool succeeded, bool warning, bool error)
        {
            Assert.Equal(succeeded, result.IsSucceeded());
            Assert.Equal(warning, result.IsWarning());
            Assert.Equal(error, result.IsError());
        }

        [Fact]
        public void RestorableStatesFollowIsRestorable()
        {
            var states = FileStateHelper.RestorableStates();

            Assert.Contains(FileState.BackupOk, states);
            Assert.Contains(FileState.FileCorrupted, states);
            Assert.DoesNotContain(FileState.BackupFailed, states);
            Assert.True(FileState.Excluded.IsRemoved());
        }

        /// <summary>
        /// A folder rule on the file state (the filter page offers State for folders): no backup
        /// filter can be built from it, so the validation refuses its criteria.
        /// </summary>
        [Fact]
        public void FilterValidationRefusesAStateRuleNoFilterIsBuiltFrom()
        {
            var rule = new FileFilter { Target = FilterTargetType.Directory, Criteria = "State", Operator = "Equal", Operand = ((int)FileState.BackupOk).ToString() };
            var groups = new FileGroup[0];

            Assert.Throws<ArgumentException>(() => FileFilterHelper.MakePredicate(new[] { rule }, groups));
            Assert.Contains("Criteria", FileFilterHelper.GetFilterErrors(rule, groups));
        }
    }
}
