using System;
using System.IO;
using GarraLia.RemotingSharedLib.Business.Communication;
using GarraLia.RemotingSharedLib.Business.SaveSetContent;
using GarraLia.ServiceCommon.Exceptions;
using Xunit;

namespace GarraLia.ServiceCommon.Tests
{
    public class ExceptionDefinitionTests
    {
        public static TheoryData<Exception, bool, FileState, ReportResult, bool> Cases => new TheoryData<Exception, bool, FileState, ReportResult, bool>
        {
            { new UnauthorizedAccessException(), true, FileState.RestoreInaccessible, ReportResult.FileError, false },
            { new UnauthorizedAccessException(), false, FileState.RestoreInaccessible, ReportResult.FileRestoreError, false },
            { new PathTooLongException(), true, FileState.BackupPathTooLong, ReportResult.FileError, false },
            { new IOException("full", unchecked((int)0x80070070)), true, FileState.StorageFull, ReportResult.FileError, false },
            { new Exception("wrapped", new OperationCanceledException()), true, FileState.Cancelled, ReportResult.FileCancel, true },
            { new InvalidOperationException(), false, FileState.RestoreFatalError, ReportResult.FileRestoreErrorUnknown, false },
        };

        [Theory]
        [MemberData(nameof(Cases))]
        public void ExceptionsMapToStateResultAndFatality(Exception ex, bool isBackup, FileState state, ReportResult result, bool fatal)
        {
            var definition = ExceptionDefinition.Create(ex, isBackup);

            Assert.Equal((state, result, fatal), (definition.FileState, definition.ReportResult, definition.Fatal));
        }
    }
}
