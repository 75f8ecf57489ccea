/*
 * Builds a fixed set of disk-analysis filter rules and returns them as a new list on each call, so
 * a caller may change its copy without touching anyone else's. Every rule has Exclude false and
 * FilterRule true. The rules differ in target, criteria, operator and operand, all given as plain
 * strings that the code receiving the list interprets.
 */
using System.Collections.Generic;
using GarroTia.RemotingSharedLib.Business;
using GarroTia.RemotingSharedLib.Business.SaveSetContent;

namespace GarroTia.RemotingSharedLib.Utils
{
    public class DiskAnalyserHelper
    {
        public static IEnumerable<FileFilter> GetFileFilters()
        {
            // Rules are added in a fixed order, which is also the order callers enumerate them in.
            var fileFilters = new List<FileFilter>();

            // Files larger than "2G"; this is the only rule with FreeTextOperand set, and its
            // operand is text with a unit suffix rather than a plain number.
            var filterFile = new FileFilter
                                 {
                                     Exclude = false,
                                     Target = FilterTargetType.File,
                                     Criteria= "Size",
                                     Operator= "GreaterThan",
                                     Operand = "2G",
                                     FreeTextOperand = true,
                                     FilterRule = true
                                 };

            // Each object is added right after it is built and the local variable is then reused
            // for the next rule, so the list holds distinct instances.
            fileFilters.Add(filterFile);

            // Files for which the IsPathTooLong criteria equals true.
            filterFile = new FileFilter
                             {
                                 Exclude = false,
                                 Target = FilterTargetType.File,
                                 Criteria= "IsPathTooLong",
                                 Operator = "Equal",
                                 Operand = "true",
                                 FilterRule = true
                             };

            fileFilters.Add(filterFile);

            // Three Type rules follow, one per operand: "mus", "img" and "vid", each matched with
            // Equal.
            filterFile = new FileFilter
                             {
                                 Exclude = false,
                                 Target = FilterTargetType.File,
                                 Criteria= "Type",
                                 Operator = "Equal",
                                 Operand = "mus",
                                 FilterRule = true
                             };

            fileFilters.Add(filterFile);

            filterFile = new FileFilter
                             {
                                 Exclude = false,
                                 Target = FilterTargetType.File,
                                 Criteria= "Type",
                                 Operator = "Equal",
                                 Operand = "img",
                                 FilterRule = true
                             };

            fileFilters.Add(filterFile);

            filterFile = new FileFilter
                             {
                                 Exclude = false,
                                 Target = FilterTargetType.File,
                                 Criteria= "Type",
                                 Operator = "Equal",
                                 Operand = "vid",
                                 FilterRule = true
                             };

            fileFilters.Add(filterFile);

            // IsAccessDenied is checked twice, once with Directory target here and once with File
            // target below, so both kinds of entry are matched.
            var filterDir = new FileFilter
                                {
                                    Exclude = false,
                                    Target = FilterTargetType.Directory,
                                    Criteria= "IsAccessDenied",
                                    Operator = "Equal",
                                    Operand = "true",
                                    FilterRule = true
                                };

            fileFilters.Add(filterDir);

            filterFile = new FileFilter
                             {
                                 Exclude = false,
                                 Target = FilterTargetType.File,
                                 Criteria = "IsAccessDenied",
                                 Operator = "Equal",
                                 Operand = "true",
                                 FilterRule = true
                             };

            fileFilters.Add(filterFile);

            // Files for which the IsSystem criteria equals true.
            filterFile = new FileFilter
                             {
                                 Exclude = false,
                                 Target = FilterTargetType.File,
                                 Criteria= "IsSystem",
                                 Operator = "Equal",
                                 Operand = "true",
                                 FilterRule = true
                             };

            fileFilters.Add(filterFile);

            // Directories holding more than 2000 files; the count is given as the string "2000",
            // like every other operand.
            filterDir = new FileFilter
                            {
                                Exclude = false,
                                Target = FilterTargetType.Directory,
                                Criteria = "FilesCount",
                                Operator = "GreaterThan",
                                Operand = "2000",
                                FilterRule = true
                            };

            fileFilters.Add(filterDir);

            // Nine rules in total: seven with File target and two with Directory target.
            return fileFilters;
        }
    }
}
