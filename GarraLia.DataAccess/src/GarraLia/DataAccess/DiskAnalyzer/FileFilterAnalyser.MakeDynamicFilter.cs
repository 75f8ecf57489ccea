/*
 * Turns a FileFilter into a dynamic condition object for matching items. The Criteria string picks
 * a lambda that reads one property from an item, and the Operand text is parsed into that
 * property's type. SetOperator then finishes the object. The result is null when the criteria is
 * unknown, the operand doesn't parse, or SetOperator returns true.
 */
using System;
using System.Dynamic;
using GarraLia.RemotingSharedLib.Business.SaveSetContent;

namespace GarraLia.DataAccess.DiskAnalyzer
{
    partial class FileFilterAnalyser
    {
        /// <summary>
        /// Returns an ExpandoObject holding TargetProperty (a delegate over a dynamic item) and a
        /// typed Operand, or null when no usable condition can be built.
        /// </summary>
        protected dynamic MakeDynamicFilter(FileFilter filter)
        {
            // ExpandoObject lets TargetProperty and Operand be added at runtime, so each case can
            // store a delegate and operand of a different type.
            dynamic condFilter = new ExpandoObject();
            // The match is an exact, case-sensitive string comparison, so "filename" falls to
            // default and yields null.
            switch (filter.Criteria)
            {
                case "FileName":
                    // The operand stays as the raw string with no parsing, so any text is accepted
                    // for name criteria.
                    condFilter.TargetProperty = (Func<dynamic, string>)(arg => arg.FileName);
                    // string
                    condFilter.Operand = (filter.Operand);
                    break;
                case "FileType":
                // "FileType" and "Type" are two names for the same criteria and read the same
                // property.
                case "Type":
                    condFilter.TargetProperty = (Func<dynamic, string>)(arg => arg.FileType);
                    // string
                    condFilter.Operand = (filter.Operand);
                    break;
                case "IsPathTooLong":
                    condFilter.TargetProperty = (Func<dynamic, bool>)(arg => arg.IsPathTooLong);
                    {
                        bool op;
                        // bool.TryParse accepts "true" or "False" in any case but rejects "1" or
                        // "yes", and a failure discards the whole filter.
                        if (bool.TryParse(filter.Operand, out op))
                            condFilter.Operand = op;
                        else
                            return null;
                    }
                        break;
                case "IsAccessDenied":
                        condFilter.TargetProperty = (Func<dynamic, bool>)(arg => arg.IsAccessDenied);
                        {
                            bool op;
                            if (bool.TryParse(filter.Operand, out op))
                                condFilter.Operand = op;
                            else
                                return null;
                        }
                    break;
                case "IsSystem":
                        condFilter.TargetProperty = (Func<dynamic, bool>)(arg => arg.IsSystem);
                        {
                            bool op;
                            if (bool.TryParse(filter.Operand, out op))
                                condFilter.Operand = op;
                            else
                                return null;
                        }
                    break;
                case "IsHidden":
                        condFilter.TargetProperty = (Func<dynamic, bool>)(arg => arg.IsHidden);
                        {
                            bool op;
                            if (bool.TryParse(filter.Operand, out op))
                                condFilter.Operand = op;
                            else
                                return null;
                        }
                    break;
                case "Size":
                        // value
                        condFilter.TargetProperty = (Func<dynamic, long>)(arg => arg.Size);
                        {
                            long op;
                            // Size text is parsed by the helper into a long, and text it rejects
                            // makes the result null.
                            if (FileFilterHelper.TryParseSizeOperand(filter.Operand, out op))
                                condFilter.Operand = op;
                            else
                                return null;
                        }
                    break;
                    
                // The accessor returns a nullable DateTime, so an item with no time yields null,
                // while the stored operand is always a parsed, non-null DateTime.
                case "ModificationDate":
                    // value
                    condFilter.TargetProperty = (Func<dynamic, DateTime?>)(arg => arg.ModificationTime);
                    {
                        DateTime op;
                        if (FileFilterHelper.TryParseDateOperand(filter.Operand, out op))
                            condFilter.Operand = op;
                        else
                            return null;
                    }
                    break;
                case "FilesCount":
                    condFilter.TargetProperty = (Func<dynamic, long>)(arg => arg.FilesCount);
                    {
                        long op;
                        // FilesCount reuses the size parser, so it accepts the same operand text
                        // as Size.
                        if (FileFilterHelper.TryParseSizeOperand(filter.Operand, out op))
                            condFilter.Operand = op;
                        else
                            return null;
                    }
                    break;
                default:
                    // Unknown criteria give the same null result as an unparsable operand.
                    return null;
            }
            // SetOperator gets both the filter and the condition object, and a true return
            // discards the condition.
            if ( SetOperator(filter, condFilter) )
                    return null;
            return condFilter;
        }
    }
}
