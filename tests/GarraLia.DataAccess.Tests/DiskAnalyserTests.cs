using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using GarraLia.DataAccess.DiskAnalyzer;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.RemotingSharedLib.Business.DataAccess;
using GarraLia.RemotingSharedLib.Business.Preferences;
using GarraLia.RemotingSharedLib.Business.SaveSetContent;
using GarraLia.ServiceCommon.Business;
using GarraLia.ServiceCommon.Business.Preferences;
using Unity;
using Xunit;

namespace GarraLia.DataAccess.Tests
{
    /// <summary>
    /// The disk analyser: it scans the selection into its own database, tags files with their
    /// group, and lists them through the user's filters.
    /// </summary>
    public class DiskAnalyserTests : TestContainer
    {
        private readonly string _scan;

        public DiskAnalyserTests()
        {
            _scan = Path.Combine(Dir, "scan");
            Directory.CreateDirectory(Path.Combine(_scan, "sub"));
            File.WriteAllBytes(Path.Combine(_scan, "photo.jpg"), new byte[10]);
            File.WriteAllBytes(Path.Combine(_scan, "notes.txt"), new byte[2000]);
            File.WriteAllBytes(Path.Combine(_scan, "sub", "big.jpg"), new byte[5000]);
            Container.RegisterInstance(Fake<IPreferencesManager>());
        }

        private static FileFilter Filter(string criteria, string op, string operand, bool exclude = false, bool and = true) =>
            new FileFilter { Target = FilterTargetType.File, Criteria = criteria, Operator = op, Operand = operand, Exclude = exclude, FilterRule = and };

        [Fact]
        public void AnalysedFolderIsListedWithItsFileTypes()
        {
            var groups = new[] { new FileGroup { ResourceKey = "Pictures", Extensions = new List<string> { ".jpg" } } };
            var config = Fake<IServiceConfig>(new Dictionary<string, object> { ["GetFileGroups"] = groups });
            var selection = new SelectionItem(_scan, FileAttributeType.Folder) { Excluded = false };

            using (var analyser = new DiskAnalyser(Container, Path.Combine(Dir, "analyser"), config, new List<ISelectionItem> { selection }))
            {
                analyser.AnalyseSelection(new List<FileFilter>(), out var cancelled);

                Assert.False(cancelled);
                var all = analyser.GetFilesAnalysisResult(null, "Size", ListSortDirection.Descending);
                Assert.Equal(new[] { "big.jpg", "notes.txt", "photo.jpg" }, all.Select(f => f.FileName));
                Assert.Equal(Path.Combine(_scan, "sub", "big.jpg"), all[0].Path);
                Assert.Equal(5000, all[0].Size);
                var pictures = analyser.GetFilesAnalysisResult(new[] { Filter("FileType", "Equal", "Pictures") }, "FileName", ListSortDirection.Ascending);
                Assert.Equal(new[] { "big.jpg", "photo.jpg" }, pictures.Select(f => f.FileName));
                Assert.Equal(2, analyser.GetFoldersAnalysisCount(null));
            }
        }

        public static IEnumerable<object[]> FilterCases() => new[]
        {
            new object[] { new[] { Filter("FileName", "EndsWith", ".jpg") }, "a.jpg c.jpg" },
            new object[] { new[] { Filter("FileName", "EndsWith", ".jpg"), Filter("Size", "GreaterThan", "1000") }, "c.jpg" },
            new object[] { new[] { Filter("FileName", "Equal", "a.jpg"), Filter("Size", "GreaterThan", "3000", and: false) }, "a.jpg c.jpg" },
            new object[] { new[] { Filter("FileName", "EndsWith", ".txt", exclude: true) }, "a.jpg c.jpg" },
            new object[] { new[] { Filter("FileName", "EndsWith", ".jpg"), Filter("Size", "LessThan", "100", exclude: true) }, "c.jpg" },
            new object[] { new[] { Filter("Size", "Between", "100") }, "a.jpg b.txt c.jpg" },
        };

        [Theory]
        [MemberData(nameof(FilterCases))]
        public void FiltersCombineIncludeAndExcludeRules(FileFilter[] filters, string expected)
        {
            var files = new[]
            {
                new AnalyserFile { FileName = "a.jpg", Size = 10 },
                new AnalyserFile { FileName = "b.txt", Size = 2000 },
                new AnalyserFile { FileName = "c.jpg", Size = 5000 },
            };

            var kept = new FileFilterAnalyser().ApplyFilter(filters, files);

            Assert.Equal(expected, string.Join(" ", kept.Select(f => f.FileName)));
        }
    }
}
