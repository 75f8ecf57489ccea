/*
 * Filters a sequence with a predicate built at runtime from the given filters, returning the
 * sequence unchanged when there are no filters or no filter object is built.
 */
using System.Collections.Generic;
using System.Linq;
using GarraLia.RemotingSharedLib.Business.SaveSetContent;
using GarraLia.Utils.Extensions.Collections;

namespace GarraLia.DataAccess.DiskAnalyzer
{
    partial class FileFilterAnalyser
    {
        public IEnumerable<T> ApplyFilter<T>(FileFilter[] filters, IEnumerable<T> details)
        {
            if (!filters.IsNullOrEmpty())
            {
                dynamic dfilter = GetDynamicFilters<T>(filters);
                if (dfilter != null)
                {
                    // Operator is bound at runtime and cast to bool, and items are only tested
                    // once the returned sequence is enumerated.
                    return details.Where(p => (bool)dfilter.Operator(p));
                }
            }
            return details;
        }
    }
}
