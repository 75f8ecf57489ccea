using System.IO;
using GarraLia.Utils.Extensions.Core;
using Xunit;

namespace GarraLia.Utils.Tests
{
    public class PathExtensionsTests
    {
        private static readonly bool IsWindows = Path.DirectorySeparatorChar == '\\';

        [Theory]
        [InlineData(@"C:\Data", @"C:\Data\", true)]
        [InlineData("/home/user/", "/home/user", true)]
        [InlineData("/home/user", "/home/user2", false)]
        [InlineData(null, null, true)]
        [InlineData("/home", null, false)]
        public void PathEqualsIgnoresTrailingSeparators(string path, string other, bool expected)
        {
            Assert.Equal(expected, path.PathEquals(other));
        }

        [Fact]
        public void PathCaseMattersOnlyWhereTheFileSystemIgnoresIt()
        {
            Assert.Equal(IsWindows, "/Home/User".PathEquals("/home/user"));
            Assert.Equal(IsWindows, "/Home/User/file".PathStartsWith("/home/user/"));
        }

        [Theory]
        [InlineData(@"C:\Data", @"C:\Data\")]
        [InlineData(@"C:\Data\", @"C:\Data\")]
        [InlineData("/home/user", "/home/user/")]
        [InlineData("", "")]
        public void NormalizePathEndsFoldersWithTheirSeparator(string path, string expected)
        {
            Assert.Equal(expected, path.NormalizePath());
        }

        [Theory]
        [InlineData(@"C:\Data\Sub\", @"C:\Data\", "Sub")]
        [InlineData("/home/user/file.txt", "/home/user/", "file.txt")]
        [InlineData(@"C:\", null, "C:")]
        public void ParentAndNameOfAPath(string path, string parent, string name)
        {
            Assert.Equal(parent, path.GetParentDirectory());
            Assert.Equal(name, path.GetDirectoryName());
        }

        [Fact]
        public void FolderPrefixMatchesOnlyPathsBelowIt()
        {
            Assert.True("/data/sub/file".PathStartsWith("/data/sub".NormalizePath()));
            Assert.False("/data/sub2/file".PathStartsWith("/data/sub".NormalizePath()));
        }

        [Fact]
        public void ContentFileBelongsToItsHeaderFile()
        {
            Assert.Equal("/store/header_dir/content_5.tmp", "/store/header_dir/header_5.tmp".GetContentFileName());
        }
    }
}
