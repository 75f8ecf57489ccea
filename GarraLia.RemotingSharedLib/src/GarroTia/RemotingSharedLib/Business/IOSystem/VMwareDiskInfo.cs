/*
 * Per-disk data holder: disk id, change id and a hash byte sequence.
 */
namespace GarroTia.RemotingSharedLib.Business.IOSystem
{
    public class VMwareDiskInfo
    {
        public byte[] HashSequence { get; set; }
        public string DiskId { get; set; }
        public string ChangeId { get; set; }
    }
}
