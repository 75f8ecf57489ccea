/*
 * Declares the filter vocabulary: target kind, criterion, operator and include/exclude type. It
 * also declares the IFilterable file and directory views that a FilterMatcher predicate tests.
 */
namespace GarraLia.RemotingSharedLib.Business.SaveSetContent
{
    using GarraLia.RemotingSharedLib.Business.Communication;

    using System;

    public delegate bool FilterMatcher(IFilterable item);

    public enum FilterTargetType
    {
        File,
        Directory,
        Any,
        /// <summary>
        /// Name is an alias of File, value 0.
        /// </summary>
        Name = File,
    }

    public enum FilterCriteria
    {
        Type,
        FileName,
        Size,
        ModificationDate,
        State,
        /// <summary>
        /// The explicit values 5 and 6 continue from State (4) without a gap; Name is 6, distinct
        /// from FileName (1).
        /// </summary>
        LastWriteTime = 5,
        Name = 6,
    }

    public enum FilterOperator
    {
        Equal,
        NotEqual
    }

    public enum FilterType
    {
        Include,
        Exclude,
    }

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

    /// <summary>
    /// A folder: filters aimed at directories apply to it.
    /// </summary>
    public interface IFilterableDirectory : IFilterable
    {
    }
}
