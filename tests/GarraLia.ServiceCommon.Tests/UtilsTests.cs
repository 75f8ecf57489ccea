using System;
using System.Collections.Generic;
using System.IO;
using GarraLia.ServiceCommon.Business;
using GarraLia.ServiceCommon.Business.Preferences;
using GarraLia.ServiceCommon.Services;
using GarraLia.ServiceCommon.SystemIO;
using GarraLia.ServiceCommon.Utils;
using Xunit;

namespace GarraLia.ServiceCommon.Tests
{
    public class UtilsTests
    {
        private static IPreferencesManager UserFolders(string appData) => Fake.Of<IPreferencesManager>(
            new Dictionary<string, Func<object[], object>>
            {
                { "GetFolderPath", a => (System.Environment.SpecialFolder)a[0] == System.Environment.SpecialFolder.ApplicationData ? appData : "" }
            });

        [Theory]
        [InlineData(@"%APPDATA%\Mail", new[] { '%' }, @"C:\Users\bob\Roaming\Mail")]
        [InlineData(@"{appdata}\Mail", new[] { '%', '{', '}' }, @"C:\Users\bob\Roaming\Mail")]
        [InlineData(@"100% of %APPDATA%", new[] { '%' }, @"100% of C:\Users\bob\Roaming")]
        [InlineData(@"%GARRALIA_TEST_VAR%\x", new[] { '%' }, @"from-env\x")]
        [InlineData(@"%NO_SUCH_GARRALIA_VAR%\x", new[] { '%' }, @"%NO_SUCH_GARRALIA_VAR%\x")]
        public void PlaceHoldersExpandFromUserFoldersThenEnvironment(string text, char[] delimiters, string expected)
        {
            System.Environment.SetEnvironmentVariable("GARRALIA_TEST_VAR", "from-env");

            Assert.Equal(expected, EnvironmentVariableHelper.ExpandPlaceHolderVariables(text, UserFolders(@"C:\Users\bob\Roaming"), delimiters));
        }

        private static BackupOfflineHelper OfflineHelper(string psspDirectory, string roDirectory) => new BackupOfflineHelper
        {
            LocalConfig = Fake.Of<ILocalConfig>(new Dictionary<string, Func<object[], object>>
            {
                { "GetKeyValue", a => (string)a[0] == "PSSPDirectory" ? psspDirectory : (string)a[0] == "RODirectory" ? roDirectory : a[1] }
            })
        };

        [Fact]
        public void RegistryDirectoriesWinForOfflineData()
        {
            var helper = OfflineHelper("/media/offline", "/media/restore");

            Assert.True(helper.IsBackupOfflineDriveConnected);
            Assert.Equal(Path.Combine("/media/offline", "backup", "42"), helper.GetBackupOfflineDirectory(42));
            Assert.Equal(Path.Combine("/media/restore", "7"), helper.GetRestoreOfflineSaveSetDirectory("E:", 7));
            Assert.Equal(Path.Combine("E:", "restore"), OfflineHelper("", "").GetRestoreOfflineDirectory("E:"));
        }

        [Fact]
        public void BackupDemandIdIsWrittenAndReadBack()
        {
            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            try
            {
                var helper = OfflineHelper("", "");
                helper.TestUnitPath = folder;

                helper.SetBackupDemandId(123456);

                Assert.Equal(123456, helper.GetBackupDemandId());
            }
            finally
            {
                if (Directory.Exists(folder)) Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void SaveSetDatabasesLiveUnderCommonApplicationData()
        {
            var helper = new SaveSetPathHelper
            {
                FileSystem = Fake.Of<IFileSystem>(new Dictionary<string, Func<object[], object>> { { "get_CommonApplicationData", a => "/data" } })
            };

            Assert.Equal(Path.Combine("/data", "SaveSets", "42"), helper.GetDatabaseFolderPath(42));
            Assert.Equal(Path.Combine("/data", "SaveSets", "42", "Disconnected"), helper.GetDisconnectedDatabaseFolderPath(42));
        }
    }
}
