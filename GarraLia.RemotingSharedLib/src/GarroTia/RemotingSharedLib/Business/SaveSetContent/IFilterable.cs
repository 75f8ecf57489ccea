/*
 * Declares the read-only attributes a filter can inspect on an item. Size lives only on
 * IFilterableFile, so code holding a plain IFilterable must check for IFilterableFile before
 * reading a size.
 */
using System;

namespace GarroTia.RemotingSharedLib.Business.SaveSetContent
{
  public interface IFilterable
    {
        bool IsFilterable { get; }
        string FileName { get; }
        DateTime ModificationDate { get; }
        bool IsSystem { get; }
        bool IsPathTooLong { get; }
        bool IsAccessDenied { get; }
        bool IsHidden { get; }
    }

    public interface IFilterableFile : IFilterable
    {
        long Size { get; }
    }
}
