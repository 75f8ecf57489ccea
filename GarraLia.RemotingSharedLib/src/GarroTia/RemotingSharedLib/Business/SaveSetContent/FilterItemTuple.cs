/*
 * Serializable pairing of an item path with the FileFilter to apply to it; the constructor stores
 * both values as given.
 */
using System;
using GarroTia.RemotingSharedLib.Service;

namespace GarroTia.RemotingSharedLib.Business.SaveSetContent
{
    [Serializable]
    public class FilterItemTuple
    {
        public string ItemPath { get; set; }
        public FileFilter Filter { get; set; }

        public FilterItemTuple(string itemPath, FileFilter filter)
        {
            ItemPath = itemPath;
            Filter = filter;
        }
    }
}
