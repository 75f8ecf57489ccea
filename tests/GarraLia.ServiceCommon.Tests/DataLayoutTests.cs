using System;
using GarraLia.ServiceCommon.DTO;
using GarraLia.ServiceCommon.Protocols.Data;
using Xunit;

namespace GarraLia.ServiceCommon.Tests
{
    public class DataLayoutTests
    {
        [Fact]
        public void StoredLocationsReadBackFieldByField()
        {
            var block = new BlockHash { ContentId = 3, Offset = 4096, Length = 512, SourceLength = 1024 };
            var value = block.GetValue();
            var read = BlockHash.FromBuffer(new byte[] { 1 }, value);

            Assert.Equal(16, value.Length);
            Assert.Equal(4096, BitConverter.ToInt32(value, 4));
            Assert.Equal((3, 4096, 512, 1024), (read.ContentId, read.Offset, read.Length, read.SourceLength));

            var index = HeaderIndexData.FromArray(new HeaderIndexData { Index = 2, Position = 99, Size = 7 }.ToArray());
            Assert.Equal((2, 99, 7), (index.Index, index.Position, index.Size));
        }
    }
}
