using System.Collections.Generic;
using System.Linq;
using GarraLia.ServiceCommon.VDS;

namespace GarraLia.Business.Process
{
    /// <summary>
    /// Places partitions one after another in the free extents of a disk. Each space it hands out
    /// is taken off its own list of free extents, so two partitions never get the same bytes.
    /// </summary>
    internal class FreeSpaceFinder
    {
        private readonly List<ExtentInfo> _freeExtents;

        public FreeSpaceFinder(IEnumerable<ExtentInfo> freeExtents)
        {
            _freeExtents = freeExtents.Select(e => new ExtentInfo { Offset = e.Offset, Size = e.Size }).OrderBy(e => e.Offset).ToList();
        }

        /// <summary>
        /// Finds the first free space of the given size that starts at or after offset. On success
        /// offset is set to its start and true is returned; otherwise offset is left as it was.
        /// </summary>
        public bool FindOffset(ulong size, ref ulong offset)
        {
            foreach (var extent in _freeExtents)
            {
                var end = extent.Offset + extent.Size;
                var start = extent.Offset > offset ? extent.Offset : offset;
                if (start >= end || end - start < size)
                    continue;

                // The space before the found start stays free; the space after it is what remains.
                _freeExtents.Remove(extent);
                if (start > extent.Offset)
                    _freeExtents.Add(new ExtentInfo { Offset = extent.Offset, Size = start - extent.Offset });
                if (end > start + size)
                    _freeExtents.Add(new ExtentInfo { Offset = start + size, Size = end - start - size });
                _freeExtents.Sort((a, b) => a.Offset.CompareTo(b.Offset));

                offset = start;
                return true;
            }

            return false;
        }
    }
}
