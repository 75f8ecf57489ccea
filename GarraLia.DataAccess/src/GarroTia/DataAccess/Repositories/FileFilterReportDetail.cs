/*
 * Converts one text-based FileFilter into a dynamic object that holds a property selector
 * (TargetProperty) and an operand of the matching type. Null is returned for an unknown criterion,
 * for a size or date operand that fails to parse, or when SetOperator returns true.
 */
using System;
using System.Dynamic;
using GarroTia.RemotingSharedLib.Business.SaveSetContent;

namespace GarroTia.DataAccess.Repositories
{
    internal class FileFilterReportDetail : FileFilterBase
    {
        public FileFilterReportDetail()
        {
        }

        /// <summary>
        /// Overrides the FileFilterBase hook, so callers must handle a null result.
        /// </summary>
        protected override dynamic MakeDynamicFilter(FileFilter filter)
        {
            dynamic dynamicFilter = new ExpandoObject();

            switch (filter.Criteria)
            {
                case "State":
                    dynamicFilter.TargetProperty = new Func<dynamic, FileState>(o => o.State);
                    // Enum.Parse throws if the operand is not a FileState name; unlike the Size
                    // and ModificationDate branches, it does not return null.
                    dynamicFilter.Operand = Enum.Parse(typeof(FileState), filter.Operand);
                    break;
                case "FileName":
                    dynamicFilter.TargetProperty = new Func<dynamic, string>(o => o.FileName);
                    dynamicFilter.Operand = filter.Operand;
                    break;
                case "Size":
                    dynamicFilter.TargetProperty = new Func<dynamic, long>(o => o.Size);
                    long longOperand;
                    if (!FileFilterHelper.TryParseSizeOperand(filter.Operand, out longOperand))
                    {
                        return null;
                    }
                    else
                    {
                        dynamicFilter.Operand = longOperand;
                    }
                    break;
                case "ModificationDate":
                    // The ModificationDate criterion reads the Time member as a nullable DateTime,
                    // while the operand stored below is a non-nullable DateTime.
                    dynamicFilter.TargetProperty = new Func<dynamic, DateTime?>(o => o.Time);
                    DateTime dateOperand;
                    if (!FileFilterHelper.TryParseDateOperand(filter.Operand, out dateOperand))
                    {
                        return null;
                    }
                    else
                    {
                        dynamicFilter.Operand = dateOperand;
                    }
                    break;
                default:
                    return null;
            }

            // A true result from SetOperator discards the filter built above.
            if (SetOperator(filter, dynamicFilter))
            {
                return null;
            }
            return dynamicFilter;
        }
    }
}
