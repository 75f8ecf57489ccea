/*
 * Binds an item path to the FileFilter applied to it; the constructor sets both, and either can be
 * replaced later through its setter.
 */
using System;

// ReSharper disable once CheckNamespace
namespace GarraLia.RemotingSharedLib.Business.SaveSetContent
{
    [Serializable]
    public class FilterItemTuple
    {
        #region Constructor

        public FilterItemTuple(String itemPath, FileFilter filter)
        {
            ItemPath = itemPath;
            Filter = filter;
        }

        #endregion

        #region Fields

        public String ItemPath { get; set; }
        public FileFilter Filter { get; set; }

        #endregion
    }
}
