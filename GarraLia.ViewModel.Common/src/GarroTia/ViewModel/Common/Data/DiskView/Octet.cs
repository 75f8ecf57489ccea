/*
 * Byte units stored as long; the leading 1024L keeps every product in long arithmetic, avoiding
 * int overflow.
 */
namespace GarroTia.ViewModel.Common.Data.DiskView
{
    public enum Octet : long
    {
        o = 1L,
        Ko = 1024L,
        Mo = 1024L * 1024,
        Go = 1024L*1024*1024,
        To = 1024L * 1024 * 1024*1024,
        Po = 1024L * 1024 * 1024*1024*1024,
        Eo = 1024L * 1024 * 1024*1024*1024*1024
    }
}
