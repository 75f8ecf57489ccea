/*
 * Kinds of file descriptor, numbered 0 to 4 from Undefined.
 */
namespace GarraLia.IOSystem.ShadowCopy
{
    internal enum VssFileDescriptorType
    {
        Undefined = 0,
        ExcludedFile,
        File,
        Database,
        DatabaseLog
    }
}
