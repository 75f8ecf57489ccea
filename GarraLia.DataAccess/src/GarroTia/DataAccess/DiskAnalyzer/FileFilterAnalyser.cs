/*
 * Turns a FileFilter into a dynamic criterion object that holds a TargetProperty delegate, which
 * reads one field of a dynamic item, and an Operand converted to that field's type.
 * MakeDynamicFilter overrides a base-class hook: the switch on Criteria picks the accessor and the
 * parser, then the base class's SetOperator receives the same filter and criterion. Null comes
 * back for unknown criteria, for operands that fail to parse, or when SetOperator returns true.
 */
using System;
using System.Dynamic;
using GarroTia.RemotingSharedLib.Business.SaveSetContent;

namespace GarroTia.DataAccess.DiskAnalyzer
{
    class FileFilterAnalyser : FileFilterBase
    {
        public FileFilterAnalyser()
        {
        }

        /// <summary>
        /// The result is either a populated ExpandoObject or null, so bad filter input surfaces as
        /// null rather than as an exception.
        /// </summary>
        protected override object MakeDynamicFilter(FileFilter filter)
        {
            dynamic criterion = new ExpandoObject();
            switch (filter.Criteria)
            {
                case "FileName":
                    criterion.TargetProperty = (Func<dynamic, string>)(x => x.FileName);
                    // Text criteria keep the operand exactly as given, null included, with no
                    // parsing.
                    criterion.Operand = filter.Operand;
                    break;
                // Both "Type" and "FileType" read the item's FileType property.
                case "Type":
                case "FileType":
                    criterion.TargetProperty = (Func<dynamic, string>)(x => x.FileType);
                    criterion.Operand = filter.Operand;
                    break;
                case "IsPathTooLong":
                    criterion.TargetProperty = (Func<dynamic, bool>)(x => x.IsPathTooLong);
                    bool adminRequired;
                    // bool.TryParse accepts only "true" or "false", in any case and with
                    // surrounding whitespace, so an operand like "1" or "yes" makes the whole
                    // filter null.
                    if (!bool.TryParse(filter.Operand, out adminRequired))
                        return null;
                    criterion.Operand = adminRequired;
                    break;
                case "IsAccessDenied":
                    criterion.TargetProperty = (Func<dynamic, bool>)(x => x.IsAccessDenied);
                    bool accessDenied;
                    if (!bool.TryParse(filter.Operand, out accessDenied))
                        return null;
                    criterion.Operand = accessDenied;
                    break;
                case "IsSystem":
                    criterion.TargetProperty = (Func<dynamic, bool>)(x => x.IsSystem);
                    bool isSystem;
                    if (!bool.TryParse(filter.Operand, out isSystem))
                        return null;
                    criterion.Operand = isSystem;
                    break;
                case "IsHidden":
                    criterion.TargetProperty = (Func<dynamic, bool>)(x => x.IsHidden);
                    bool isHidden;
                    if (!bool.TryParse(filter.Operand, out isHidden))
                        return null;
                    criterion.Operand = isHidden;
                    break;
                case "Size":
                    criterion.TargetProperty = (Func<dynamic, long>)(x => x.Size);
                    long size;
                    if (!FileFilterHelper.TryParseSizeOperand(filter.Operand, out size))
                        return null;
                    criterion.Operand = size;
                    break;
                case "ModificationDate":
                    // The accessor yields a nullable DateTime read from ModificationTime, while
                    // the Operand is stored as a plain DateTime.
                    criterion.TargetProperty = (Func<dynamic, DateTime?>)(x => x.ModificationTime);
                    DateTime date;
                    if (!FileFilterHelper.TryParseDateOperand(filter.Operand, out date))
                        return null;
                    criterion.Operand = date;
                    break;
                case "FilesCount":
                    criterion.TargetProperty = (Func<dynamic, long>)(x => x.FilesCount);
                    long count;
                    // The file count reuses the size-operand parser to get its long value.
                    if (!FileFilterHelper.TryParseSizeOperand(filter.Operand, out count))
                        return null;
                    criterion.Operand = count;
                    break;
                // An unmatched Criteria falls through to here, and so does a null one.
                default:
                    return null;
            }
            // This runs only after both TargetProperty and Operand are set; a true result discards
            // the criterion.
            if (SetOperator(filter, criterion))
            {
                return null;
            }
            return criterion;
        }
    }
}
