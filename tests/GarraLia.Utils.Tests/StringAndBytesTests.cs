using System;
using System.Linq;
using GarraLia.Utils.Extensions.Core;
using Xunit;

namespace GarraLia.Utils.Tests
{
    public class StringAndBytesTests
    {
        [Fact]
        public void HexIsUppercaseAndRoundTrips()
        {
            const string hash = "09FF48D02FC6AD954F884180010968BE";
            var bytes = hash.FromHex();

            Assert.Equal(16, bytes.Length);
            Assert.Equal(hash, bytes.ToHex());
            Assert.Equal(bytes, hash.ToLowerInvariant().FromHex());
        }

        [Fact]
        public void Sha1IsHexOfTheUtf8Hash()
        {
            Assert.Equal("A9993E364706816ABA3E25717850C26C9CD0D89D", "abc".ToSha1());
        }

        [Fact]
        public void SliceCutsARunOfHashes()
        {
            var run = Enumerable.Range(0, 10).Select(i => (byte)i).ToArray();

            var pieces = run.Slice(4).ToList();

            Assert.Equal(new[] { 4, 4, 2 }, pieces.Select(p => p.Length));
            Assert.Equal(new byte[] { 4, 5, 6, 7 }, pieces[1]);
        }

        [Theory]
        [InlineData("report.txt", "*.txt", false, true)]
        [InlineData("report.txt.bak", "*.txt", false, false)]
        [InlineData("a1.log", "a?.log", false, true)]
        [InlineData("a12.log", "a?.log", false, false)]
        [InlineData("REPORT.TXT", "*.txt", false, false)]
        [InlineData("REPORT.TXT", "*.txt", true, true)]
        [InlineData("file(1).txt", "file(1).*", false, true)]
        public void WildcardMatchesTheWholeName(string name, string pattern, bool ignoreCase, bool expected)
        {
            Assert.Equal(expected, name.MatchesWildcard(pattern, ignoreCase));
        }

        [Theory]
        [InlineData("backup_2020.zip", @"\d{4}", false, true)]
        [InlineData("Backup.ZIP", @"^backup\.zip$", false, false)]
        [InlineData("Backup.ZIP", @"^backup\.zip$", true, true)]
        public void RegExFindsThePatternAnywhere(string name, string pattern, bool ignoreCase, bool expected)
        {
            Assert.Equal(expected, name.MatchesRegEx(pattern, ignoreCase));
        }

        [Theory]
        [InlineData("08:00", "22:00", "06:00", false)]
        [InlineData("23:30", "22:00", "06:00", true)]
        [InlineData("05:00", "22:00", "06:00", true)]
        [InlineData("12:00", "09:00", "17:00", true)]
        [InlineData("18:00", "09:00", "17:00", false)]
        public void StandbyWindowMayRunOverMidnight(string time, string start, string end, bool inRange)
        {
            Assert.Equal(inRange, TimeSpan.Parse(time).IsInRange(TimeSpan.Parse(start), TimeSpan.Parse(end)));
            Assert.Equal(!inRange, TimeSpan.Parse(time).IsOutOfRange(TimeSpan.Parse(start), TimeSpan.Parse(end)));
        }

        [Fact]
        public void JavaMillisecondsCountFromTheUnixEpoch()
        {
            var date = new DateTime(2020, 1, 2, 3, 4, 5, DateTimeKind.Utc);

            Assert.Equal(1577934245000L, date.ToJavaMilliseconds());
            Assert.Equal(date, 1577934245000L.FromJavaMilliseconds().ToUniversalTime());
        }

        [Fact]
        public void IsCausedByLooksThroughInnerExceptions()
        {
            var ex = new InvalidOperationException("outer", new AggregateException(new OperationCanceledException()));

            Assert.True(ex.IsCausedBy<OperationCanceledException>());
            Assert.False(ex.IsCausedBy<TimeoutException>());
        }
    }
}
