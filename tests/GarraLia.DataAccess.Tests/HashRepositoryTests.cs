using System.Linq;
using GarraLia.ServiceCommon.Repositories;
using Xunit;

namespace GarraLia.DataAccess.Tests
{
    /// <summary>
    /// The block and sequence hash stores (LevelDB): the backup records which blocks the server
    /// already holds and compares the stores' checksums with the server's.
    /// </summary>
    public class HashRepositoryTests : TestContainer
    {
        private static readonly byte[] A = { 1, 1 }, B = { 2, 2 }, C = { 3, 3 };

        private IHashRepository Open(string name = "Blocks")
        {
            var saveSet = new SaveSetRepository(Container, Dir, 7);
            return saveSet.OpenHashRepository(System.IO.Path.Combine(Dir, name), Crypto());
        }

        [Fact]
        public void StoredHashesAreFoundAgainAfterReopening()
        {
            using (var store = Open())
            {
                store.AddRange(new[] { B, A });
                Assert.True(store.Exists(A));
                Assert.False(store.Exists(C));
            }

            using (var store = Open())
            {
                Assert.True(store.AllExist(new[] { A, B }));
                Assert.False(store.AllExist(new[] { A, C }));
                Assert.True(store.Any(new[] { C, B }));
                Assert.False(store.Any(new[] { C }));
                Assert.Equal(new[] { A, B }, store.Select(entry => entry.Key));
            }
        }

        [Fact]
        public void ChecksumDependsOnContentNotOnInsertOrder()
        {
            using (var first = Open("first"))
            using (var second = Open("second"))
            {
                first.AddRange(new[] { A, B });
                second.AddRange(new[] { B });
                Assert.NotEqual(first.Checksum, second.Checksum);
                second.AddRange(new[] { A });
                Assert.Equal(first.Checksum, second.Checksum);
            }
        }
    }
}
