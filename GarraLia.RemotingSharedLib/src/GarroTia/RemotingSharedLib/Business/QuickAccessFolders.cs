/*
 * Lists the user folders offered for quick access, each with a Description string; MyDocuments
 * carries the text "Personal".
 */
using System;
using System.ComponentModel;

namespace GarroTia.RemotingSharedLib.Business
{
    [Serializable]
    public enum QuickAccessFolders
    {
        [Description("Desktop")]
        Desktop,
        [Description("Personal")]
        MyDocuments,
        [Description("My Video")]
        MyVideos,
        [Description("My Pictures")]
        MyPictures,
        [Description("My Music")]
        MyMusic
    }
}
