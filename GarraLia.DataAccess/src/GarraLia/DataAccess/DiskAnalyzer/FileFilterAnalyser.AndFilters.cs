/*
 * Builds a dynamic filter whose Operator accepts an argument only when both operand filters accept
 * it.
 */
using System;
using System.Dynamic;
using GarraLia.RemotingSharedLib.Business.SaveSetContent;

namespace GarraLia.DataAccess.DiskAnalyzer
{
    internal partial class FileFilterAnalyser
    {
        private object AndFilters<T>(object lhs, object rhs)
        {
            dynamic filter = new ExpandoObject();
            filter.Lhs = lhs;
            filter.Rhs = rhs;

            // Lhs and Rhs are read from the expando when invoked, not captured.
            filter.Operator = new Func<T, bool>(arg =>
            {
                // A null Lhs leaves Rhs alone deciding.
                if (filter.Lhs == null)
                {
                    return filter.Rhs.Operator(arg);
                }
                else
                {
                    var lhsResult = filter.Lhs.Operator(arg);
                    // Rhs runs only if Lhs passed.
                    return lhsResult && filter.Rhs.Operator(arg);
                }
            });
            return filter;
        }
    }
}
