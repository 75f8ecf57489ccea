namespace GarraLia.ProcessToolbox.Modules
{
    /// <summary>
    /// Version byte that opens the header of a frame, by content. Sequence frames use 1, the
    /// value the local and disconnected storages read sequence headers with.
    /// </summary>
    public enum ContentType : byte
    {
        SEQUENCE = 1
    }
}
